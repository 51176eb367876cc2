/*
 * Mirrors a remote warlock on this client. It loads the same resources and cast sprites as the
 * local behavior but reads only durations from tweak data. Its update only counts down the cast
 * timer. The NetLightning, NetNova and NetStorm handlers replay casts through the local behavior's
 * static helpers with zero damage, and NetLightningStrike draws strike particles. GetHitEffect
 * rebuilds poison effects from an id with zero damage, so hits received over the network still
 * show their visuals.
 */
using FarseerPhysics.Dynamics;
using OpenTK;
using System.Collections.Generic;
using System.Linq;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using ARPGGame.ActorBehaviors.HitEffects;

namespace ARPGGame.ActorBehaviors.Players.Warlock
{
    class PlayerWarlockActorHuskBehavior : PlayerActorHuskBehavior
    {
        protected int poisonDur;
        private Sprite poisonParticle;

        protected ProjectileType lightningProj;
        protected Sprite lightningParticle;
        private Sound lightningSnd;
        private Sound castLightningSnd;

        protected ProjectileType stealProj;
        private int stealDur;
        private Sound stealSnd;

        protected int stormDur;
        private Sound attackSnd;
        private Sound hitSnd;

        /// <summary>
        /// Milliseconds left in the cast animation; while it is positive, the cast sprite is shown.
        /// </summary>
        protected int casting;
        private Sprite[] castSprites;

        public override Sprite Sprite
        {
            get {
                // direction indexes castSprites in the order filled in Initialize.
                return this.casting > 0 ? this.castSprites[this.direction] : base.Sprite;
            }
        }

        public PlayerWarlockActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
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
            this.castSprites[0] = sprites["west-cast"];
            this.castSprites[1] = sprites["northwest-cast"];
            this.castSprites[2] = sprites["north-cast"];
            this.castSprites[3] = sprites["northeast-cast"];
            this.castSprites[4] = sprites["east-cast"];
            this.castSprites[5] = sprites["southeast-cast"];
            this.castSprites[6] = sprites["south-cast"];
            this.castSprites[7] = sprites["southwest-cast"];
        }

        /// <summary>
        /// Only durations are needed here, because every effect and projectile this husk creates
        /// deals zero damage.
        /// </summary>
        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            this.poisonDur = this.PlayerInfo.TweakData.Get("poison-dur").GetInteger();
            this.stealDur = this.PlayerInfo.TweakData.Get("lifesteal-dur").GetInteger()*1000;

            this.stormDur = this.PlayerInfo.TweakData.Get("storm-dur").GetInteger() * 1000;
        }

        /// <summary>
        /// Plays the swing animation and sound only; there is no raycast and no damage.
        /// </summary>
        public override void Attack(WorldActor actor)
        {
            this.attacking = 1;
            this.attacking = this.Sprite.Length;
            this.Sprite.Reset();

            this.attackSnd.Play3D(actor.Position, false, -1);
        }

        /// <summary>
        /// Unlike the local behavior, this neither advances the sprite nor applies velocity; it
        /// only counts down casting and reports death.
        /// </summary>
        protected override bool DoUpdate(int ms)
        {
            if (casting > 0)
            {
                casting -= ms;
            }
            return this.PlayerInfo.Dead;
        }

        /// <summary>
        /// Ids 5 and 6 are the only ones handled: poison and lifesteal poison, both with zero
        /// damage; any other id returns null.
        /// </summary>
        public override global::ARPGGame.ActorBehaviors.HitEffects.IHitEffect GetHitEffect(int effectId)
        {
            if (effectId == 5)
                return new PoisonHitEffect(this.actor, this.poisonDur, 0, this.poisonParticle);
            else if (effectId == 6)
                return new LifestealPoisonHitEffect(this.actor, this.stealDur, 0, 0, this.poisonParticle);
            return null;
        }

        public void NetLightning(Vector2 dir)
        {
            // The look direction is set first so the projectile and the cast sprite both face the
            // sender's aim.
            this.SetLookDir(dir);

            this.castLightningSnd.Play3D(this.actor.Position, false, -1);

            // husk=true with zero damage and zero bounces, so this ball only shows the effect.
            WorldProjectile proj = PlayerWarlockActorBehavior.ProduceLightningBall(this.actor, this.actor.Position,
                        this.lightningProj, this.lightningParticle, this.lightningSnd, true, 0, 0);
            proj.SetDirection(this.lookDir.X, this.lookDir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);

            // casting is set to 1 before the length is read so that Sprite returns the cast
            // sprite.
            this.casting = 1;
            this.casting = this.Sprite.Length;
            this.Sprite.Reset();
        }

        /// <summary>
        /// Both kinds of strike draw the same particle line; a storm strike uses a larger, slower
        /// spawner with stormStrikeLight, and an ordinary strike uses lightningLight.
        /// </summary>
        public void NetLightningStrike(bool stormStrike, Vector2 from, Vector2 to)
        {
            if (stormStrike)
            {
                ParticleSystem.Instance.SpawnParticleLine(from, to, lightningParticle, 10, 0.2f, 0.1f, 100);
                ParticleSystem.Instance.SpawnParticleSpawner(to, 0.2f, lightningParticle, OpenTK.Vector2.Zero, 2, 0.7f, 125, 3, 100,
                    PlayerWarlockActorBehavior.stormStrikeLight);
            }
            else
            {
                ParticleSystem.Instance.SpawnParticleLine(from, to, lightningParticle, 10, 0.2f, 0.1f, 100);
                ParticleSystem.Instance.SpawnParticleSpawner(to, 0.1f, lightningParticle, OpenTK.Vector2.Zero, 2, 0.3f, 75, 5, 100,
                    PlayerWarlockActorBehavior.lightningLight);
            }
        }

        public void NetNova()
        {
            // Passing 0 as the damage makes ShootNova create husk shards.
            PlayerWarlockActorBehavior.ShootNova(actor, stealProj, poisonParticle, stealDur, 0, 0);
            stealSnd.Play3D(actor.Position, false, -1);
            this.casting = 1;
            this.casting = this.Sprite.Length;
            this.Sprite.Reset();
        }

        public void NetStorm()
        {
            this.casting = 1;
            this.casting = this.Sprite.Length;
            this.Sprite.Reset();
            // The storm is placed with zero damage, so it only shows the effect on this client.
            EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y,
                new WarlockLightningStorm(actor.Position, actor, this.lightningParticle, this.stormDur, 0),
                false);
        }
    }
}
