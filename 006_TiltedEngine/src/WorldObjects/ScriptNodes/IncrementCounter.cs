/*
 * Script node that adds one to every linked Counter each time it executes. The producer builds it
 * empty, or restores its counter links from saved data.
 */
using System.Drawing;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class IncrementCounter : BaseScriptNode
    {
        public IncrementCounter(Sprite icon, Color color)
            : base(icon, color, true)
        {
            this.Parameters = new IScriptNodeParameter[1] {
                new WorldObjectScriptNodeParameter("Counter", ValidParam, int.MaxValue) };
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            // Each linked Counter gains exactly one per execution. The cast relies on ValidParam
            // admitting only Counter objects.
            foreach (WorldObject evnt in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
                ((Counter)evnt).CounterNum++;
        }

        private bool ValidParam(WorldObject obj)
        {
            return (obj is Counter);
        }

        public override SValue SerializeParameters()
        {
            SObject so = new SObject();
            // Stored under the key counter, which DoProduceWithParams reads back to refill the
            // same parameter.
            so.Set("counter", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            return so;
        }
    }

    public class IncrementCounterProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "IncrementCounter"; }
        }

        public IncrementCounterProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new IncrementCounter(icon, color);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject so = param.GetObject();
            // Construction creates an empty Counter parameter, and Deserialize then fills in its
            // links using the loader.
            IncrementCounter counter = new IncrementCounter(icon, color);
            WorldObjectScriptNodeParameter.Deserialize(so.Get("counter"), loader, (WorldObjectScriptNodeParameter)counter.Parameters[0]);
            return counter;
        }
    }
}
