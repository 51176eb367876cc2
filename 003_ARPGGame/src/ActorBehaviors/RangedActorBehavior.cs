/*
 * Drives a ranged enemy that keeps its distance. It attacks when the target is within range and a
 * shootable ray reaches it; otherwise it walks the same path-following routine as the melee enemy.
 * During the wind-up it stands still and turns to face the target. When the animation ends,
 * DoAttack fires a single projectile, or a fan of projectiles spread evenly across a configured
 * arc.
 */
using OpenTK;
using System;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors
{
    class RangedActorBehavior : BaseEnemyBehavior
    {
        private bool attackQueued = false;

        private readonly float range;
        private readonly ProjectileType projectile;
        private readonly int numProjs;
        private readonly float projSpan;


        public RangedActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            this.range = obj.Get("range").GetFloat();
            this.aggroRange = obj.Get("aggro-range").GetFloat();
            this.lookRange = obj.Get("max-range").GetFloat();
            this.projectile = resBank.GetProjectile(obj.Get("projectile").GetString());

            if (obj.Get("num-projectiles").Type != TiltedEngine.SValueType.Null)
            {
                this.numProjs = obj.Get("num-projectiles").GetInteger();
                // The span is configured in degrees and stored in radians; 90 becomes π/2.
                this.projSpan = obj.Get("projectile-span").GetInteger() * (float)Math.PI / 180;
            }
            else
            {
                // Without a count the span stays 0 and DoAttack takes the single-projectile
                // branch.
                this.numProjs = 1;
            }
        }


        protected override bool DoUpdate(int ms)
        {
            bool movement = false;

            if (this.Attacking)
            {
                this.attacking -= ms;
                PhysicsSystem.ApplyLinearVelocity(this.actor.PhysicsBody, 0f, 0f);

                // Marking movement here stops the later zero-velocity call from running a second
                // time this frame.
                movement = true;

                // change facing dir
                Vector2 targetDir = this.target.Position - this.actor.Position;
                float targetAngle = (float)Math.Atan2(targetDir.Y, targetDir.X) + (float)Math.PI;
                // Same 8-way rounding as in path following: the heading is shifted into 0..2π,
                // rounded to the nearest 45-degree sector and wrapped with % 8.
                this.direction = ((int)(targetAngle / (float)(Math.PI / 4) - 0.5f + 1) % 8);
            }

            // has attack animation finished?
            if (this.attackQueued && !this.Attacking)
                this.DoAttack(this.actor);

            if (!this.actor.Attacking)
            {
                float distSqr = (this.actor.Position - this.target.Position).LengthSquared;

                // Both the range and a clear shot are needed. If either fails, the enemy walks
                // instead.
                if (distSqr < this.range * this.range && PhysicsSystem.QueryRayShootable(this.actor.Position, this.target.Position))
                {
                    this.actor.Attack();
                }
                // if not, do we need to move to get to the target?
                else if (!this.pathfinding)
                {
                    this.pathfindCooldown -= ms;

                    // do the cooldown tests again
                    if (path == null || (path[path.Length - 1] - target.Position).LengthSquared > 6)
                        Pathfind(target.Position);

                    else
                    {
                        if (path.Length > currPathNode + 1)
                        {
                            // When the actor's projection falls strictly inside the segment from
                            // the current node to the next, the current node counts as passed.
                            float t = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
                            if (t > 0 && t < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
                                currPathNode++;
                        }
                        else if (path.Length > currPathNode)
                        {
                            if ((actor.Position - path[currPathNode]).LengthSquared < 0.5f * 0.5f)
                                currPathNode = path.Length;
                        }

                        Vector2 dir;

                        if (path.Length > currPathNode)
                            dir = path[currPathNode] - actor.Position;
                        else
                            dir = target.Position - actor.Position;

                        dir.Normalize();

                        // A zero-length direction normalizes to NaN, so the enemy stops for this
                        // frame and skips that node.
                        if (float.IsNaN(dir.X) || float.IsNaN(dir.Y))
                        {
                            dir.X = dir.Y = 0;
                            currPathNode++;
                        }
                        else
                        {
                            dir *= (PhysicsSystem.SpeedMultiplier * Speed);
                        }

                        PhysicsSystem.ApplyLinearVelocity(this.actor.PhysicsBody, dir.X, dir.Y);
                        movement = true;

                        if (!this.idle)
                        {
                            // update facing dir
                            float targetAngle = (float)Math.Atan2(dir.Y, dir.X) + (float)Math.PI;
                            this.direction = ((int)(targetAngle / (float)(Math.PI / 4) - 0.5f + 1) % 8);
                        }
                        else
                            RefreshSize();
                    }
                }
            }

            if (!movement)
                PhysicsSystem.ApplyLinearVelocity(this.actor.PhysicsBody, 0f, 0f);

            if (this.Sprite.Update(ms))
                RefreshSize();

            return false;
        }


        public override void Attack(WorldActor actor)
        {
            this.attacking = 1;
            this.attacking = this.Sprite.Length;
            this.Sprite.Reset();
            RefreshSize();

            this.attackQueued = true;

            if (this.attackSnd != null)
                this.attackSnd.Play3D(actor.Position);
        }


        private void DoAttack(WorldActor actor)
        {
            // The queue is cleared first, so the next wind-up can queue a fresh volley.
            this.attackQueued = false;
            RefreshSize();

            // The unnormalized vector to the target is used as the shot direction.
            float vel_x = this.target.Position.X - actor.Position.X;
            float vel_y = this.target.Position.Y - actor.Position.Y;

            if (this.numProjs == 1)
            {
                WorldProjectile proj = this.projectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier);
                proj.SetDirection(vel_x, vel_y);
                EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj);
            }
            else
            {
                var node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);

                // Atan2 of the reversed vector plus π gives the angle pointing at the target. The
                // first shot is moved back by half the span and then forward by half of one slice,
                // so each shot sits in the middle of its equal slice of the arc.
                float angle = (float)Math.Atan2(-vel_y, -vel_x);
                // relative angle from the first projectile
                angle -= this.projSpan / 2;

                angle += (float)Math.PI;

                angle += this.projSpan / this.numProjs / 2;

                for (int i = 0; i < this.numProjs; i++)
                {
                    // rotate angle to choose next direction
                    float direction = this.projSpan / this.numProjs * i + angle;

                    var proj = this.projectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier);
                    proj.SetDirection((float)Math.Cos(direction), (float)Math.Sin(direction));

                    node.Place(proj.Position.X, proj.Position.Y, proj);
                }
            }
        }
    }
}
