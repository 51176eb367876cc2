/*
 * Runs a boss enemy that stays idle until activated by the "Activate Boss" event or by network
 * damage, then summons minions and fires rings of projectiles. Whenever no attack animation is
 * running, DoUpdate first fires any queued nova wave. On non-client machines only, it then counts
 * down the spawn and nova timers. The nova timer calls actor.Attack, which queues novaWaves waves
 * and starts the animation. Spawns are placed locally and announced with SpawnUnit, and attacks
 * are announced with UnitAttack.
 */
using System;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Networking;
using System.Collections.Generic;

namespace ARPGGame.ActorBehaviors {
    class BossMaggotActorBehavior : BaseEnemyBehavior {
        private float spawnRange;
        private int spawnFrequency;
        private int timeUntilSpawn;
        /// <summary>
        /// Pairs of weight and actor type, sorted by weight descending; the weights are matched
        /// against a roll of 0 to 999.
        /// </summary>
        private List<Tuple<int, ActorType>> toSpawn;

        private ProjectileType novaProjectile;
        private int novaFreq, timeUntilNova;
        private int novaCount;
        private int novaWaves;

        int attackQueued;
        private bool bossActivated;

        /// <summary>
        /// Index 1 is the shoot animation while attacking and index 0 otherwise; Initialize fills
        /// the array.
        /// </summary>
        public override Sprite Sprite { get { return sprites[Attacking ? 1 : 0]; } }

        public override bool IgnoreHitEffects { get { return true; } }

        public BossMaggotActorBehavior(BehaviorData obj, ResourceBank resBank)
            : base(obj, resBank) {
            attackQueued = 0;
            spawnFrequency = obj.Get("spawn-frequency").GetInteger();
            spawnRange = obj.Get("spawn-range").GetFloat();
            toSpawn = new List<Tuple<int, ActorType>>();
            var array = obj.Get("spawns").GetArray();
            // The spawns array is flat, alternating weight and actor name, so it is read two
            // entries at a time.
            for(int i = 0; i < array.Length; i += 2) {
                toSpawn.Add(Tuple.Create(array[i].GetInteger(), resBank.GetActor(array[i + 1].GetString())));
            }
            toSpawn.Sort((firstPair, secondPair) => { return secondPair.Item1.CompareTo(firstPair.Item1); });

            novaProjectile = resBank.GetProjectile(obj.Get("nova-projectile").GetString());
            novaFreq = obj.Get("nova-frequency").GetInteger();
            novaCount = obj.Get("nova-count").GetInteger();
            novaWaves = obj.Get("nova-waves").GetInteger();

            timeUntilSpawn = spawnFrequency;
            timeUntilNova = novaFreq;
            lookRange = aggroRange = 45;

            bossActivated = false;

            EventSystem.Instance.Subscibe("Activate Boss", new Action(ActivateBoss));
        }

        private void ActivateBoss()
        {
            bossActivated = true;
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites) {
            this.sprites = new Sprite[2];
            this.sprites[0] = sprites["default"];
            this.sprites[1] = sprites["shoot"];
            this.actor = actor;
            RefreshSize();
        }

        protected override bool DoUpdate(int ms) {
            if(Sprite.Update(ms)) {
                RefreshSize();
            }

            if (!bossActivated)
            {
                return false;
            }

            if(!Attacking) {
                // This runs before the client check, so clients also fire queued rings locally.
                if(attackQueued > 0) {
                    DoAttack(actor);
                }

                if(Network.IsClient) {
                    return false;
                }
                timeUntilSpawn -= ms;
                if(timeUntilSpawn <= 0) {
                    // Adding instead of resetting carries any overshoot into the next interval;
                    // the hive mind multiplier scales the spacing.
                    timeUntilSpawn += (int)(spawnFrequency * EnemyHiveMind.Instance.SpawnFrequencyMultiplier);
                    Vector2 offset = target.Position - actor.Position;
                    offset.Normalize();
                    // Minions appear spawnRange units from the boss, along the line toward its
                    // target.
                    Vector2 pos = actor.Position + offset * spawnRange;
                    int i = EnemyHiveMind.Random.Next(1000);
                    // Weighted pick: with weights 600 and 300, a roll of 750 drops to 150 and then
                    // to -150, so the second type spawns. A roll of 950 only reaches 50, so
                    // nothing spawns, as can happen whenever the weights sum below 1000.
                    foreach(var t in toSpawn) {
                        i -= t.Item1;
                        if(i < 0) {
                            var w = t.Item2.Produce(pos);
                            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, w, true);
                            Network.SendToAll("SpawnUnit", t.Item2.Name, w.NodeId, pos);
                            break;
                        }
                    }
                    if(attackSnd != null) {
                        attackSnd.Play3D(actor.Position, false, -1);
                    }
                }

                timeUntilNova -= ms;
                if(timeUntilNova <= 0) {
                    timeUntilNova += novaFreq;
                    actor.Attack();
                }
            } else {
                attacking -= ms;
            }
            return false;
        }

        public override void Attack(WorldActor actor) {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();
            // Starts the wave queue; DoUpdate fires one wave whenever no attack animation runs,
            // until the queue is empty.
            attackQueued = novaWaves;
            if(attackSnd != null) {
                attackSnd.Play3D(actor.Position, false, -1);
            }
            if(Network.IsServer) {
                Network.SendToAll("UnitAttack", actor.NodeId);
            }
        }

        public void DoAttack(WorldActor actor) {
            attackQueued--;
            // With novaWaves 3, the queue goes from 3 to 2 to 1, restarting the animation each
            // time, and the call that reaches 0 fires the last ring without a restart.
            if(attackQueued > 0) {
                attacking = 1;
                attacking = Sprite.Length;
                Sprite.Reset();
                if(attackSnd != null) {
                    attackSnd.Play3D(actor.Position, false, -1);
                }
            }

            var parent = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
            for(int i = 0; i < novaCount; i++) {
                // Rings are evenly spaced: with novaCount 8, projectile i heads out at i times 45
                // degrees.
                float rad = MathHelper.TwoPi / novaCount * i;
                var proj = novaProjectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier, false);
                proj.SetDirection((float)Math.Cos(rad), (float)Math.Sin(rad));
                parent.Place(proj.Position.X, proj.Position.Y, proj, false);
            }
        }

        public override void DamagedFromNet(int dmg, Vector2 dir, object hitEffect) {
            // Being hit over the network also activates the boss, alongside the Activate Boss
            // event.
            bossActivated = true;
            base.DamagedFromNet(dmg, dir, hitEffect);
        }
    }
}
