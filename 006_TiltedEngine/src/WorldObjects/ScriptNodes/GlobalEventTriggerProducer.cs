/*
 * Creates GlobalEventTrigger nodes with an empty event name and restores them from the plain
 * string their SerializeParameters writes.
 */
using System.Text;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class GlobalEventTriggerProducer : BaseScriptProducer
    {
        public override string Name { get { return "GlobalEventTrigger"; } }

        public GlobalEventTriggerProducer(Sprite sprite, System.Drawing.Color color) 
            : base(sprite, color) 
        { 
        }

        public override WorldObject DoProduce()
        {
            // Even with an empty name, the node's constructor subscribes to that name in the
            // EventSystem.
            return new GlobalEventTrigger(icon, color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            return new GlobalEventTrigger(icon, color, param.GetString());
        }
    }
}
