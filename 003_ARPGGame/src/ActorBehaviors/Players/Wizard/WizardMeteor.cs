/*
 * A wizard meteor flies in a straight line from its start point to a target over 1200 ms, leaving
 * a particle trail, and explodes there once. Update does all the work. Each frame it adds the
 * elapsed time, places the meteor along the path, and rebuilds the bounds when the sprite reports
 * an update. It also emits trail bursts on a 25 ms timer. On the impact frame it spawns explosion
 * effects and plays the hit sound. When damage is positive, it also hits nearby objects that are
 * neither projectiles nor actors in the owner's category.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.Audio;

namespace ARPGGame.ActorBehaviors.Players.Wizard
{
    public class WizardMeteor : WorldObject
    {
        /// <summary>
        /// With no shadow shapes and no physics body, the meteor reaches other objects only through
        /// the rectangle query made at impact.
        /// </summary>
        public override ShadowShape[] Shadows
        {
            get { return null; }
        }

        public override FarseerPhysics.Dynamics.Body PhysicsBody
        {
            get { return null; }
        }

        public override System.Drawing.Color SpriteColor
        {
            get { return System.Drawing.Color.White; }
        }

        public override Light Light
        {
            get { return light; }
        }

        public override System.Drawing.RectangleF Size
        {
            get { return size; }
        }

        /// <summary>
        /// Bounds shares the Size rectangle, built from the sprite's origin and frame scaled by
        /// Sprite.Scale.
        /// </summary>
        public override System.Drawing.RectangleF Bounds
        {
            get { return size; }
        }

        public override int Layer
        {
            get { return layer; }
        }

        public override Vector2 Position
        {
            get
            {
                return pos;
            }
            set
            {
                pos = value;
            }
        }

        public override Sprite Sprite
        {
            get { return sprite; }
        }

        private Light light;
        private Light explodeLight;
        private System.Drawing.RectangleF size;
        private int layer;
        private Vector2 pos;
        private Sprite sprite;
        private Sprite particle;
        private Sound hitSnd;

        /// <summary>
        /// startPos and endPos are fixed at construction, and pos is always interpolated between
        /// them from the elapsed time.
        /// </summary>
        private Vector2 startPos;
        private Vector2 endPos;
        /// <summary>
        /// Unit vector from start toward target, given to every trail burst as its particle
        /// direction.
        /// </summary>
        private Vector2 tailDir;
        /// <summary>
        /// Milliseconds since creation; it sets both the position along the path and the moment of
        /// impact.
        /// </summary>
        private int life;
        /// <summary>
        /// Milliseconds until the next trail burst; starting at 50 means the first burst appears
        /// after about 50 ms.
        /// </summary>
        private int trailCounter;

        private int dmg;
        private WorldActor owner;

        public WizardMeteor(int dmg, WorldActor owner, Vector2 targetPos, Vector2 sPos, Sprite sprite,
            Sprite particle, int layer, Light light, Light explodeLight, Sound hitSnd)
            : base()
        {
            this.dmg = dmg;
            this.owner = owner;
            this.hitSnd = hitSnd;
            this.pos = sPos;
            startPos = sPos;
            endPos = targetPos;
            tailDir = targetPos - sPos;
            tailDir.Normalize();
            this.light = light;
            this.explodeLight = explodeLight;
            life = 0;
            trailCounter = 50;
            this.particle = particle;
            this.sprite = sprite;
            this.layer = layer;
            // Updating by 0 ms before reading Frame lets the initial rectangle come from the
            // sprite's current frame without advancing its animation.
            sprite.Update(0);
            size = new System.Drawing.RectangleF(0, 0, 0, 0);
            size.X = sprite.Origin.X * sprite.Scale;
            size.Y = sprite.Origin.Y * sprite.Scale;
            size.Width = sprite.Frame.Width * sprite.Scale;
            size.Height = sprite.Frame.Height * sprite.Scale;
        }

        public override void Activate()
        {
            
        }

        public override void Deactivate()
        {
             
        }

        public override void Dispose()
        {
            
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            life += ms;
            // The factor is life / 1200. At life 600 the meteor is halfway, and at 1200 it sits on
            // endPos. A frame that overshoots, such as 1190 + 16 = 1206, gives a factor slightly
            // above 1, which places pos a little past the target; the explosion effects still use
            // endPos.
            pos = Vector2.Lerp(startPos, endPos, life / 1200f);
            if (Sprite.Update(ms))
            {
                size.X = Sprite.Origin.X * Sprite.Scale;
                size.Y = Sprite.Origin.Y * Sprite.Scale;
                size.Width = Sprite.Frame.Width * Sprite.Scale;
                size.Height = Sprite.Frame.Height * Sprite.Scale;
            }

            trailCounter -= ms;
            // The timer adds 25 instead of resetting, so leftover time carries over, and at most
            // one burst is emitted per frame. No trail is emitted during the last 100 ms of
            // flight.
            if (trailCounter <= 0 && life < 1100f)
            {
                trailCounter += 25;
                ParticleSystem.Instance.SpawnParticles(pos,
                                                         particle, tailDir, 6,
                                                         10, 0.75f, 0.15f, layer, 0);
            }

            // Impact happens once life reaches 1200. Two particle spawners are created at endPos,
            // and only the second one carries explodeLight.
            if (life >= 1200f)
            {
                ParticleSystem.Instance.SpawnParticleSpawner(endPos, 0.15f,
                    particle, Vector2.Zero, 2f, 0.2f, 50, 3, layer);
                ParticleSystem.Instance.SpawnParticleSpawner(endPos, 0.15f,
                    particle, Vector2.Zero, 2f, 0.6f, 75, 1, layer, explodeLight);
                hitSnd.Play3D(pos);

                // A damage value of zero or less makes the meteor purely visual.
                if (dmg > 0)
                {
                    List<WorldObject> collide = new List<WorldObject>();
                    // The 8 by 8 rectangle is centred on the impact point, extending 4 units on
                    // each side.
                    System.Drawing.RectangleF range = new System.Drawing.RectangleF(endPos.X - 4, endPos.Y - 4, 8, 8);
                    PhysicsSystem.QueryRect(range, collide.Add);
                    Vector2 dir = new Vector2();

                    foreach (WorldObject thing in collide)
                    {
                        if (thing is WorldProjectile)
                        {
                            continue;
                        }

                        // This direction points from the impact point toward the object and is
                        // used for the spray emitted when an actor is reached.
                        dir = thing.Position - endPos;
                        dir.NormalizeFast();

                        bool isActor = thing is WorldActor;
                        // Actors that share the owner's category are skipped. Objects that are not
                        // actors are hit regardless of category.
                        if (isActor && ((WorldActor)thing).Category == owner.Category)
                        {
                            continue;
                        }

                        var behaviour = owner.Behaviour as PlayerWizardActorBehavior;
                        // The combust effect is passed only when the owner's behaviour is a
                        // PlayerWizardActorBehavior; otherwise the hit carries no effect.
                        var hitEffect = behaviour != null ? behaviour.GetCombustEffect() : null;
                        // When Hit returns true and the target is an actor, the owner's behaviour
                        // is told to count a combo kill.
                        if (thing.Hit(owner, dmg, hitEffect))
                        {
                            if (isActor)
                            {
                                ((PlayerActorBehavior)owner.Behaviour).ComboKill();
                            }
                        }

                        if (isActor)
                        {
                            ParticleSystem.Instance.SpawnParticles(endPos, particle, dir, 4, 6, 1.2f, 0.2f, 4, 0);
                        }
                    }
                }

                // Update returns true only on the impact frame and false on every frame before it.
                return true;
            }

            return false;
        }
    }
}
