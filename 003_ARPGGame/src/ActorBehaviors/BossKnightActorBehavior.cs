/*
 * Drives a boss enemy that stays dormant until an "Activate Boss" event or a networked hit. Once
 * active, it chases its target for melee swings and alternates with two timed abilities. The
 * whirlwind sprays projectile shards and damages nearby actors; the strike sends branching damage
 * lines toward every player. DoUpdate is the per-frame entry: it resolves a queued swing, steps
 * live Strike lines, then runs whichever ability is active or else counts both cooldowns down and
 * walks a path. Only the host starts an ability and broadcasts it, and clients replay it through
 * NetWhirlwind and NetStrike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;
using TiltedEngine.WorldObjects.ScriptNodes;
using ARPGGame.ActorBehaviors.Players;
using System.Drawing;

namespace ARPGGame.ActorBehaviors
{
    class BossKnightActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// Set by Attack and cleared by DoAttack; while set, DoUpdate resolves the hit as soon as
        /// the attacking countdown reaches zero.
        /// </summary>
        private bool attackQueued;

        private int dmg;
        private float range;

        private int wwDmg;
        private float wwRange;
        private int wwDelay;
        /// <summary>
        /// Whirlwind cooldown in ms. It only counts down in the normal state and is held at wwDelay
        /// while a whirlwind runs, so the full delay starts after the whirlwind ends.
        /// </summary>
        private int wwTimer;
        private int wwDur;
        private int wwDurTimer;
        private ProjectileType wwShard;
        private Sprite wwSpr;

        private int strikeDelay;
        private int strikeTimer;

        private int strikeDmg;
        private int strikeDur;
        /// <summary>
        /// Remaining strike wind-up in ms; the strikes launch when it drops to zero or below. It
        /// outranks the whirlwind both in DoUpdate and in the Sprite getter.
        /// </summary>
        private int strikeDurTimer;
        private Sprite strikeParticle;
        private Sprite strikeSpr;
        /// <summary>
        /// Damage lines in flight; each steps forward when its Timer runs out, may fork, and is
        /// removed once its TTL reaches zero.
        /// </summary>
        private List<Strike> strikes;

        /// <summary>
        /// Boss-to-target vector captured when a swing starts, compared by DoAttack against the
        /// current one.
        /// </summary>
        private Vector2 hitDir;

        private bool bossActivated;
        private Sprite inactiveSpr;

        public override Sprite Sprite
        {
            get
            {
                // Priority is strike animation, then whirlwind animation, then the base sprite
                // once activated, or the dormant default sprite before that.
                if (strikeDurTimer <= 0)
                {
                    if (wwDurTimer <= 0)
                    {
                        if (bossActivated)
                        {
                            return base.Sprite;
                        }
                        else
                        {
                            return inactiveSpr;
                        }
                    }
                    return wwSpr;
                }
                return strikeSpr;
            }
        }

        public override bool IgnoreHitEffects
        {
            get
            {
                return true;
            }
        }

        public BossKnightActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            this.dmg = obj.Get("dmg").GetInteger();

            this.wwDmg = obj.Get("whirlwind-dmg").GetInteger();
            this.wwDelay = obj.Get("whirlwind-timer").GetInteger();
            this.wwDur = obj.Get("whirlwind-dur").GetInteger();
            this.wwRange = obj.Get("whirlwind-range").GetFloat();
            this.wwShard = resBank.GetProjectile(obj.Get("whirlwind-shard").GetString());
            // Starting the cooldown at the full delay keeps the boss from whirlwinding on its
            // first active frame.
            this.wwTimer = this.wwDelay;
            this.wwDurTimer = 0;

            this.strikeDmg = obj.Get("strike-dmg").GetInteger();
            this.strikeDelay = obj.Get("strike-timer").GetInteger();
            this.strikeParticle = resBank.GetSprite(obj.Get("strike-effect").GetString());
            this.strikeTimer = this.strikeDelay;
            this.strikeDurTimer = 0;

            this.strikes = new List<Strike>();

            this.lookRange = this.aggroRange = 45f;

            bossActivated = false;
            // The boss waits for this event; DamagedFromNet can also activate it.
            EventSystem.Instance.Subscibe("Activate Boss", ActivateBoss);
        }

        private void ActivateBoss()
        {
            // Clearing IsStatic lets the physics body move.
            actor.PhysicsBody.IsStatic = false;
            bossActivated = true;
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            // Treats the body mass as a circle's area and scales that radius by 2.5; for a mass of
            // π the radius is 1 and the melee range is 2.5 units.
            this.range = (float)Math.Sqrt(actor.PhysicsBody.Mass / Math.PI) * 2.5f;

            this.inactiveSpr = sprites["default"];
            this.wwSpr = sprites["whirlwind"];
            this.strikeSpr = sprites["strike"];
            this.strikeDur = strikeSpr.Length - strikeSpr[strikeSpr.FrameCount - 1].Item1;
            base.Initialize(actor, sprites);
        }

        protected override bool DoUpdate(int ms)
        {
            // While dormant only the animation advances; no timers, strikes or movement run.
            if (!bossActivated)
            {
                if (Sprite.Update(ms))
                {
                    RefreshSize();
                }
                return false;
            }

            if (Attacking) this.attacking -= ms;
            if (attackQueued && !Attacking) DoAttack(actor);

            // Iterating backwards keeps RemoveAt valid, and forks appended at the end are not
            // stepped until the next frame.
            for (int i = strikes.Count - 1; i >= 0; i--)
            {
                var s = strikes[i];
                s.Timer -= ms;
                if (s.Timer <= 0)
                {
                    var rand = EnemyHiveMind.Random;

                    float len = 1.75f;
                    Vector2 dir = new Vector2((float)Math.Cos(s.Angle), (float)Math.Sin(s.Angle));
                    for (float f = 0f; f < len; f += 0.75f)
                    {
                        Vector2 effectPos = s.Position + dir * f;
                        ParticleSystem.Instance.SpawnParticleSpawner(effectPos, 0.2f, strikeParticle, Vector2.Zero, 0f, 0f, 25, 5, 20);
                    }

                    Vector2 newPos = s.Position + dir * len;
                    // p2 is a 0.2-unit sideways offset, giving three parallel rays that widen the
                    // line to about 0.4 units.
                    Vector2 p = (s.Position - newPos);
                    Vector2 p2 = p.PerpendicularLeft;
                    p2.NormalizeFast();
                    p2 *= 0.2f;
                    // Shared by the three rays so a player crossed by several of them is damaged
                    // only once per step.
                    List<WorldObject> stuffHit = new List<WorldObject>();
                    Action<WorldObject> act = delegate(WorldObject obj)
                    {
                        var actor = obj as WorldActor;
                        if (actor != null)
                        {
                            var beh = actor.Behaviour as PlayerActorBehavior;
                            if (beh != null && !stuffHit.Contains(obj))
                            {
                                beh.Damaged(this.actor, strikeDmg);
                                stuffHit.Add(obj);
                            }
                        }
                    };
                    PhysicsSystem.QueryRay(s.Position, newPos, act);
                    PhysicsSystem.QueryRay(s.Position + p2, newPos + p2, act);
                    PhysicsSystem.QueryRay(s.Position - p2, newPos - p2, act);

                    s.Position = newPos;
                    // Adding rather than resetting keeps leftover time: a timer at -10 becomes 90,
                    // so steps stay about 100 ms apart.
                    s.Timer += 100;
                    // A line starts with TTL 10, so an unforked line travels 10 steps, or 17.5
                    // units.
                    s.TTL--;
                    if (s.TTL <= 0)
                    {
                        strikes.RemoveAt(i);
                    }
                    else
                    {
                        // One chance in six per step to fork a branch turned up to π/3 either way.
                        // The branch fires after 200 ms and inherits the remaining TTL, so it ends
                        // on the same step count as its parent.
                        if (rand.Next(6) == 0)
                        {
                            Strike s2 = new Strike(200, s.Position, s.Angle + (float)(((rand.NextDouble() - 0.5) * Math.PI / 1.5)));
                            s2.TTL = s.TTL;
                            strikes.Add(s2);
                        }
                        // Heading jitter of at most π/18 either way makes the line wander.
                        s.Angle += (float)(((rand.NextDouble() - 0.5) * Math.PI / 9));
                    }
                }
            }

            if (strikeDurTimer > 0)
            {
                strikeDurTimer -= ms;
                strikeTimer = strikeDelay;
                // During the wind-up the boss stands still and its strike cooldown is pinned at
                // full.
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0f, 0f);
                if (strikeDurTimer <= 0)
                {
                    // spawn strikes
                    var rand = EnemyHiveMind.Random;
                    // Lines from an earlier volley are discarded before the new ones launch.
                    strikes.Clear();
                    foreach (WorldActor plr in GameBase.Instance.GetPlayers())
                    {
                        float angle = (float)Math.Atan2(plr.Position.Y - actor.Position.Y, plr.Position.X - actor.Position.X);
                        strikes.Add(new Strike(rand.Next(200, 350), actor.Position, angle));
                        // The target gets two extra lines at ±120°, three evenly spaced in all,
                        // while every other player gets one aimed at them. First delays are 200 to
                        // 349 ms.
                        if (plr == target)
                        {
                            strikes.Add(new Strike(rand.Next(200, 350), actor.Position, angle + (float)((2 * Math.PI) / 3)));
                            strikes.Add(new Strike(rand.Next(200, 350), actor.Position, angle - (float)((2 * Math.PI) / 3)));
                        }
                    }
                }
            }
            else if (wwDurTimer > 0)
            {
                // Fires whenever the timer crosses a multiple of 250 ms this frame. At 1010 with
                // ms 16, 10 - 16 <= 0 fires, while at 994 the remainder 244 does not. A wwDur that
                // is a multiple of 250 fires on the first frame.
                if ((wwDurTimer % 250) - ms <= 0)
                {
                    var rand = EnemyHiveMind.Random;

                    WorldNode world = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
                    for (int i = 0; i < 7; ++i)
                    {
                        double angle = rand.NextDouble() * Math.PI * 2;

                        var proj = wwShard.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier, false, -1);

                        proj.SetDirection((float)Math.Cos(angle), (float)Math.Sin(angle));

                        world.Place(proj.Position.X, proj.Position.Y, proj);
                    }

                    RectangleF hitRect = new RectangleF(actor.Position.X - wwRange, actor.Position.Y - wwRange, wwRange * 2.0f, wwRange * 2.0f);
                    // Same-category actors are skipped, and the ray must hit the actor's own body
                    // first, so actors behind another body are spared.
                    PhysicsSystem.QueryRect(hitRect, delegate(WorldObject obj)
                    {
                        WorldActor act = obj as WorldActor;
                        if (act == null || act.Category == actor.Category) return;

                        Vector2 dir2 = obj.Position - actor.Position;
                        dir2.Normalize();
                        var collision = PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, actor.Position.X + dir2.X * wwRange, actor.Position.Y + dir2.Y * wwRange);
                        if (collision.HitBody == obj.PhysicsBody)
                        {
                            obj.Hit(actor, wwDmg, null);
                        }
                    });
                }
                wwDurTimer -= ms;
                // Holding the cooldown at full stops it running during the whirlwind, and the boss
                // stands still.
                wwTimer = wwDelay;
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0f, 0f);
            }
            else
            {
                bool move = false;
                strikeTimer -= ms;
                wwTimer -= ms;

                // Only the host starts abilities and tells clients; the whirlwind wins when both
                // cooldowns expire in the same frame.
                if (wwTimer <= 0 && !TiltedEngine.Networking.Network.IsClient)
                {
                    wwDurTimer = wwDur;
                    TiltedEngine.Networking.Network.SendToAll("BossKnightAbility", actor.NodeId, actor.Position, 1);
                }
                else if (strikeTimer <= 0 && !TiltedEngine.Networking.Network.IsClient)
                {
                    strikeDurTimer = strikeDur;
                    TiltedEngine.Networking.Network.SendToAll("BossKnightAbility", actor.NodeId, actor.Position, 2);
                }
                else if (!actor.Attacking)
                {
                    Vector2 dir = actor.Position - target.Position;
                    if (dir.LengthSquared < range * range)
                    {
                        actor.Attack();
                    }
                    else if (!pathfinding)
                    {
                        pathfindCooldown -= ms;
                        // A new path is requested when none exists or its end lies more than √6
                        // (about 2.45) units from the target's current position.
                        if (path == null || (path[path.Length - 1] - target.Position).LengthSquared > 6f)
                        {
                            Pathfind(target.Position);
                        }
                        else
                        {
                            // proceed with movement
                            if (path.Length > currPathNode + 1)
                            {
                                // fraction projects the actor onto the current segment, measured
                                // from the next node. A value between 0 and the segment's squared
                                // length means the actor is alongside it, so it moves on. Nodes
                                // (0,0) and (2,0) with the actor at (1,0.5) give 2, inside (0,4),
                                // so currPathNode advances.
                                float fraction = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
                                if (fraction > 0f)
                                {
                                    if (fraction < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
                                    {
                                        currPathNode++;
                                    }
                                }
                            }
                            else if (path.Length > currPathNode)
                            {
                                // On the last node, coming within 0.5 units marks the path done,
                                // after which the boss heads straight at the target.
                                if ((actor.Position - path[currPathNode]).LengthSquared < 0.25f)
                                {
                                    currPathNode = path.Length;
                                }
                            }

                            Vector2 velocity;

                            if (path.Length > currPathNode)
                            {
                                velocity = path[currPathNode] - actor.Position;
                            }
                            else
                            {
                                velocity = target.Position - actor.Position;
                            }

                            velocity.Normalize();

                            // Normalizing a zero vector yields NaN when the actor sits exactly on
                            // the point; it then stops this frame and skips that node.
                            if (float.IsNaN(velocity.X) || float.IsNaN(velocity.Y))
                            {
                                velocity.X = velocity.Y = 0f;
                                currPathNode++;
                            }
                            else
                            {
                                velocity *= PhysicsSystem.SpeedMultiplier * Speed;
                            }

                            PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, velocity.X, velocity.Y);

                            move = true;

                            if (!idle)
                            {
                                // Maps the heading to one of eight sectors; velocity along +X
                                // gives angle π, and 4 - 0.5 + 1 truncates to sector 4.
                                float angle = (float)Math.Atan2(velocity.Y, velocity.X) + (float)Math.PI;
                                direction = (int)(angle / (Math.PI / 4) - 0.5 + 1) % 8;
                            }
                            else
                            {
                                RefreshSize();
                            }
                        }
                    }
                }

                // Any normal-state frame without walking, including melee and pending path
                // requests, stops the body.
                if (!move)
                {
                    PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0f, 0f);
                }
            }

            if (Sprite.Update(ms))
            {
                RefreshSize();
            }

            return false;
        }

        public override void Attack(WorldActor actor)
        {
            if (target == null) return;

            float needRange = range;
            // The 0.5 added to the squared range gives a little slack at the edge.
            if ((actor.Position - target.Position).LengthSquared > needRange * needRange + 0.5) return;

            this.hitDir = actor.Position - target.Position;

            this.attacking = 1;

            // The swing lasts the whole current animation, and the body stays frozen until
            // DoAttack releases it.
            this.attacking = (int)Sprite.Length;
            Sprite.Reset();
            RefreshSize();
            this.attackQueued = true;
            actor.PhysicsBody.IsStatic = true;

            if (attackSnd != null)
            {
                attackSnd.Play3D(actor.Position, false);
            }
        }

        private void DoAttack(WorldActor actor)
        {
            // The body is released and the queue cleared before any early return, so a vanished or
            // distant target never leaves the boss frozen.
            actor.PhysicsBody.IsStatic = false;
            this.attackQueued = false;
            RefreshSize();
            if (target == null) return;

            float needRange = range;
            if ((actor.Position - target.Position).LengthSquared > needRange * needRange + 0.5) return;

            Vector2 dir = actor.Position - target.Position;
            dir.Normalize();
            hitDir.Normalize();
            // The hit lands only if the target's bearing turned less than 60° since the swing
            // began (unit-vector dot at least 0.5), it is still in range, and the ray reaches it.
            if (Vector2.Dot(hitDir, dir) < 0.5) return;

            var collision = PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, target.Position.X, target.Position.Y);
            if (collision.HitBody == target.PhysicsBody)
            {
                target.Hit(actor, (int)(dmg * EnemyHiveMind.Instance.EnemyDamageMultiplier), null);
            }
        }

        /// <summary>
        /// A networked hit wakes a dormant boss before normal damage handling.
        /// </summary>
        public override void DamagedFromNet(int dmg, Vector2 dir, object hitEffect)
        {
            if (!bossActivated)
            {
                ActivateBoss();
            }
            base.DamagedFromNet(dmg, dir, hitEffect);
        }

        /// <summary>
        /// Client side of a host-started whirlwind: snaps to the host's position and starts the
        /// timer.
        /// </summary>
        public void NetWhirlwind(Vector2 pos)
        {
            actor.Position = pos;
            wwDurTimer = wwDur;
        }

        public void NetStrike(Vector2 pos)
        {
            actor.Position = pos;
            strikeDurTimer = strikeDur;
        }
    }

    /// <summary>
    /// One travelling damage line: TTL counts steps left, Timer the ms until the next step, and
    /// Position and Angle (radians) give its tip and heading.
    /// </summary>
    class Strike
    {
        public int TTL;
        public int Timer;
        public Vector2 Position;
        public float Angle;

        public Strike(int timer, Vector2 pos, float ang)
        {
            this.TTL = 10;
            this.Timer = timer;
            this.Position = pos;
            this.Angle = ang;
        }
    }
}
