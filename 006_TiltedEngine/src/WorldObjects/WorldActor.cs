/*
 * World object for a creature: a physics body from PhysicsSystem plus an IActorBehaviour, which
 * handles appearance, size, layer, damage and collisions. The constructor creates the body before
 * initializing the behaviour and computes bounds last, because Size comes from the behaviour. Each
 * Update runs the behaviour first and then copies the body's velocity into MoveDirection, so the
 * behaviour sees the previous step's movement.
 */
using System.Collections.Generic;
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;

namespace TiltedEngine.WorldObjects
{
    public class WorldActor : WorldObject
    {
        private RectangleF bounds;
        private Vector2 moveDir;
        private Light light;
        private Body body;

        public override FarseerPhysics.Dynamics.Body PhysicsBody { get { return this.body; } }
        public override ShadowShape[] Shadows{ get{return null;}}
        public override RectangleF Bounds { get { return this.bounds; } }
        public override RectangleF Size { get { return this.Behaviour.Size; } }
        public override int Layer { get { return this.Behaviour.Layer; } }

        public bool Attacking { get { return this.Behaviour.Attacking; } }
        /// <summary>
        /// Position is stored on the body; there is no separate field.
        /// </summary>
        public override Vector2 Position { get { return this.body.Position; } set { this.body.Position = value; } }

        public IActorBehaviour Behaviour { get; set; }
        public override Sprite Sprite { get { return this.Behaviour.Sprite; } }
        public override Light Light { get { return this.light; } }

        /// <summary>
        /// Set only by OnDestroy.
        /// </summary>
        public bool Dead { get; private set; }
        public bool IsDisposed { get { return this.body.IsDisposed; } }
        public ActorCategory Category { get { return Behaviour.Category; } }
        public Vector2 MoveDirection { get { return this.moveDir; } }
        public override Color SpriteColor { get { return Behaviour.SpriteColor; }}

        public WorldActor(Dictionary<string, Sprite> sprites, CollisionModel collision, IActorBehaviour behaviour, Light light)
        {
            // Starts non-zero, so a PassiveActorBehaviour's first Update treats the actor as
            // walking east.
            this.moveDir = new Vector2(1, 0);
            this.light = light;
            this.body = PhysicsSystem.CreateActorBody(this, collision);
            this.Behaviour = behaviour;
            this.Behaviour.Initialize(this, sprites);
            // Computed once, from the Size the behaviour set during Initialize.
            this.bounds = WorldDoodad.SetBounds(this.Size, this.bounds, null, this.light);
        }

        public override void Activate()
        {
            PhysicsSystem.EnableBody(this.body);
        }

        public override void Deactivate()
        {
            PhysicsSystem.DisableBody(this.body);
        }
            
        public override void Dispose()
        {
            PhysicsSystem.DestroyBody(this.body);
        }

        protected override bool OnHit(WorldObject attacker, int dmg, object hitEffect)
        {
            return this.Behaviour.Damaged(attacker, dmg, hitEffect);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            bool dead = this.Behaviour.Update(ms, this, this.body);

            // While attacking, MoveDirection keeps its last value, which holds the facing the
            // behaviour derives from it.
            if (!this.Attacking)
            {
                this.moveDir.X = this.body.LinearVelocity.X;
                this.moveDir.Y = this.body.LinearVelocity.Y;
            }
            return dead;
        }

        public void Attack()
        {
            this.Behaviour.Attack(this);
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            // Dead is set before the behaviour's OnDestroy runs, so that handler already sees it
            // as true.
            this.Dead = true;
            this.Behaviour.OnDestroy(worldNode);
        }

        public virtual bool OnCollision(WorldObject worldObject, Vector2 normal)
        {
            return this.Behaviour.OnCollision(worldObject, normal);
        }
    }
}
