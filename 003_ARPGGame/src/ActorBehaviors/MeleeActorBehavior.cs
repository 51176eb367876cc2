/*
 * Drives a melee enemy. When the target is within reach it starts an attack; otherwise it follows
 * its path toward the target. An attack has two phases. First, Attack records the direction to the
 * target, plays the animation, freezes the body and queues the hit. When the animation ends,
 * DoUpdate calls DoAttack, which unfreezes the body and applies damage only if the target is still
 * near, still roughly in the same direction and not blocked.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors
{
    class MeleeActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// Set by Attack and cleared by DoAttack, so each wind-up produces at most one hit.
        /// </summary>
        private bool attackQueued = false;

        private readonly int dmg;
        private float range;
        /// <summary>
        /// The vector from the target to the attacker, captured when the wind-up starts.
        /// </summary>
        private Vector2 hitDir;


        public MeleeActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            dmg = obj.Get("dmg").GetInteger();
            aggroRange = obj.Get("aggro-range").GetFloat();
            lookRange = obj.Get("max-range").GetFloat();
        }


        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            // The square root of mass over pi is the radius of a circle whose area equals the
            // mass, and the reach is 2.5 times that. Mass pi × 0.16 gives radius 0.4 and reach
            // 1.0.
            range = (float)Math.Sqrt(actor.PhysicsBody.Mass / Math.PI) * 2.5f;
        }


        protected override bool DoUpdate(int ms)
        {
            if (Attacking)
            {
                attacking -= ms;
            }

            // has attack animation finished?
            if (attackQueued && !Attacking)
                DoAttack(actor);

            var movement = false;

            // is target attackable?
            if (!actor.Attacking)
            {
                float distSqr = (actor.Position - target.Position).LengthSquared;

                // Comparing squared lengths avoids a square root.
                if (distSqr < range * range)
                {
                    actor.Attack();
                }
                // if not, do we need to move to get to the target?
                else if (!pathfinding)
                {
                    pathfindCooldown -= ms;

                    // do the cooldown tests again
                    if (path == null || (path[path.Length - 1] - target.Position).LengthSquared > 6)
                        Pathfind(target.Position);

                    else
                    {
                        if (path.Length > currPathNode + 1)
                        {
                            // The current node is projected onto the segment to the next node. A
                            // value strictly between 0 and the segment's squared length means the
                            // actor already lies between the two nodes, so it moves on to the next
                            // one.
                            float t = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
                            if (t > 0 && t < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
                                currPathNode++;
                        }
                        else if (path.Length > currPathNode)
                        {
                            // Within 0.5 units of the final node, the path is treated as done and
                            // the actor heads straight for the target.
                            if ((actor.Position - path[currPathNode]).LengthSquared < 0.5f * 0.5f)
                                currPathNode = path.Length;
                        }

                        Vector2 dir;

                        if (path.Length > currPathNode)
                            dir = path[currPathNode] - actor.Position;
                        else
                            dir = target.Position - actor.Position;

                        dir.Normalize();

                        // Normalizing a zero-length vector gives NaN. This happens when the actor
                        // stands exactly on its goal, so it stops for this frame and skips that
                        // node.
                        if(float.IsNaN(dir.X)||float.IsNaN(dir.Y))
                        {
                            dir.X=dir.Y=0;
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
                            // Atan2 plus pi maps the heading to 0..2π. Dividing by π/4 and adding
                            // 0.5 before truncating rounds to the nearest of 8 sectors, and % 8
                            // folds 8 back to 0. For example, a heading of (1,0) gives π, then
                            // 4.5, then sector 4; a heading of (-1,0) gives 2π, then 8.5, then 8,
                            // then 0.
                            this.direction = ((int)(targetAngle / (float)(Math.PI / 4) - 0.5f + 1) % 8);
                        }
                        else
                            RefreshSize();
                    }
                }
            }

            // Any frame that did not set a velocity clears it, so the enemy does not drift.
            if (!movement)
                PhysicsSystem.ApplyLinearVelocity(this.actor.PhysicsBody, 0f, 0f);

            if (this.Sprite.Update(ms))
                RefreshSize();

            // This behavior never reports itself finished from its update.
            return false;
        }


        public override void Attack(TiltedEngine.WorldObjects.WorldActor actor)
        {
            //  we killed our target
            if (target == null)
                return;
            //  calculate direction and distance
            var distSqr = (actor.Position - target.Position).LengthSquared;
            //  we are too far apart
            if (distSqr > this.range * this.range + 0.5f)
                return;

            this.hitDir = actor.Position - target.Position;

            this.attacking = 1;
            this.attacking = this.Sprite.Length;
            this.Sprite.Reset();
            RefreshSize();

            this.attackQueued = true;

            // The body stays static for the whole wind-up and is released in DoAttack.
            this.actor.PhysicsBody.IsStatic = true;

            if (this.attackSnd != null)
                this.attackSnd.Play3D(actor.Position);
        }


        private void DoAttack(TiltedEngine.WorldObjects.WorldActor actor)
        {
            // The body is released and the queue cleared before the checks below, so an attack
            // that misses still ends the wind-up.
            this.actor.PhysicsBody.IsStatic = false;
            this.attackQueued = false;
            RefreshSize();

            //  we killed our target
            if (target == null)
                return;
            //  calculate direction and distance
            var distSqr = (actor.Position - target.Position).LengthSquared;
            //  the target is too far away
            if (distSqr > this.range * this.range + 0.5f)
                return;

            var dir = actor.Position - target.Position;

            dir.Normalize();
            this.hitDir.Normalize();

            // must hit approximately in the direction of the target
            if (Vector2.Dot(this.hitDir, dir) < 0.5)
                return;

            // only hit if nothing blocks the line to the target
            if (PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, target.Position.X, target.Position.Y).HitBody == target.PhysicsBody)
            {
                // Damage is scaled by the global enemy multiplier and truncated. For example, 10 ×
                // 1.5 gives 15.
                target.Hit(actor, (int)(dmg * EnemyHiveMind.Instance.EnemyDamageMultiplier), null);
            }
        }
    }
}
