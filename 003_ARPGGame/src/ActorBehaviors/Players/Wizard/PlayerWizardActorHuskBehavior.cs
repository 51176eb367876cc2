/*
 * Drives a wizard player's husk, reproducing the wizard's fireball attack, flame spray, ice nova
 * and meteor shower as world objects, sounds and particles. Resources are fetched in the
 * constructor, Initialize supplies the channeling sprite, and RefreshTweakData loads the tuning
 * every ability reads. NetSpray and NetMeteor only switch state and set timers; DoUpdate then
 * emits spray bursts and drops meteors one by one, while NetNova and Attack fire at once.
 * GetHitEffect turns effect ids into burn or frost effects built from the same tuning.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ARPGGame.ActorBehaviors.HitEffects;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors.Players.Wizard
{
    class PlayerWizardActorHuskBehavior : PlayerActorHuskBehavior
    {
        private Sprite channelingSprite;
        private float splash;
        private float range;
        private TiltedEngine.WorldObjects.Light projLight;
        private float sprayDist;
        private int sprayCounter;
        private bool spraying;
        private TiltedEngine.WorldObjects.Light explLight;
        private Sound spraySnd;
        private Sprite sprayParticle;
        private SoundInstance spraySndI;
        private int novaShards;
        private int novaRange;
        private Sound novaSnd;
        private Sound iceShardHitSnd;
        private TiltedEngine.WorldObjects.WorldObjectProducers.ProjectileType iceShard;
        private Sprite iceParticle;
        private int meteorCount;
        private int meteorCounter;
        private int meteorTimer;
        private Sprite meteorImg;
        private Sound meteorHitSnd;
        private Sound meterorSummonSnd;
        private Sprite meteorParticle;
        private int combustTime;
        private int combustDmg;
        private TiltedEngine.WorldObjects.WorldObjectProducers.ProjectileType projectile;
        private Sprite fireParticle;
        private Sound attackSnd;
        private Sound hitSnd;

        public override Sprite Sprite
        {
            get
            {
                // The channeling animation shows while meteors are still to fall.
                if (this.meteorCounter <= 0)
                    return base.Sprite;
                else
                    return this.channelingSprite;
            }
        }

        public PlayerWizardActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            this.fireParticle = resBank.GetSprite("effects/particles.xml:fire-particle");
            this.sprayParticle = resBank.GetSprite("effects/particles.xml:spray-particle");
            this.iceParticle = resBank.GetSprite("effects/particles.xml:ice-particle");
            this.meteorParticle = resBank.GetSprite("effects/particles.xml:meteor-particle");
            this.meteorImg = resBank.GetSprite("effects/meteor.xml:meteor");
            this.attackSnd = resBank.GetSound("sound/players.xml:wizard_shoot");
            this.hitSnd = resBank.GetSound("sound/players.xml:wizard_fireball_explode");
            this.spraySnd = resBank.GetSound("sound/players.xml:wizard_spray");
            this.meterorSummonSnd = resBank.GetSound("sound/players.xml:wizard_meteor_summon");
            this.meteorHitSnd = resBank.GetSound("sound/players.xml:wizard_meteor_hit");
            this.novaSnd = resBank.GetSound("sound/players.xml:wizard_nova");
            this.iceShardHitSnd = resBank.GetSound("sound/players.xml:wizard_ice_shard_hit");
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            // Needs a "channeling" entry in the sprite set; the dictionary indexer throws
            // otherwise.
            this.channelingSprite = sprites["channeling"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            this.splash = this.PlayerInfo.TweakData.Get("fireball-splash").GetFloat();
            this.range = this.PlayerInfo.TweakData.Get("fireball-range").GetFloat();
            this.projectile = resBank.GetProjectile(this.PlayerInfo.TweakData.Get("fireball-projectile").GetString());
            // Both fireball lights are derived from the splash size through out parameters, so
            // they are rebuilt whenever tuning reloads.
            PlayerWizardActorBehavior.FireballLights(this.splash, out this.projLight, out this.explLight);
            this.sprayDist = this.PlayerInfo.TweakData.Get("spray-dist").GetFloat();
            this.novaRange = this.PlayerInfo.TweakData.Get("nova-rng").GetInteger();
            this.novaShards = this.PlayerInfo.TweakData.Get("nova-shards").GetInteger();
            this.iceShard = resBank.GetProjectile(this.PlayerInfo.TweakData.Get("nova-projectile").GetString());
            this.meteorCount = this.PlayerInfo.TweakData.Get("meteor-amount").GetInteger();
            // Seconds become milliseconds for the burn effect, e.g. 2.5 becomes 2500.
            this.combustTime = (int)(this.PlayerInfo.TweakData.Get("combust-dur").GetFloat() *
                1000.0f);
            this.combustDmg = this.PlayerInfo.TweakData.Get("combust-dmg").GetInteger();
        }

        public override void Attack(WorldActor actor)
        {
            this.attacking = 1;
            // Holds the attack pose for one run of the current sprite, restarted from its first
            // frame, before the fireball goes out along lookDir.
            this.attacking = this.Sprite.Length;
            this.Sprite.Reset();
            this.attackSnd.Play3D(actor.Position);
            this.ShootFireball(this.lookDir);
        }

        protected override bool DoUpdate(int ms)
        {
            if (this.meteorCounter > 0)
            {
                this.meteorTimer -= ms;
                if (this.meteorTimer <= 0)
                {
                    // Meteors are spaced 1000 / meteorCount ms apart in integer division, so the
                    // shower spans about a second; e.g. 5 meteors fall every 200 ms after the
                    // first at 100 ms.
                    this.meteorTimer += 1000 / this.meteorCount;
                    this.meteorCounter--;
                    // Called after each change to meteorCounter, the value the Sprite getter
                    // tests.
                    this.RefreshSize();
                    Vector2 targetPos;
                    Vector2 startPos;

                    this.meterorSummonSnd.Play3D(actor.Position);

                    // Row meteorCount - 3 of the position table is used, so counts start at three;
                    // the column is the number of meteors dropped so far minus one, giving 0, 1,
                    // ..., meteorCount - 1 as meteorCounter runs down.
                    targetPos = this.actor.Position + PlayerWizardActorBehavior.meteorPositions[this.meteorCount -
                        3][this.meteorCount - this.meteorCounter - 1];
                    // Meteors spawn at a fixed offset from where they land and fall onto targetPos,
                    // where the marker is also placed.
                    startPos = targetPos + new Vector2(6.0f, -24.0f);
                    WizardMeteor meteor = new WizardMeteor(0, this.actor, targetPos, startPos,
                        this.meteorImg, this.meteorParticle, 100, PlayerWizardActorBehavior.meteorLight,
                        PlayerWizardActorBehavior.meteorExplodeLight, this.meteorHitSnd);
                    EnemyHiveMind.Instance.BaseWorld.Place(targetPos.X, targetPos.Y, meteor, false);
                    // A marker is placed at the landing point alongside the meteor.
                    WizardMeteorMarker marker = new WizardMeteorMarker(targetPos, this.fireParticle,
                        PlayerWizardActorBehavior.meteorMarkLight);
                    EnemyHiveMind.Instance.BaseWorld.Place(targetPos.X, targetPos.Y, marker, false);
                }
            }
            if (this.spraying)
            {
                this.sprayCounter -= ms;
                if (this.sprayCounter <= 0)
                {
                    // Bursts come every 100 ms, and adding rather than resetting keeps leftover
                    // time so the rate holds.
                    this.sprayCounter += 100;
                    double lookDirAngle = Math.Atan2(this.lookDir.Y, this.lookDir.X);
                    for (int i = 0; i < 4; i++)
                    {
                        // The offset is (r - 0.5) * pi/2 * 0.6 for r in [0, 1), so each spray
                        // leaves within about 27 degrees either side of the look direction.
                        double dirAngle = lookDirAngle + (float)(EnemyHiveMind.Random.NextDouble() - 0.5) * ((float)Math.PI / 2) * 0.6f;
                        // Each of the four sprays in a burst starts at the actor's position.
                        WizardSpray spray = new WizardSpray(true, this.actor.Position, this.sprayParticle, 0, this.sprayDist, 2.0f,
                            this.actor, 0.2f, PlayerWizardActorBehavior.sprayLight);
                        spray.SetDirection((float)Math.Cos(dirAngle), (float)Math.Sin(dirAngle));
                        EnemyHiveMind.Instance.BaseWorld.Place(spray.Position.X, spray.Position.Y, spray, false);
                    }
                }
            }
            return this.PlayerInfo.Dead;
        }

        public override IHitEffect GetHitEffect(int effectId)
        {
            // Id 1 burns for combustTime ms with fire particles, id 2 applies frost for 5000 ms
            // with factor 0.33, and any other id yields null.
            switch (effectId)
            {
                case 1:
                    return new BurnHitEffect(this.actor, this.combustTime, 0, this.fireParticle);
                case 2:
                    return new FrostHitEffect(5000, 0.33f, this.iceParticle);
            }
            return null;
        }

        private void ShootFireball(Vector2 dir)
        {
            // The fireball carries the loaded range, splash, lights and hit sound, and gets its
            // direction only after it is produced.
            WorldProjectile projectile = PlayerWizardActorBehavior.ProduceProjectile(this.actor, this.actor.Position,
                this.projectile, this.fireParticle, 0, this.range, this.splash, this.hitSnd, this.projLight, this.explLight, true);
            projectile.SetDirection(dir.X, dir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(projectile.Position.X, projectile.Position.Y, projectile, false);
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            // Stops the looping spray sound, which would otherwise keep playing after the husk is
            // gone.
            if (this.spraySndI != null)
                this.spraySndI.Stop();
            base.OnDestroy(worldNode);
        }

        public void NetSpray(bool enable)
        {
            if (enable)
            {
                // The first burst comes 100 ms after spraying starts, and the sound loops until
                // spraying is turned off or the husk is destroyed.
                this.sprayCounter = 100;
                this.spraying = true;
                this.spraySndI = this.spraySnd.Play3D(this.actor.Position, true);
            }
            else
            {
                this.spraying = false;
                if (this.spraySndI != null)
                {
                    this.spraySndI.Stop();
                    // Cleared so OnDestroy only stops a sound that is still playing.
                    this.spraySndI = null;
                }
            }
        }

        public void NetNova()
        {
            this.novaSnd.Play3D(this.actor.Position);

            float angleOffset = 0.0f;

            for (int i = 0; i < this.novaShards; i++)
            {
                // Shards are spaced evenly from angle zero, e.g. 8 shards go out 45 degrees apart.
                float angle = ((float)Math.PI * 2.0f) / this.novaShards * i + angleOffset;
                Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                WorldProjectile projectile = PlayerWizardActorBehavior.ProduceIceShard(this.actor, this.actor.Position,
                    this.iceShard, this.iceParticle, this.novaRange, this.iceShardHitSnd, true);

                projectile.SetDirection(dir.X, dir.Y);
                EnemyHiveMind.Instance.BaseWorld.Place(projectile.Position.X, projectile.Position.Y, projectile, false);
            }
            this.attacking = 1;
            // The nova holds the attack pose for two runs of the current sprite, twice as long as
            // Attack.
            this.attacking = this.Sprite.Length * 2;
            this.Sprite.Reset();
        }

        public void NetMeteor()
        {
            this.meteorCounter = this.meteorCount;
            // The first meteor drops 100 ms after the call; later ones follow at the interval set
            // in DoUpdate.
            this.meteorTimer = 100;
            this.RefreshSize();
        }
    }
}
