/*
 * Drives the locally controlled warlock player. Each update reads the player's controls and, when
 * the warlock is neither attacking nor casting, either swings the dagger or spends mana on one of
 * three spells: lightning ball, lifesteal nova or lightning storm. It then sets the physics
 * velocity from the movement input. Damage, durations and costs come from RefreshTweakData, and
 * damageMul scales damage when a spell is cast. Each cast is broadcast over the network, and the
 * static ShootNova and Produce helpers are also called by the husk behavior to replay casts with
 * zero damage. The casting counter blocks new actions and picks the cast sprites until it runs
 * down.
 */
using FarseerPhysics.Dynamics;
using OpenTK;
using System;
using System.Collections.Generic;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using ARPGGame.ActorBehaviors.HitEffects;
using ARPGGame.ActorBehaviors.Players.Knight;
using System.Drawing;

namespace ARPGGame.ActorBehaviors.Players.Warlock
{
    class PlayerWarlockActorBehavior : PlayerActorBehavior
    {
        /// <summary>
        /// Light presets handed to particle spawners for lightning strikes; the husk uses
        /// lightningLight for ordinary strikes and stormStrikeLight for storm strikes.
        /// </summary>
        public static Light lightningLight = new Light(Vector2.Zero, 5, Color.White, Color.Blue, Color.Teal, 2.5f, Color.White, Color.Blue, Color.Teal);
        public static Light stormStrikeLight = new Light(Vector2.Zero, 6, Color.White, Color.Blue, Color.Teal, 3.5f, Color.FromArgb(128, 128, 128), Color.FromArgb(0, 0, 128), Color.FromArgb(0, 80, 80));
        public static Light stormLight = new Light(Vector2.Zero, 16, Color.Purple, Color.DarkBlue, Color.Black, 8, Color.FromArgb(15, 0, 33), Color.FromArgb(0, 0, 20), Color.Black);
        
        /// <summary>
        /// Dagger damage and poison values as read from tweak data; damageMul is applied when they
        /// are used, not here.
        /// </summary>
        protected int dmg;
        protected int poisonDur;
        protected int poisonDmg;
        private Sprite poisonParticle;

        protected ProjectileType lightningProj;
        protected Sprite lightningParticle;
        protected int lightningCost;
        private Sound lightningSnd;
        private Sound castLightningSnd;
        protected int lightningDmg;
        protected int lightningBounces;

        /// <summary>
        /// Tweak flag that gates the lifesteal nova; the nova's duration below is stored in
        /// milliseconds.
        /// </summary>
        protected bool stealEnabled;
        protected ProjectileType stealProj;
        protected int stealCost;
        protected int stealDur;
        protected int stealDmg;
        protected int stealHp;
        private Sound stealSnd;

        /// <summary>
        /// Tweak flag that gates the lightning storm; stormDur is stored in milliseconds.
        /// </summary>
        protected bool stormEnabled;
        
        protected int stormDur;
        protected int stormDmg;
        protected int stormCost;

        /// <summary>
        /// Chance per kill of healing 1 HP, from 0 to 1 (see RefreshTweakData), and the flat mana
        /// granted per kill.
        /// </summary>
        protected float killHeal;
        protected int killMana;

        private Sound attackSnd;
        private Sound hitSnd;

        /// <summary>
        /// Milliseconds left in the cast animation; while it is positive, the cast sprite is shown
        /// and no new action or movement input is accepted.
        /// </summary>
        protected int casting;
        private Sprite[] castSprites;

        public override Sprite Sprite
        {
            get
            {
                // direction indexes the eight cast sprites in the order filled in Initialize:
                // west, northwest, north and so on clockwise.
                return this.casting > 0 ? this.castSprites[this.direction] : base.Sprite;
            }
        }

        /// <summary>
        /// Only resource handles are loaded here; tweak values arrive through RefreshTweakData and
        /// the cast sprites through Initialize.
        /// </summary>
        public PlayerWarlockActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            this.lightningParticle = resBank.GetSprite("effects/particles.xml:blue-glimmer");
            this.poisonParticle = resBank.GetSprite("effects/particles.xml:poison-particle");

            this.lightningProj = resBank.GetProjectile("projectiles/lightningball.xml");
            this.stealProj = resBank.GetProjectile("projectiles/lifesteal_shard.xml");

            this.attackSnd = resBank.GetSound("sound/players.xml:warlock_attack");
            this.hitSnd = resBank.GetSound("sound/players.xml:warlock_hit");

            this.castLightningSnd = resBank.GetSound("sound/players.xml:warlock_cast_lightning");
            this.lightningSnd = resBank.GetSound("sound/players.xml:warlock_lightning");

            this.stealSnd = resBank.GetSound("sound/players.xml:warlock_lifesteal_nova");
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);

            this.casting = 0;
            this.castSprites = new Sprite[8];
            // Array index must match the facing index used by the Sprite getter; a missing key
            // throws from the dictionary indexer.
            this.castSprites[0] = sprites["west-cast"];
            this.castSprites[1] = sprites["northwest-cast"];
            this.castSprites[2] = sprites["north-cast"];
            this.castSprites[3] = sprites["northeast-cast"];
            this.castSprites[4] = sprites["east-cast"];
            this.castSprites[5] = sprites["southeast-cast"];
            this.castSprites[6] = sprites["south-cast"];
            this.castSprites[7] = sprites["southwest-cast"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            // All values are read again on every refresh, so changed tweak data takes effect
            // without rebuilding the behavior.
            this.dmg = this.PlayerInfo.TweakData.Get("dagger-dmg").GetInteger();
            this.poisonDur = this.PlayerInfo.TweakData.Get("poison-dur").GetInteger();
            this.poisonDmg = this.PlayerInfo.TweakData.Get("poison-dmg").GetInteger();

            this.lightningDmg = this.PlayerInfo.TweakData.Get("lightning-dmg").GetInteger();
            this.lightningBounces = this.PlayerInfo.TweakData.Get("lightning-bounces").GetInteger();
            this.lightningCost = this.PlayerInfo.TweakData.Get("lightning-mana-cost").GetInteger();

            this.stealEnabled = this.PlayerInfo.TweakData.Get("lifesteal").GetBoolean();
            // Tweak data gives seconds and this stores milliseconds, e.g. 3 becomes 3000.
            this.stealDur = this.PlayerInfo.TweakData.Get("lifesteal-dur").GetInteger()*1000;
            this.stealDmg = this.PlayerInfo.TweakData.Get("lifesteal-dmg").GetInteger();
            this.stealHp = this.PlayerInfo.TweakData.Get("lifesteal-heal").GetInteger();
            this.stealCost = this.PlayerInfo.TweakData.Get("lifesteal-mana-cost").GetInteger();

            this.stormEnabled = this.PlayerInfo.TweakData.Get("storm").GetBoolean();
            this.stormDur = this.PlayerInfo.TweakData.Get("storm-dur").GetInteger()*1000;
            this.stormDmg = this.PlayerInfo.TweakData.Get("storm-dmg").GetInteger();
            this.stormCost = this.PlayerInfo.TweakData.Get("storm-mana-cost").GetInteger();

            // A percentage turned into a probability, e.g. 15 becomes 0.15; any value of 100 or
            // more heals on every kill.
            this.killHeal = this.PlayerInfo.TweakData.Get("kill-heal").GetInteger() / 100.0f;
            this.killMana = this.PlayerInfo.TweakData.Get("kill-mana").GetInteger();
        }

        /// <summary>
        /// Called from Attack when a dagger hit kills an actor. After ComboKill it rolls killHeal
        /// for 1 HP and then adds killMana, each with floating text. The text is shifted
        /// horizontally by a random amount in [-0.25, 0.25) and placed 0.9 units up.
        /// </summary>
        public void OnKill()
        {
            this.ComboKill();
            if (killHeal > 0 && EnemyHiveMind.Random.NextDouble() < killHeal)
            {
                this.PlayerInfo.ChangeHealth(1);
                WorldDrawer.AddHitText(this.actor.Position + new Vector2((float)(EnemyHiveMind.Random.NextDouble() - 0.5) * 0.5f, -0.9f), "1", HitTextType.PlayerHealed);
            }
            if (this.killMana > 0)
            {
                this.PlayerInfo.Mana += this.killMana;
                WorldDrawer.AddHitText(this.actor.Position + new Vector2((float)(EnemyHiveMind.Random.NextDouble() - 0.5) * 0.5f, -0.9f), this.killMana.ToString(), HitTextType.PlayerGainedMana);
            }
        }

        /// <summary>
        /// Fires 32 shards evenly around the actor, 2π/32 ≈ 0.196 rad (11.25°) apart, with the
        /// first pointing along +X. A zero stealDmg sets the husk flag, which is how the husk's
        /// NetNova produces shards that only show the effect.
        /// </summary>
        public static void ShootNova(WorldActor actor, ProjectileType stealProj, Sprite particle, int stealDur, int stealDmg, int stealHp)
        {
            int angles = 32;
            int rotation = 0;
            for (int i = 0; i < angles; ++i)
            {
                float ang = (float)Math.PI * 2 / angles * i + rotation;
                Vector2 dir = new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang));

                WorldProjectile proj = PlayerWarlockActorBehavior.ProduceLifestealShard(actor, actor.Position,
                    stealProj, particle, null, stealDmg == 0, stealDur, stealDmg, stealHp);
                proj.SetDirection(dir.X, dir.Y);
                EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
            }
        }

        /// <summary>
        /// Returns true once the player is dead. casting may go below zero; only its sign is
        /// checked.
        /// </summary>
        protected override bool DoUpdate(int ms)
        {
            if (this.Sprite.Update(ms))
                base.RefreshSize();

            if (casting > 0)
            {
                casting -= ms;
            }

            Vector2 dir = new Vector2(0, 0);

            // While attacking or casting, dir stays zero, so the body is stopped below.
            if (!this.actor.Attacking && casting <= 0)
            {
                dir = this.PlayerInfo.Controls.Direction;

                // Only one action per update, in priority order: dagger, then lightning, then
                // nova, then storm; a spell whose mana check fails passes on to the next pressed
                // button.
                if (this.PlayerInfo.Controls.Attack1Press)
                {
                    this.actor.Attack();
                }
                else if (this.PlayerInfo.Controls.Attack2Press && this.CheckMana(this.lightningCost))
                {
                    // Mana is deducted only after CheckMana has passed for this cost.
                    this.PlayerInfo.Mana -= lightningCost;

                    this.castLightningSnd.Play3D(this.actor.Position, false, -1);

                    // Damage is scaled and truncated, e.g. 10 × 1.25 = 12.5 becomes 12; the ball
                    // flies along the current look direction.
                    WorldProjectile proj = PlayerWarlockActorBehavior.ProduceLightningBall(this.actor, this.actor.Position,
                        this.lightningProj, this.lightningParticle, this.lightningSnd, false, (int)(this.lightningDmg * damageMul), this.lightningBounces);
                    proj.SetDirection(this.lookDir.X, this.lookDir.Y);
                    EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);

                    // Setting casting to 1 first makes the Sprite getter return the cast sprite,
                    // so the next line reads the cast animation's length rather than the walking
                    // sprite's.
                    this.casting = 1;
                    this.casting = this.Sprite.Length;
                    this.Sprite.Reset();

                    // The look direction is sent so the husk's NetLightning aims its copy the same
                    // way.
                    Network.SendToAll("WarlockLightning", this.lookDir);
                }
                else if (this.PlayerInfo.Controls.Attack3Press && this.stealEnabled && this.CheckMana(this.stealCost))
                {
                    this.PlayerInfo.Mana -= stealCost;
                    // The heal amount is scaled by damageMul as well as the damage.
                    PlayerWarlockActorBehavior.ShootNova(this.actor, this.stealProj, poisonParticle, this.stealDur,
                        (int)(this.stealDmg * damageMul), (int)(this.stealHp * damageMul));
                    stealSnd.Play3D(actor.Position, false, -1);
                    this.casting = 1;
                    this.casting = this.Sprite.Length;
                    this.Sprite.Reset();

                    Network.SendToAll("WarlockNova");
                }
                else if (this.PlayerInfo.Controls.Attack4Press && this.stormEnabled && this.CheckMana(this.stormCost))
                {
                    this.PlayerInfo.Mana -= stormCost;
                    this.casting = 1;
                    this.casting = this.Sprite.Length;
                    this.Sprite.Reset();

                    // The storm is placed at the caster's current position with its duration in
                    // milliseconds and scaled damage.
                    EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y,
                        new WarlockLightningStorm(actor.Position, actor, this.lightningParticle, this.stormDur, (int)(this.stormDmg * damageMul)),
                        false);

                    Network.SendToAll("WarlockStorm");
                }
            }

            Body body = this.actor.PhysicsBody;

            // Attacking is read again because the dagger branch above may have just started an
            // attack; in that case the body stops but still turns toward the input.
            if (dir.LengthSquared > 0)
            {
                if (!this.actor.Attacking)
                    PhysicsSystem.ApplyLinearVelocity(body, this.speedMul * dir.X * this.speed * PhysicsSystem.SpeedMultiplier,
                        this.speedMul * dir.Y * this.speed * PhysicsSystem.SpeedMultiplier);
                else
                    PhysicsSystem.ApplyLinearVelocity(body, 0, 0);

                this.SetLookDir(dir);
            }
            else
            {
                PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
            }

            return this.PlayerInfo.Dead;
        }

        /// <summary>
        /// Plays the swing and broadcasts it. It then casts five parallel rays, 0.85 units long,
        /// along lookDir, offset sideways by 0, ±0.1 and ±0.2. Of everything the rays hit, it
        /// strikes only the single best target, applying dagger damage and poison.
        /// </summary>
        public override void Attack(WorldActor actor)
        {
            // Same two-step as the casting assignments: nonzero first, then the current Sprite's
            // length.
            this.attacking = 1;
            this.attacking = this.Sprite.Length;
            this.Sprite.Reset();

            Network.SendToAll("PlayerAttack", this.lookDir);

            this.attackSnd.Play3D(actor.Position, false, -1);

            List<Tuple<WorldObject, float>> hitTargets = new List<Tuple<WorldObject, float>>();

            Vector2[] offsets = {
				Vector2.Zero,
				this.lookDir.PerpendicularLeft*0.1f,
				this.lookDir.PerpendicularLeft*(-0.1f),
				this.lookDir.PerpendicularLeft*0.2f,
				this.lookDir.PerpendicularLeft*(-0.2f)
			};

            foreach (Vector2 offset in offsets)
            {
                Vector2 start = actor.Position + offset;
                RaycastResult res =
                    PhysicsSystem.RayCastToWithIgnore(start.X, start.Y,
                    (start + this.lookDir * 0.85f).X, (start + this.lookDir * 0.85f).Y,
                    PlayerKnightActorBehavior.IgnoreFunc);
                // Each hit is stored with its squared distance from the actor's centre, which is
                // used only to order targets.
                if (res.Hit && res.HitBody.UserData is WorldObject)
                    hitTargets.Add(Tuple.Create<WorldObject, float>((WorldObject)res.HitBody.UserData,
                        (res.HitPosition - actor.Position).LengthSquared));
            }

            // A swing that hits nothing still plays the attack sound but not the hit sound.
            if (hitTargets.Count == 0)
                return;

            // Higher WOTypeScore comes first, and ties go to the nearer hit; e.g. an enemy at
            // distance² 0.6 is chosen over a doodad at 0.2.
            hitTargets.Sort((a, b) =>
            {
                int ta = WOTypeScore(a.Item1);
                int tb = WOTypeScore(b.Item1);
                if (ta != tb)
                    return tb.CompareTo(ta);
                else
                    return a.Item2.CompareTo(b.Item2);
            });

            WorldObject target = hitTargets[0].Item1;
            WorldActor enemy = target as WorldActor;

            // Player actors are never damaged, and the hit sound plays only for other targets;
            // OnKill runs only when the killed target is an actor, not a breakable item or doodad.
            if (enemy == null || enemy.Category != ActorCategory.Player)
            {
                if (target.Hit(actor, (int)(this.dmg * this.damageMul),
                    new PoisonHitEffect(actor, poisonDur, (int)(poisonDmg * damageMul), poisonParticle)))
                    if (enemy != null)
                        this.OnKill();

                this.hitSnd.Play3D(actor.Position, false, -1);
            }

        }

        /// <summary>
        /// Ranks dagger targets: non-player actors 2, items with a breakable behavior 1, doodads
        /// and everything else 0.
        /// </summary>
        private static int WOTypeScore(WorldObject obj)
        {
            if (obj is WorldDoodad)
                return 0;
            else if (obj is WorldItem && ((obj as WorldItem).Behavior is global::ARPGGame.WorldItemBehaviors.WorldItemBreakableBehavior))
                return 1;
            else if (obj is WorldActor && (obj as WorldActor).Behaviour.Category != ActorCategory.Player)
                return 2;
            return 0;
        }

        /// <summary>
        /// Each sprite is copied so every projectile animates on its own; null entries in
        /// DestroySprites stay null in the copy.
        /// </summary>
        public static WorldProjectile ProduceLightningBall(WorldActor owner, Vector2 pos,
            ProjectileType projectile, Sprite particle, Sound hitSnd, bool husk, int dmg, int bounces)
        {
            Sprite[] sprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; ++i)
                sprites[i] = projectile.Sprites[i].Copy();
            Sprite[] destroySprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; ++i)
                if (projectile.DestroySprites[i] != null)
                    destroySprites[i] = projectile.DestroySprites[i].Copy();
            return new WarlockLightningBall(husk, pos, sprites, destroySprites, particle,
                6, projectile.Speed, owner, projectile.CollisionSize, hitSnd, dmg, bounces);
        }

        /// <summary>
        /// Same sprite copying as ProduceLightningBall; duration, damage and steal amount are
        /// passed straight to the shard.
        /// </summary>
        public static WorldProjectile ProduceLifestealShard(WorldActor owner, Vector2 pos, ProjectileType projectile,
            Sprite particle, Sound hitSnd, bool husk, int duration, int dmg, int steal)
        {
            Sprite[] sprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; ++i)
                sprites[i] = projectile.Sprites[i].Copy();
            Sprite[] destroySprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; ++i)
                if (projectile.DestroySprites[i] != null)
                    destroySprites[i] = projectile.DestroySprites[i].Copy();
            return new WarlockLifestealShard(husk, pos, sprites, destroySprites, particle,
                5.5f, projectile.Speed, owner, projectile.CollisionSize, hitSnd, duration, dmg, steal);
        }
    }
}
