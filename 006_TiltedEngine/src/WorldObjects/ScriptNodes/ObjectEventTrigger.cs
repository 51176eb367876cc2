/*
 * Script node that fires its own Execute when any linked world object raises the chosen event:
 * Hit, Destroyed or StateChanged. Initialize registers a callback for that event on each linked
 * object. The producer creates the node with no event chosen, or from a serialized event name and
 * object list.
 */
using System;
using TiltedEngine.Drawing;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using OpenTK;
using System.Xml.XPath;
using System.Text;
using FarseerPhysics.Collision.Shapes;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class ObjectEventTrigger : BaseScriptNode
    {
        /// <summary>
        /// The choices offered by the Event parameter; Initialize matches the value against these
        /// names.
        /// </summary>
        private static string[] events = new string[]{ "Hit", "Destroyed", "StateChanged" };

        public ObjectEventTrigger(Sprite icon, Color color, string evnt) : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Event", evnt, events),
                new WorldObjectScriptNodeParameter("Object", ValidParam, int.MaxValue)
            };
        }

        public override void Initialize(WorldNode world)
        {
            // An event name outside the list, such as the empty string from DoProduce, matches no
            // case and registers no callbacks.
            switch ((string)Parameters[0].Value)
            {
                case "Hit":
                    foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        obj.AddEventCallback(WorldObjectEvent.Hit, EventClbk);
                    }
                    break;
                case "Destroyed":
                    foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        obj.AddEventCallback(WorldObjectEvent.Destroyed, EventClbk);
                    }
                    break;
                case "StateChanged":
                    foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                    {
                        obj.AddEventCallback(WorldObjectEvent.StateChanged, EventClbk);
                    }
                    break;
            }
        }

        /// <summary>
        /// The object that raised the event is not passed on; every registered object triggers the
        /// same Execute.
        /// </summary>
        private void EventClbk(WorldObject obj)
        {
            Execute();
        }

        /// <summary>
        /// Any object except another script node can be linked.
        /// </summary>
        private bool ValidParam(WorldObject obj)
        {
            return !(obj is BaseScriptNode);
        }

        public override bool SyncExecution { get { return false; } }
        public override void OnExecute() { }

        public override SValue SerializeParameters()
        {
            SObject so = new SObject();
            so.Set("event", (string)Parameters[0].Value);
            so.Set("object", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return so;
        }
    }

    public class ObjectEventTriggerProducer : BaseScriptProducer
    {
        public override string Name { get { return "ObjectEventTrigger"; } }
        
        public ObjectEventTriggerProducer(Sprite sprite, Color color) : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new ObjectEventTrigger(icon, color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject so = (SObject)param.GetObject();
            // Restores the event first, then fills the object list into the new node's second
            // parameter.
            ObjectEventTrigger trigger = new ObjectEventTrigger(icon, color, so.Get("event").GetString());
            WorldObjectScriptNodeParameter.Deserialize(so.Get("object"), loader, (WorldObjectScriptNodeParameter)trigger.Parameters[1]);
            return trigger;
        }
    }
}
