/*
 * Drives a spell-casting enemy. Each update it ticks a timer for each configured ability and
 * queues the abilities that are ready. It then does one of three things: blinks away from a close
 * target, starts an attack for the front of the queue, or walks toward the target. Each ability is
 * optional: an unconfigured one keeps a null resource, and DoUpdate checks for that to skip it.
 * Attack marks a queued ability as pending, and when the attack window ends DoUpdate calls
 * DoAttack to pop it, run it and rearm its timer. Seeker projectiles are steered in 50 ms steps,
 * and blinks and summons are broadcast so clients replay them through NetBlink and NetSummonActor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;
using TiltedEngine;
using System.Drawing;
using TiltedEngine.Networking;

namespace ARPGGame.ActorBehaviors
{
    /// <summary>
    /// Builds on BaseEnemyBehavior and uses its actor, target, attacking, direction, path,
    /// currPathNode and pathfinding state.
    /// </summary>
    class CasterActorBehavior : BaseEnemyBehavior
    {
        /// <summary>
        /// Attack distance. Queued non-heal abilities start only when the target is closer than
        /// this with a clear shot, and the caster walks toward the target only when it is farther
        /// than this.
        /// </summary>
        float range;
        /// <summary>
        /// Set by Attack and cleared by DoAttack. While true, an ability is waiting for the current
        /// attack window to end.
        /// </summary>
        bool attackQueued;
        /// <summary>
        /// FIFO of abilities whose timers have run out, and the next attack runs the front entry.
        /// An ability is added only when its timer crosses zero. Its timer then stays at or below
        /// zero until DoAttack rearms it, so each ability appears at most once.
        /// </summary>
        List<LichAttacks> queuedAttacks;

        #region Nova
        ProjectileType novaProjectile;      //The projectile for the nova
        int novaParts;                      //The amount of projectiles for the nova
        /// <summary>
        /// Running value that DoUpdate lowers by the elapsed milliseconds. Crossing zero queues a
        /// nova, and DoAttack then adds novaCountdown back.
        /// </summary>
        int novaTimer;                      //The cooldown for the nova
        /// <summary>
        /// Fixed interval read from "timer" and never decremented.
        /// </summary>
        int novaCountdown;                  //The timer value of the nova
        #endregion
        #region Spawn
        ActorType summonActor;              //The actor to spawn
        Sprite summonEffect;                //The sprite to show when an actor is spawned
        int summonParts;                    //The amount of actors to summon
        /// <summary>
        /// Running value, handled the same way as novaTimer, with summonCountdown as its interval.
        /// </summary>
        int summonTimer;                    //The cooldown for the spawning
        int summonCountdown;                //The timer value for the spawning
        #endregion
        #region Seeker
        ProjectileType seekerProjectile;    //The projectile used for seeking
        int seekerParts;                    //The amount of projectiles used for seeking
        int seekerTTL;                      //How long the seeking projectiles should track their targets for
        float seekerSpan;                   //The angular size in which we should place the projectiles
        float seekerAngSpeed;               //How fast they can turn
        /// <summary>
        /// Running value, handled the same way as novaTimer, with seekerCountdown as its interval.
        /// </summary>
        int seekerTimer;                    //The cooldown for the seeking projectiles
        int seekerCountdown;                //The timer value for the seeking projectile
        /// <summary>
        /// Starts at zero, so the first steering step runs on the first update.
        /// </summary>
        int seekerProjTimer;                //Timer for when to update the projectiles
        /// <summary>
        /// Created only when a seeker block is configured. While it is null, DoUpdate skips
        /// steering entirely.
        /// </summary>
        List<LichSeekerAttack> seekingProjectiles; //A list of projectiles which are actively seeking
        #endregion
        #region Heal
        Sprite healingParticle;             //The particle to show when the healing is active
        int healingAmnt;                    //The amount to heal by
        float healingRange;                 //The range to heal in
        int healingCountdown;               //The timer value after healing
        /// <summary>
        /// Running value. If it crosses zero with nobody to heal, it is pushed back 150 ms and
        /// checked again.
        /// </summary>
        int healingTimer;                   //The timer to turn on the healing 
        #endregion
        #region Blink
        Sprite blinkEffect;                 //The effect to show when a lich blinks
        float blinkRange;                   //The range in which the lich should blink
        float blinkDist;                    //The distance to blink
        /// <summary>
        /// Running value. Each time it crosses zero it is set to 175, so a blink that cannot happen
        /// yet is retried every 175 ms; a real blink reloads it with blinkCountdown.
        /// </summary>
        int blinkTimer;                     //The timer for blinking
        int blinkCountdown;                 //The timer value of the blinking
        #endregion

        /// <summary>
        /// Each ability block is read only when its value is an object, so a missing ability keeps
        /// null resources and zero timers. Every running timer starts at its full interval, so an
        /// ability is first used one interval after spawning.
        /// </summary>
        public CasterActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank)
        {
            queuedAttacks = new List<LichAttacks>();
            aggroRange = obj.Get("aggro-range").GetFloat();
            lookRange = aggroRange;
            range = obj.Get("range").GetFloat();
            
            if (obj.Get("blink").Type == SValueType.Object)
            {
                SObject blink = obj.Get("blink").GetObject();
                blinkEffect = resBank.GetSprite(blink.Get("effect").GetString());
                blinkRange = blink.Get("range").GetFloat();
                blinkDist = blink.Get("dist").GetFloat();
                blinkTimer = blink.Get("timer").GetInteger();
                blinkCountdown = blinkTimer;
            }

            if (obj.Get("nova").Type == SValueType.Object)
            {
                SObject nova = obj.Get("nova").GetObject();
                novaProjectile = resBank.GetProjectile(nova.Get("projectile").GetString());
                novaParts = nova.Get("parts").GetInteger();
                novaTimer = nova.Get("timer").GetInteger();
                novaCountdown = novaTimer;
            }

            if (obj.Get("summon").Type == SValueType.Object)
            {
                SObject summon = obj.Get("summon").GetObject();
                summonActor = resBank.GetActor(summon.Get("actor").GetString());
                summonEffect = resBank.GetSprite(summon.Get("effect").GetString());
                summonParts = summon.Get("parts").GetInteger();
                summonTimer = summon.Get("timer").GetInteger();
                summonCountdown = summonTimer;
            }
            if (obj.Get("seeker").Type == SValueType.Object)
            {
                SObject seeker = obj.Get("seeker").GetObject();
                seekerProjectile = resBank.GetProjectile(seeker.Get("projectile").GetString());
                seekerParts = seeker.Get("parts").GetInteger();
                seekerTimer = seeker.Get("timer").GetInteger();
                seekerTTL = seeker.Get("ttl").GetInteger();
                // The span is given in whole degrees and converted to radians; for example, 90
                // becomes about 1.571.
                seekerSpan = seeker.Get("span").GetInteger() * (float)Math.PI / 180f;
                seekerAngSpeed = seeker.Get("ang-speed").GetFloat();
                seekerCountdown = seekerTimer;

                seekingProjectiles = new List<LichSeekerAttack>();
            }

            if (obj.Get("healing").Type == SValueType.Object)
            {
                SObject healing = obj.Get("healing").GetObject();
                healingParticle = resBank.GetSprite(healing.Get("particle").GetString());
                healingAmnt = healing.Get("health").GetInteger();
                healingRange = healing.Get("range").GetFloat();
                healingTimer = healing.Get("timer").GetInteger();
                healingCountdown = healingTimer;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: finish a running attack, fire a pending ability, steer
        /// seekers, tick the timers, then pick one of blink, attack or movement. It always returns
        /// false.
        /// </summary>
        protected override bool DoUpdate(int ms)
        {
            bool moved = false;
            // Idle means the actor has no movement direction. It later decides whether facing is
            // updated or the size refreshed.
            idle = (actor.MoveDirection.X * actor.MoveDirection.X + actor.MoveDirection.Y * actor.MoveDirection.Y <= 0);

            // While attacking, the caster stands still and turns to face the target.
            if (Attacking)
            {
                attacking -= ms;
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
                moved = true;
                Vector2 pos = target.Position - actor.Position;
                float angle = (float)Math.Atan2(pos.Y, pos.X);
                angle += (float)Math.PI; //To fix Atan2
                // The angle lies in (0, 2π] after the shift and maps to one of eight sectors. A
                // target directly right gives π, so 4 + 0.5 becomes direction 4; a target directly
                // left gives 2π, so 8.5 becomes 8 % 8 = 0.
                direction = (int)(angle / (0.25f * (float)Math.PI) - 0.5f + 1f) % 8;
            }

            if (attackQueued && !Attacking)
            {
                // The attack window has just ended, so the ability picked when Attack ran now
                // fires.
                DoAttack(actor);
            }

            if (seekingProjectiles != null)
            {
                seekerProjTimer -= ms;
                if (seekerProjTimer <= 0)
                {
                    // Adding rather than assigning keeps the 50 ms cadence when a frame
                    // overshoots; at most one steering step runs per update.
                    seekerProjTimer += 50;

                    // Iterates backwards so RemoveAt does not skip the next entry.
                    for (int i = seekingProjectiles.Count - 1; i >= 0; i--)
                    {
                        LichSeekerAttack seek = seekingProjectiles[i];
                        seek.TTL -= 50;
                        if (seek.TTL <= 0 || seek.Projectile.Finished != null)
                        {
                            // Finished is set to the caster whether the seeker expired or had
                            // already finished, and the entry stops being tracked.
                            seek.Projectile.Finished = actor;
                            seekingProjectiles.RemoveAt(i);
                        }
                        else
                        {
                            WorldActor targ = seekingProjectiles[i].Target;
                            WorldProjectile proj = seekingProjectiles[i].Projectile;
                            float angle1 = (float)Math.Atan2(proj.Direction.Y, proj.Direction.X);
                            float angle2 = (float)Math.Atan2(targ.Position.Y - proj.Position.Y, targ.Position.X - proj.Position.X);
                            float angDiff = angle2 - angle1;
                            // Wraps the difference into [-π, π] so the projectile turns the short
                            // way. With a heading of 170° and a bearing of -170°, the raw -340°
                            // becomes +20°.
                            angDiff += angDiff > (float)Math.PI ? -(float)(2 * Math.PI) : angDiff < -(float)Math.PI ? (float)(2 * Math.PI) : 0;
                            float newAngle = angle1;
                            // The projectile turns a fixed seekerAngSpeed radians per 50 ms step
                            // toward the target, with no partial step, so near alignment it swings
                            // from side to side.
                            if (angDiff > 0)
                                newAngle += seekerAngSpeed;
                            else
                                newAngle -= seekerAngSpeed;
                            proj.SetDirection((float)Math.Cos(newAngle), (float)Math.Sin(newAngle));
                        }
                    }
                }
            }
                        
            bool doBlink = false;
            if (blinkEffect != null)
            {
                blinkTimer -= ms;
                if (blinkTimer <= 0)
                {
                    // doBlink is true only on the update where the timer crosses zero.
                    doBlink = true;
                    blinkTimer = 175;
                }
            }

            // Timers tick only while the queue holds at most three entries, so a full queue pauses
            // every countdown.
            if (queuedAttacks.Count <= 3)
            {
                if (novaProjectile != null && novaTimer > 0)
                {
                    novaTimer -= ms;
                    // The timer > 0 guard stops a crossed timer from queueing the same ability
                    // again before DoAttack rearms it.
                    if (novaTimer <= 0) queuedAttacks.Add(LichAttacks.NOVA);
                }
                if (summonActor != null && summonTimer > 0)
                {
                    summonTimer -= ms;
                    if (summonTimer <= 0) queuedAttacks.Add(LichAttacks.SUMMON);
                }
                if (seekerProjectile != null && seekerTimer > 0)
                {
                    seekerTimer -= ms;
                    if (seekerTimer <= 0) queuedAttacks.Add(LichAttacks.SEEKER);
                }

                if (healingParticle != null && healingTimer > 0)
                {
                    healingTimer -= ms;
                    if (healingTimer <= 0)
                    {
                        // Uses the same eligibility test as Heal: an enemy-behaviour actor that is
                        // not dead, not at full health and not ignoring hit effects. The square
                        // has side 2 × healingRange, so its corners reach farther than
                        // healingRange.
                        bool anyTarget = false;
                        RectangleF box = new RectangleF((actor.Position.X - healingRange), (actor.Position.Y - healingRange), healingRange * 2, healingRange * 2);
                        PhysicsSystem.QueryRect(box, (obj) =>
                        {
                            WorldActor target = obj as WorldActor;
                            if (target == null)
                                return;
                            BaseEnemyBehavior beh = target.Behaviour as BaseEnemyBehavior;
                            if (beh == null)
                                return;
                            if (beh.IsDead || beh.FullHealth || beh.IgnoreHitEffects)
                                return;
                            anyTarget = true;
                        });

                        if (anyTarget)
                            queuedAttacks.Add(LichAttacks.HEALING);
                        else
                        {
                            // Nobody needs healing, so the timer is checked again after 150 ms.
                            healingTimer += 150;
                        }
                    }
                }
            }

            // At most one of blink, attack or movement is chosen per update, and only outside an
            // attack.
            if (!actor.Attacking)
            {
                Vector2 pos = actor.Position - target.Position;
                float distSqrd = pos.LengthSquared;
                // Blinks happen only off the client; clients receive them through the CasterBlink
                // message.
                if (distSqrd < blinkRange * blinkRange && doBlink && !Network.IsClient)
                {
                    // The full interval is reloaded even if no walkable spot is found below.
                    blinkTimer = blinkCountdown;
                    // The offset points away from the target and has length blinkDist. With a
                    // blinkDist of 3 and the target directly right, the first candidate is 3 units
                    // left.
                    Vector2 off = actor.Position - target.Position;
                    off.Normalize();
                    off *= blinkDist;
                    Vector2? blinkPos = null;

                    // Prefers moving away from the target and falls back to the opposite side if
                    // that ray is not walkable.
                    if (PhysicsSystem.QueryRayWalkable(actor.Position, actor.Position + off))
                        blinkPos = actor.Position + off;
                    else if (PhysicsSystem.QueryRayWalkable(actor.Position, actor.Position - off))
                        blinkPos = actor.Position - off;

                    if (blinkPos != null)
                    {
                        // Broadcasts first, then applies the blink locally through the same method
                        // that clients use.
                        Network.SendToAll("CasterBlink", actor.NodeId, blinkPos.Value);
                        NetBlink(blinkPos.Value);
                    }
                }
                else if (queuedAttacks.Count > 0 && (queuedAttacks[0] == LichAttacks.HEALING || (distSqrd < range * range && PhysicsSystem.QueryRayShootable(actor.Position, target.Position))))
                {
                    actor.Attack();
                }
                else if (!pathfinding && distSqrd > range * range)
                {
                    pathfindCooldown -= ms;

                    // Repaths when there is no path or its end lies more than √6 ≈ 2.45 units from
                    // the target's current position.
                    if (path == null || (path[path.Length - 1] - target.Position).LengthSquared > 6f)
                    {
                        Pathfind(target.Position);
                    }
                    else
                    {
                        if (path.Length > currPathNode + 1)
                        {
                            // Projects the actor onto the segment between the current and next
                            // nodes. For nodes (0,0) and (4,0), an actor at (1,0) gives 12, which
                            // lies between 0 and 16, so it advances; an actor at (-1,0) gives 20
                            // and does not.
                            float nextPointDist = Vector2.Dot(path[currPathNode] - path[currPathNode + 1], actor.Position - path[currPathNode + 1]);
                            if (nextPointDist > 0)
                            {
                                if (nextPointDist < (path[currPathNode] - path[currPathNode + 1]).LengthSquared)
                                {
                                    currPathNode++;
                                }
                            }
                        }
                        else if (path.Length > currPathNode)
                        {
                            // On the last node, coming within 0.5 units marks the path done, and
                            // the caster then heads straight at the target.
                            if ((actor.Position - path[currPathNode]).LengthSquared < 0.25f)
                                currPathNode = path.Length;
                        }

                        Vector2 dir;
                        if (path.Length > currPathNode)
                            dir = path[currPathNode] - actor.Position;
                        else
                            dir = target.Position - actor.Position;


                        dir.Normalize();
                        // A zero-length direction normalizes to NaN when the actor sits exactly on
                        // its goal. It then stands still this frame and skips the node.
                        if (float.IsNaN(dir.X) || float.IsNaN(dir.Y))
                        {
                            dir.X = dir.Y = 0;
                            currPathNode++;
                        }
                        else
                            dir *= PhysicsSystem.SpeedMultiplier * this.Speed;

                        PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, dir.X, dir.Y);
                        moved = true;
                        // Facing uses the same eight-sector mapping as the attack branch and
                        // changes only while moving.
                        if (!idle)
                        {
                            float angle = (float)Math.Atan2(dir.Y, dir.X);
                            angle += (float)Math.PI; //To fix Atan2
                            direction = (int)(angle / (0.25f * (float)Math.PI) - 0.5f + 1f) % 8;
                        }
                        else
                            RefreshSize();
                    }
                }
            }

            // Nothing moved the caster this update, so leftover velocity is cleared.
            if (!moved)
            {
                PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0, 0);
            }

            if (Sprite.Update(ms))
                RefreshSize();
            return false;
        }

        /// <summary>
        /// Sets the attack window to one full run of the current sprite. DoUpdate counts it down
        /// and calls DoAttack once Attacking turns false. It plays attackSnd at the caster when one
        /// is set.
        /// </summary>
        public override void Attack(WorldActor actor)
        {
            //The actual attack is delayed to the last frame
            attacking = 1;

            
            attacking = Sprite.Length;
            Sprite.Reset();
            attackQueued = true;
            if (attackSnd != null)
                attackSnd.Play3D(actor.Position);
        }

        /// <summary>
        /// Expects at least one queued ability. The ability's interval is added to its running
        /// timer so any overshoot carries over; a nova timer at -10 with an interval of 3000
        /// restarts at 2990.
        /// </summary>
        private void DoAttack(WorldActor actor)
        {
            attackQueued = false;
            LichAttacks attack = queuedAttacks[0];
            queuedAttacks.RemoveAt(0);
            switch (attack)
            {
                case LichAttacks.NOVA:
                    ShootNova();
                    novaTimer += novaCountdown;
                    break;
                case LichAttacks.SUMMON:
                    SummonActor();
                    summonTimer += summonCountdown;
                    break;
                case LichAttacks.SEEKER:
                    ShootSeekers();
                    seekerTimer += seekerCountdown;
                    break;
                case LichAttacks.HEALING:
                    Heal();
                    healingTimer += healingCountdown;
                    break;
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Every actor in the square that passes the scheduling test is healed by healingAmnt. Each
        /// also gets a particle spawner 0.5 units along +Y from its position, emitting toward -Y,
        /// the direction the Up key moves.
        /// </summary>
        public void Heal()
        {
            RectangleF box = new RectangleF((actor.Position.X - healingRange), (actor.Position.Y - healingRange), healingRange * 2, healingRange * 2);
            PhysicsSystem.QueryRect(box, (obj) =>
                {
                    WorldActor target = obj as WorldActor;
                    if (target == null)
                        return;
                    BaseEnemyBehavior beh = target.Behaviour as BaseEnemyBehavior;
                    if (beh == null)
                        return;
                    if (beh.IsDead || beh.FullHealth || beh.IgnoreHitEffects)
                        return;
                    beh.Heal(healingAmnt);
                    ParticleSystem.Instance.SpawnParticleSpawner(target.Position - new Vector2(0, -0.5f), 0.3f, healingParticle, -Vector2.UnitY, 0f, 0.1f, 300, 15, 25, null);
                });
        }

        /// <summary>
        /// Spreads novaParts projectiles evenly around a full circle starting along +X, so 8 parts
        /// leave at 0°, 45° and so on up to 315°. All are placed in the depth-0 container at the
        /// caster's position.
        /// </summary>
        public void ShootNova()
        {
            WorldNode node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
            for (int i = 0; i < novaParts; i++)
            {
                float angle = (float)Math.PI * 2 / novaParts * i;
                WorldProjectile proj = novaProjectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier, false);
                proj.SetDirection((float)Math.Cos(angle), (float)Math.Sin(angle));
                node.Place(proj.Position.X, proj.Position.Y, proj, false);
            }
        }

        /// <summary>
        /// Runs only off the client. Units are spread over a 120° arc centred opposite direction ×
        /// 45°, each 1.5 units out at the middle of its slice; 3 parts facing direction 0 land at
        /// 140°, 180° and 220°.
        /// </summary>
        public void SummonActor()
        {
            if (Network.IsClient)
                return;
            WorldNode node = EnemyHiveMind.Instance.BaseWorld;
            Vector2 pos = new Vector2();

            double angle = 2d * Math.PI / 3;

            double start = direction * ((float)Math.PI / 4f) - angle / 2 + (float)Math.PI + angle / summonParts / 2d;
            for (int i = 0; i < summonParts; i++)
            {
                double direc = angle / summonParts * i + start;
                pos.X = actor.Position.X + (float)Math.Cos(direc) * 1.5f;
                pos.Y = actor.Position.Y + (float)Math.Sin(direc) * 1.5f;
                // Positions where QuickRayCastTo returns true are skipped, so fewer than
                // summonParts units may appear.
                if (!PhysicsSystem.QuickRayCastTo(actor.Position.X, actor.Position.Y, pos.X, pos.Y))
                {
                    Vector2 spawnPos = new Vector2(pos.X, pos.Y);
                    WorldObject wActor = summonActor.Produce(spawnPos);
                    node.Place(spawnPos.X, spawnPos.Y, wActor, true);
                    node.Place(spawnPos.X, spawnPos.Y, new WorldEffect(spawnPos, summonEffect.Copy(), 26), false);
                    // Sends the caster and new unit NodeIds so clients create a matching unit
                    // through NetSummonActor.
                    Network.SendToAll("CasterSpawnUnit", new object[]{actor.NodeId, wActor.NodeId, spawnPos});
                }
            }
        }

        /// <summary>
        /// Client-side replay of a summon. It assigns the received NodeId so later messages about
        /// the unit match up.
        /// </summary>
        public void NetSummonActor(Vector2 pos, int unitId)
        {
            WorldNode node = EnemyHiveMind.Instance.BaseWorld;
            WorldObject wActor = summonActor.Produce(pos);
            wActor.NodeId = unitId;
            node.Place(pos.X, pos.Y, wActor, true);
            node.Place(pos.X, pos.Y, new WorldEffect(pos, summonEffect.Copy(), 26), false);
        }

        /// <summary>
        /// The first effect is placed at the caster's current coordinates, so Position must change
        /// only after it.
        /// </summary>
        public void NetBlink(Vector2 pos)
        {
            WorldNode node = EnemyHiveMind.Instance.BaseWorld;
            node.Place(actor.Position.X, actor.Position.Y, new WorldEffect(pos, blinkEffect.Copy(), 26), false);
            node.Place(pos.X, pos.Y, new WorldEffect(pos, blinkEffect.Copy(), 26), false);
            actor.Position = pos;
        }

        /// <summary>
        /// Uses the same arc formula as SummonActor over seekerSpan; 90° with 3 parts facing
        /// direction 0 gives 150°, 180° and 210°. The list exists here because SEEKER is only
        /// queued when seekerProjectile was set inside the seeker block.
        /// </summary>
        public void ShootSeekers()
        {
            WorldNode node = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);

            float angle = direction * ((float)Math.PI / 4f) - seekerSpan / 2 + (float)Math.PI + seekerSpan / seekerParts / 2;
            for (int i = 0; i < seekerParts; i++)
            {
                float direc = seekerSpan / seekerParts * i + angle;
                WorldProjectile proj = seekerProjectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier, false);
                proj.SetDirection((float)Math.Cos(direc), (float)Math.Sin(direc));
                node.Place(proj.Position.X, proj.Position.Y, proj, false);
                
                seekingProjectiles.Add(new LichSeekerAttack(proj, target, seekerTTL));
            }
        }
    }

    /// <summary>
    /// Tracks one steered projectile and its target; TTL is in milliseconds and drops by 50 per
    /// steering step.
    /// </summary>
    class LichSeekerAttack
    {
        public WorldProjectile Projectile;
        public WorldActor Target;
        public int TTL;

        public LichSeekerAttack(WorldProjectile proj, WorldActor target, int ttl)
        {
            this.Projectile = proj;
            this.Target = target;
            this.TTL = ttl;
        }
    }
}
