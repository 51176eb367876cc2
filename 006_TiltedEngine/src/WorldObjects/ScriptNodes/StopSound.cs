/*
 * A script node that stops every PlaySound node chosen in its single parameter, plus its producer.
 * ValidParam lets only PlaySound objects into that parameter, which is what allows OnExecute to
 * cast each entry, and OnClientExecute performs the same stop. It keeps no state of its own, so it
 * overrides no save or load.
 */
using System;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class StopSound : BaseScriptNode
    {
        public StopSound(Sprite icon, Color color)
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new WorldObjectScriptNodeParameter("Sound", ValidParam, Int32.MaxValue),
            };
        }

        bool ValidParam(WorldObject obj)
        {
            return obj is PlaySound;
        }

        public override bool SyncExecution
        {
            get { return true; }
        }

        /// <summary>
        /// An empty parameter list stops nothing.
        /// </summary>
        public override void OnExecute()
        {
            foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
            {
                ((PlaySound)obj).Stop();
            }
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        /// <summary>
        /// Only the chosen sound nodes are serialized, under "sound", and DoProduceWithParams reads
        /// them into a fresh node's parameter 0.
        /// </summary>
        public override SValue SerializeParameters()
        {
            var sObj = new SObject();
            sObj.Set("sound", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            return sObj;
        }
    }

    public class StopSoundProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "StopSound"; }
        }

        public StopSoundProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            return new StopSound(icon, color);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var sObj = param.GetObject();

            var param1 = new StopSound(icon, color);
            WorldObjectScriptNodeParameter.Deserialize(sObj.Get("sound"), loader, (WorldObjectScriptNodeParameter)param1.Parameters[0]);
            
            return param1;
        }
    }
}
