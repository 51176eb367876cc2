/*
 * Script node that fires when actors of selected types enter or leave linked script shapes.
 * Initialize subscribes the node to each linked shape and caches the event and actor-type
 * parameters; the shapes then call OnEnter, OnLeave and OnUpdate. Update records whether Enabled
 * flipped since the last frame, so OnUpdate can also fire for the actors a shape reports when the
 * trigger is switched on or off.
 */
using System;
using System.Drawing;
using TiltedEngine.Networking;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class AreaTrigger : BaseScriptNode, IScriptShapeEventSubscriber
    {
        /// <summary>
        /// Order matters: each name's index is the stored event value, and EventFromString maps
        /// unknown names to 0.
        /// </summary>
        private static readonly string[] events = new string[]{
            "OnEnter",
            "OnLeave",
            "OnEnterOrLeave"
        };

        private BitfieldScriptNodeParameter actorTypes;
        private int eventIndex;
        private bool enabledLastFrame;
        private bool enabledChanged;

        /// <summary>
        /// evnt must be 0 to 2 because it indexes events. Parameters are event, shape and actor
        /// types in that order, and the other methods read them by those positions.
        /// </summary>
        public AreaTrigger(Sprite icon, Color color, int evnt, int actorTypes)
            : base(icon, color, true)
        {
            this.Parameters = new IScriptNodeParameter[] {
                new MultiChoiceScriptNodeParameter("Event", events[evnt], events),
                new WorldObjectScriptNodeParameter("Shape", ValidParam, int.MaxValue),
                new BitfieldScriptNodeParameter("ActorTypes", actorTypes, RectangleShape.aTypes)
            };
            enabledLastFrame = true;
            enabledChanged = false;
        }

        public override void Initialize(WorldNode world)
        {
            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)this.Parameters[1]).Enumerate())
                ((ScriptShape)obj).Subscribe(this);
            eventIndex = EventFromString((string)Parameters[0].Value);
            actorTypes = (BitfieldScriptNodeParameter)this.Parameters[2];
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Compares against the previous Update's state, so enabledChanged is true for one
            // Update after each flip.
            enabledChanged = (enabledLastFrame != this.Enabled);
            enabledLastFrame = this.Enabled;
            return base.Update(ms, worldNode);
        }

        public void OnUpdate(int ms, WorldActor actor)
        {
            // Network clients skip this path. For an OnLeave trigger that was just disabled,
            // Enabled is set to true around Execute and restored to false afterwards.
            // OnEnterOrLeave triggers get no handling here.
            if (enabledChanged && (!Network.IsClient))
            {
                if (eventIndex == 0 && FilterActor(actor) && this.Enabled)
                {
                    Execute();
                }
                if (eventIndex == 1 && FilterActor(actor) && !this.Enabled)
                {
                    this.Enabled = true;
                    Execute();
                    this.Enabled = false;
                }
            }
        }

        public void OnLeave(WorldActor actor)
        {
            if (eventIndex == 1 || eventIndex == 2)
            {
                if (FilterActor(actor) && this.Enabled)
                {
                    Execute();
                }
            }
        }

        public void OnEnter(WorldActor actor)
        {
            if (eventIndex == 0 || eventIndex == 2)
            {
                if (FilterActor(actor) && this.Enabled)
                {
                    Execute();
                }
            }
        }

        private bool FilterActor(WorldActor actor)
        {
            // The actor's category is used as a bit index into the ActorTypes bitfield.
            return actorTypes.IsSet((int)actor.Category);
        }

        private static bool ValidParam(WorldObject obj)
        {
            return (obj is ScriptShape);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {

        }

        public override SValue SerializeParameters()
        {
            SObject so = new SObject();
            // Stored as the index into events rather than the name, and the producer passes that
            // index back to the constructor.
            so.Set("event", SValue.FromInteger(EventFromString((string)this.Parameters[0].Value)));
            so.Set("types", SValue.FromInteger((int)this.Parameters[2].Value));
            so.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)this.Parameters[1]));
            return SValue.FromObject(so);
        }

        public static int EventFromString(string str)
        {
            for (int i = 0; i < events.Length; i++)
            {
                if (str == events[i])
                {
                    return i;
                }
            }
            return 0;
        }
    }

    public class AreaTriggerProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "AreaTrigger"; }
        }

        public AreaTriggerProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            // New triggers start as OnEnter with an actor-type bitfield value of 1.
            return new AreaTrigger(icon, color, 0, 1);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject so = param.GetObject();
            AreaTrigger trig = new AreaTrigger(icon, color, so.Get("event").GetInteger(), so.Get("types").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(so.Get("shape"), loader, (WorldObjectScriptNodeParameter)trig.Parameters[1]);
            return trig;
        }
    }
}
