/*
 * World object for a projectile backed by a physics body. Its position and velocity live in the
 * body, and each frame it picks a direction sprite from the velocity angle. It finishes when hit
 * or when its 5000 ms lifetime runs out, unless an optional behaviour takes over updating and
 * decides. On destruction it runs the behaviour hook, plays the hit sound and places the
 * directional destroy effect.
 */
using System;
using System.Drawing;
using OpenTK;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using TiltedEngine.Drawing;
using TiltedEngine.Audio;
using TiltedEngine;
namespace TiltedEngine.WorldObjects
{
    public class WorldProjectile : WorldObject
    {
        RectangleF size;
        /// <summary>
        /// Set by OnHit to the object that hit the projectile; non-null means Update reports it
        /// finished.
        /// </summary>
        public WorldObject Finished;
        private Sprite[] sprites;
        /// <summary>
        /// Indexed with the same direction as sprites, so it needs at least as many entries.
        /// </summary>
        private Sprite[] destroySprites;
        private IProjectileBehavior behavior;
        private Sound hitSnd;

        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get {  return size; } }
        public override int Layer { get { return 20; } }

        private Light light;
        public override Light Light { get { return this.light; } }
        public override Color SpriteColor { get { return Color.White; } }

        private Body body;
        public override Vector2 Position
        {
            get { return body.Position; }
            set { body.Position = value; }
        }
        public Vector2 Direction
        {
            get { return body.LinearVelocity; }
            set { body.LinearVelocity = value; }
        }
        /// <summary>
        /// The vector is normalized, so only the direction of (dx, dy) matters; the magnitude comes
        /// from Speed.
        /// </summary>
        public void SetDirection(float dx, float dy)
        {
            var dir = new Vector2(dx, dy);
            dir.Normalize();
            this.Direction = dir * Speed;
        }
        public float Speed { get; private set; }
        public int Damage { get; private set; }

        /// <summary>
        /// Only counts down when no behaviour is set.
        /// </summary>
        protected int ttl;
        private int direction;

        public override Sprite Sprite { get { return sprites[direction]; } }
        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return body; } }
        public object HitEffect { get; protected set; }

        public WorldProjectile(bool husk, Sprite[] sprites, Sprite[] destroySprites, int damage,
                               float speed, WorldObject owner, float collisionSize, Sound hitSound, IProjectileBehavior behavior = null, Light light = null)
        {
            this.behavior = behavior;
            this.sprites = sprites;
            this.destroySprites = destroySprites;
            // Stays zero-sized until the first Sprite.Update that returns true.
            this.size = new RectangleF(0.0f, 0.0f, 0.0f, 0.0f);
            this.Finished = null;
            this.Damage = damage;
            this.Speed = speed * PhysicsSystem.SpeedMultiplier;
            this.ttl = 5000;
            this.hitSnd = hitSound;
            this.light = light;
            if (husk)
            {
                // A husk keeps its sprites and physics but deals no damage.
                this.Damage = 0;
            }
            body = PhysicsSystem.CreateProjectileBody(this, owner, collisionSize);
            if (behavior != null)
            {
                behavior.Initialize(this, owner);
            }
        }

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Dispose()
        {
            PhysicsSystem.DestroyBody(body);
        }

        protected override bool OnHit(WorldObject attacker, int dmg, object hitEffect)
        {
            this.Finished = attacker;

            return base.OnHit(attacker, dmg, hitEffect);
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (behavior != null)
            {
                behavior.OnDestroy(worldNode);
            }
            if (hitSnd != null)
            {
                hitSnd.Play3D(Position, false, 3.5f);
            }
            var effect = destroySprites[direction];
            if (effect != null)
            {
                 worldNode.Place(Position.X, Position.Y, new WorldEffect(Position, effect, Layer));
            }
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (behavior != null)
            {
                // A behaviour returning true ends the projectile this frame and skips the sprite
                // update.
                if (behavior.Update(ms, this, body))
                {
                    return true;
                }
            }
            else
            {
                ttl -= ms;
            }

            // Shifting by π maps atan2 into (0, 2π]. With 8 sprites, velocity along +X gives ang =
            // π, π / (π/4) = 4, then 4 + 0.5 truncates to sprite 4. A zero velocity gives the same
            // result as +X.
            var ang = (float)Math.Atan2(this.Direction.Y, this.Direction.X) + (float)Math.PI;
            this.direction = (int)((ang / ((float)Math.PI * 2 / this.sprites.Length)) - 0.5f + 1) % this.sprites.Length;
            
            if (this.Sprite.Update(ms))
            {
                this.size.X = this.Sprite.Origin.X * this.Sprite.Scale;
                this.size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;
                this.size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
                this.size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
            }

            // Reports completion once it has been hit or its lifetime is used up.
            return (this.Finished != null || this.ttl <= 0);
        }
    }
}
