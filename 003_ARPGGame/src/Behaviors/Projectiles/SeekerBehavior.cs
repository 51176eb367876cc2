/*
 * Homing projectile that adds steering to the neutral lifetime and trail rules. On creation it
 * takes the owner's current target if the owner has an enemy behavior. Every 50 ms it turns the
 * projectile by a fixed angSpeed toward that target, then runs the base lifetime checks.
 */
using System;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine;
using FarseerPhysics.Dynamics;
using OpenTK;

namespace ARPGGame.Behaviors.Projectiles
{
    class SeekerBehavior : NeutralBehavior
    {
        private int timer;
        private float angSpeed;

        private WorldActor target;

        public SeekerBehavior(BehaviorData data, ResourceBank resBank)
            : base(data, resBank)
        {
            this.angSpeed = data.Get("ang-speed").GetFloat();
        }

        public override void Initialize(WorldProjectile projectile, WorldObject owner)
        {
            // Owners without an enemy behavior leave target null, so the projectile flies
            // straight.
            if(owner is WorldActor)
            {
                global::ARPGGame.ActorBehaviors.BaseEnemyBehavior behavior = (owner as WorldActor).Behaviour as global::ARPGGame.ActorBehaviors.BaseEnemyBehavior;
                if (behavior != null)
                    this.target = behavior.Target;
            }
        }

        public override bool Update(int ms, WorldProjectile projectile, Body body)
        {
            this.timer -= ms;
            // timer starts at 0, so the first update steers at once; adding 50 keeps a steady 50
            // ms rate.
            if(this.timer <= 0)
            {
                this.timer += 50;
                if(target != null)
                {
                    Vector2 dir = projectile.Direction;
                    float dang = (float)Math.Atan2(dir.Y, dir.X);

                    float wanted = (float)Math.Atan2(
                        this.target.Position.Y - projectile.Position.Y,
                        this.target.Position.X - projectile.Position.X);

                    float diff = wanted - dang;
                    // Wraps the difference into [-π, π] so the projectile turns the short way;
                    // e.g. wanted 170° with current -170° gives 340°, which becomes -20°, so the
                    // angle decreases.
                    diff += diff > Math.PI ? -2*(float)Math.PI : (diff < -Math.PI ? 2*(float)Math.PI : 0);
                    float newDang = dang;
                    // Each step turns by the full angSpeed with no clamp; a difference of exactly
                    // zero counts as a turn in the negative direction.
                    if (diff > 0)
                    {
                        newDang += this.angSpeed;
                    }
                    else
                    {
                        newDang -= this.angSpeed;
                    }

                    projectile.SetDirection((float)Math.Cos(newDang), (float)Math.Sin(newDang));
                }
            }

            return base.Update(ms, projectile, body);
        }
    }
}
