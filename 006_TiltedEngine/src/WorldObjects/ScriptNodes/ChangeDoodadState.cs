/*
 * Script node that switches each linked doodad to a named state when executed, on server and
 * client alike. It holds two parameters in a fixed order: the state text at index 0 and the object
 * list at index 1. Execution, serialization and the producer all rely on those indexes. The
 * producer rebuilds a node from the "state" and "object" keys that SerializeParameters writes.
 */
using System.Drawing;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class ChangeDoodadState : BaseScriptNode
    {
        public ChangeDoodadState(Sprite icon, Color color, string state)
            : base(icon, color, true)
        {
            // Index order matters: casts elsewhere assume index 1 is a
            // WorldObjectScriptNodeParameter.
            Parameters = new IScriptNodeParameter[]
                {
                    new StringScriptNodeParameter("State", state),
                    new WorldObjectScriptNodeParameter("Object", ValidParam, int.MaxValue)
                };
        }

        /// <summary>
        /// Filter for the object list; it admits only WorldDoodad, which the cast in OnExecute
        /// relies on.
        /// </summary>
        private bool ValidParam(WorldObject obj)
        {
            return obj is WorldDoodad;
        }

        public override bool SyncExecution { get { return true; } }

        public override void OnExecute()
        {
            // The state Value is cast to string, which throws if it holds another type.
            foreach (var obj in ((WorldObjectScriptNodeParameter) Parameters[1]).Enumerate())
                ((WorldDoodad) obj).ChangeState((string) Parameters[0].Value, false);
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            var obj = new SObject();
            obj.Set("state", (string) Parameters[0].Value);
            obj.Set("object", WorldObjectScriptNodeParameter.Serialize(((WorldObjectScriptNodeParameter) Parameters[1])));
            return obj;
        }
    }

    public class ChangeDoodadStateProducer : BaseScriptProducer
    {
        public override string Name { get { return "ChangeDoodadState"; } }

        public ChangeDoodadStateProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            // New nodes start with an empty state and no objects.
            return new ChangeDoodadState(this.icon, this.color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            var coords = param.GetObject();

            var result = new ChangeDoodadState(this.icon, this.color, coords.Get("state").GetString());
            // Objects are resolved through the loader into the new node's list after construction.
            WorldObjectScriptNodeParameter.Deserialize(coords.Get("object"), loader, (WorldObjectScriptNodeParameter) result.Parameters[1]);
            return result;
        }
    }
}
