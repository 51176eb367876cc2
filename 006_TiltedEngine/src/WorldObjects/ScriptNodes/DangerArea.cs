/*
 * Script node that damages actors inside its linked shapes: once on entry, then about every 100 ms
 * while they stay inside. Initialize subscribes to the shapes and reads the damage. Update runs
 * the timer that enables the periodic damage and, on non-clients, broadcasts changes to Enabled.
 * The producer builds nodes from defaults or serialized parameters.
 */
using System;
using TiltedEngine.Drawing;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using OpenTK;
using System.Xml.XPath;
using FarseerPhysics.Collision.Shapes;
using TiltedEngine.Networking;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public class DangerArea : BaseScriptNode, IScriptShapeEventSubscriber
    {
        private int damage;
        private int timer;
        /// <summary>
        /// True only during a frame where the 100 ms timer elapsed while enabled; OnUpdate checks
        /// it for every actor inside a shape.
        /// </summary>
        private bool doDmg;
        /// <summary>
        /// Starts true, so the first network message is sent when the node becomes disabled.
        /// </summary>
        private bool enabledLastFrame;

        public DangerArea(Sprite icon, Color color, int dmg) : base(icon, color, false)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new IntegerScriptNodeParameter("Damage", dmg, 1, 10000),
                new WorldObjectScriptNodeParameter("Shape", ValidParam, int.MaxValue)
            };
            enabledLastFrame = true;
        }

        public override void Initialize(WorldNode world)
        {
            foreach (ScriptShape shape in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
            {
                shape.Subscribe(this);
            }
            // Damage is read once here, so later changes to the parameter have no effect until
            // Initialize runs again.
            this.damage = (int)Parameters[0].Value;
            this.timer = 0;
            doDmg = false;
        }

        public void OnUpdate(int ms, WorldActor actor)
        {
            if (doDmg)
            {
                DoDamage(actor);
            }
        }

        /// <summary>
        /// Leaving needs no action because damage only happens through OnEnter and OnUpdate.
        /// </summary>
        public void OnLeave(WorldActor actor)
        {
            
        }

        public void OnEnter(WorldActor actor)
        {
            // Entry damage ignores the timer, so an actor takes a hit the moment it enters an
            // enabled area.
            if (this.Enabled)
            {
                DoDamage(actor);
            }
        }

        private void DoDamage(WorldActor actor)
        {
            actor.Hit(this, damage, null);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (this.Enabled != this.enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }
            // With 16 ms frames, the timer goes 0 → -16 (damage, reset to 84) → 68, 52, 36, 20, 4
            // → -12 (damage, 88), so ticks land about every 100 ms.
            timer -= ms;
            if (timer < 0)
            {
                doDmg = Enabled;
                timer += 100;
            }
            else
            {
                doDmg = false;
            }
            return base.Update(ms, worldNode);
        }

        private static bool ValidParam(WorldObject obj)
        {
            return obj is ScriptShape;
        }

        /// <summary>
        /// The node acts through shape events, so execution does nothing and is not synced.
        /// </summary>
        public override bool SyncExecution { get { return false; } }
        public override void OnExecute() { }

        public override SValue SerializeParameters()
        {
            SObject so = new SObject();
            so.Set("damage", (int)Parameters[0].Value);
            so.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            return SValue.FromObject(so);
        }
    }

    public class DangerAreaProducer : BaseScriptProducer
    {
        public override string Name { get { return "DangerArea"; } }

        public DangerAreaProducer(Sprite sprite, Color color) : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            return new DangerArea(icon, color, 1);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject so = (SObject)param.GetObject();
            SValue dmg = so.Get("damage");
            // A float damage is scaled by 100, for example 0.25 becomes 25; integers are used as
            // they are.
            int dmgVal = 0;
            if(dmg.Type == SValueType.Float)
            {
                dmgVal = (int)(dmg.GetFloat() * 100);
            }
            else
            {
                dmgVal = dmg.GetInteger();
            }
            DangerArea timerTrigger = new DangerArea(icon, color, dmgVal);
            WorldObjectScriptNodeParameter.Deserialize(so.Get("shape"), loader, (WorldObjectScriptNodeParameter)timerTrigger.Parameters[1]);
            return timerTrigger;
        }

    }
}
