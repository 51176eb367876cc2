/*
 * Script node that branches on a named flag from SetGlobalFlag.GlobalFlags. On execution it runs
 * every node linked under OnTrue or every node under OnFalse. Its producer builds it fresh, or
 * from saved data holding the flag name and both node lists.
 */
using System.Text;
using System.Drawing;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class CheckGlobalFlag : BaseScriptNode
    {
        public CheckGlobalFlag(Sprite icon, Color color, string flag)
            : base(icon, color, true)
        {
            // Parameter positions are fixed: 0 is the flag name, 1 the true branch and 2 the false
            // branch. OnExecute and serialization read them by index, and ValidParam admits only
            // script nodes, so the casts in OnExecute hold.
            this.Parameters = new IScriptNodeParameter[] {
                new StringScriptNodeParameter("Flag", flag),
                new WorldObjectScriptNodeParameter("OnTrue", ValidParam, int.MaxValue),
                new WorldObjectScriptNodeParameter("OnFalse", ValidParam, int.MaxValue)
            };
        }

        private bool ValidParam(WorldObject obj)
        {
            return (obj is BaseScriptNode);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            bool flagValue;
            // A flag that was never set counts as false, so an unknown name runs the OnFalse
            // nodes.
            if (!SetGlobalFlag.GlobalFlags.TryGetValue((string)Parameters[0].Value, out flagValue))
                flagValue = false;
            WorldObjectScriptNodeParameter nodes = (WorldObjectScriptNodeParameter)(flagValue ? Parameters[1] : Parameters[2]);
            foreach (WorldObject evnt in nodes.Enumerate())
                ((BaseScriptNode)evnt).Execute();
        }
        public override SValue SerializeParameters()
        {
            SObject so = new SObject();
            // These keys must match the ones DoProduceWithParams reads back.
            so.Set("flag", (string)Parameters[0].Value);
            so.Set("on-true", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            so.Set("on-false", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
            return so;
        }
    }

    public class CheckGlobalFlagProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "CheckGlobalFlag"; }
        }

        public CheckGlobalFlagProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new CheckGlobalFlag(icon, color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject so = param.GetObject();
            // The flag name goes to the constructor, then each branch list is filled in through
            // the loader.
            CheckGlobalFlag csgf = new CheckGlobalFlag(icon, color, so.Get("flag").GetString());
            WorldObjectScriptNodeParameter.Deserialize(so.Get("on-true"), loader, (WorldObjectScriptNodeParameter)csgf.Parameters[1]);
            WorldObjectScriptNodeParameter.Deserialize(so.Get("on-false"), loader, (WorldObjectScriptNodeParameter)csgf.Parameters[2]);
            return csgf;
        }
    }
}
