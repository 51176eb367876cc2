/*
 * Script node that, when executed, assigns one layer value to every WorldDoodad in its Doodad
 * parameter. It runs on the host and, through OnClientExecute, on clients too. Its producer builds
 * nodes at layer 20 by default, or restores the layer and doodad list from the keys
 * SerializeParameters writes.
 */
using System;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using System.Drawing;
using OpenTK;
using TiltedEngine.Networking;

namespace ARPGGame.ScriptNodes
{
    public class ChangeDoodadLayer : BaseScriptNode
    {
        public ChangeDoodadLayer(Sprite icon, Color color, int layer)
            : base(icon, color, true)
        {
            // The layer parameter is given the limits -100 and 1000, and the doodad list a count
            // limit of Int32.MaxValue.
            this.Parameters = new IScriptNodeParameter[] {
                new IntegerScriptNodeParameter("Layer", layer, -100, 1000),
                new WorldObjectScriptNodeParameter("Doodad", ValidParam, Int32.MaxValue)
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            return obj is WorldDoodad;
        }

        public override bool SyncExecution
        {
            get { return true; }
        }

        public override void OnExecute()
        {
            // Every linked doodad gets the same value; ValidParam accepts only WorldDoodad objects
            // for this list.
            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)this.Parameters[1]).Enumerate())
            {
                ((WorldDoodad)obj).layer = (int)this.Parameters[0].Value;
            }
        }

        public override void OnClientExecute()
        {
            // Clients apply the same layer change locally.
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("layer", (int)this.Parameters[0].Value);
            obj.Set("objects", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)this.Parameters[1]));
            return obj;
        }
    }

    public class ChangeDoodadLayerProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "ChangeDoodadLayer"; }
        }

        public ChangeDoodadLayerProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            // New nodes start at layer 20.
            return new ChangeDoodadLayer(this.icon, this.color, 20);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            ChangeDoodadLayer changeObj = new ChangeDoodadLayer(this.icon, this.color, obj.Get("layer").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("objects"), loader,
                (WorldObjectScriptNodeParameter)changeObj.Parameters[1]);

            return changeObj;
        }
    }
}
