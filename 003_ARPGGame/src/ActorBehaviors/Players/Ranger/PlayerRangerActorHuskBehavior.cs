/*
 * Drives a ranger player's husk, playing the ranger's attack, bomb, dodge and spread abilities as
 * world objects, sounds and tints, with tuning read from the player's tweak data. RefreshTweakData
 * loads the values that ShootArrow, NetPlaceBomb, NetSpread and GetHitEffect use, and Initialize
 * must run before the channeling sprite is needed. NetSpread only arms a countdown; DoUpdate then
 * fires the spread arrows one at a time and fades the dodge tint that NetDodge starts, while the
 * Sprite and SpriteColor getters reflect both states.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using ARPGGame.ActorBehaviors.HitEffects;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors.Players.Ranger
{
    class PlayerRangerActorHuskBehavior : PlayerActorHuskBehavior
    {
        private Sprite channelingSprite;
        private int penetration;
        private TiltedEngine.WorldObjects.WorldObjectProducers.ProjectileType projectile;
        private float bombSplash;
        private TiltedEngine.WorldObjects.WorldObjectProducers.ItemType bombItem;
        private int growthDuration;
        private Sprite growthEffect;
        private int spreadArrows;
        private int spreadWaves;
        private int spreadWaveCount;
        /// <summary>
        /// Milliseconds left until the next spread arrow, counted down by DoUpdate.
        /// </summary>
        private int spreadWaveCounter;
        private Sound spreadSnd;
        private float dodgeEffectColor;
        private Sound dodgeSnd;
        private Sound attackSnd;
        private Sound hitSnd;
        private Sound bombSnd;

        public override Color SpriteColor
        {
            // Tints toward red by hitColor first, then toward black by dodgeEffectColor; right
            // after a dodge the colour is fully black and it returns over 500 ms as DoUpdate
            // lowers the fade.
            get { return BaseEnemyBehavior.ColorLerp(BaseEnemyBehavior.ColorLerp(Color.White, Color.Red, this.hitColor), Color.Black, this.dodgeEffectColor); }
        }

        public override TiltedEngine.Sprite Sprite
        {
            get
            {
                // While spread arrows remain to be fired the husk shows its channeling animation.
                if (this.spreadWaveCount <= 0)
                    return base.Sprite;
                else
                    return this.channelingSprite;
            }
        }

        public PlayerRangerActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            this.growthEffect = resBank.GetSprite("effects/misc.xml:snare");
            this.attackSnd = resBank.GetSound("sound/players.xml:ranger_shoot");
            this.hitSnd = resBank.GetSound("sound/players.xml:ranger_hit");
            this.dodgeSnd = resBank.GetSound("sound/players.xml:ranger_dodge");
            this.bombSnd = resBank.GetSound("sound/players.xml:ranger_plant_bomb");
            this.spreadSnd = resBank.GetSound("sound/players.xml:ranger_spread");
            // Zero means no dodge tint until NetDodge sets it to one.
            this.dodgeEffectColor = 0.0f;
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            // The sprite set must contain a "channeling" entry; the dictionary indexer throws if
            // it is missing.
            this.channelingSprite = sprites["channeling"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);
            this.penetration = this.PlayerInfo.TweakData.Get("bow-penetration").GetInteger();
            this.projectile = resBank.GetProjectile(this.PlayerInfo.TweakData.Get("bow-projectile").GetString());
            this.bombItem = resBank.GetItem(this.PlayerInfo.TweakData.Get("bomb-item").GetString());
            this.bombSplash = this.PlayerInfo.TweakData.Get("bomb-splash").GetFloat();
            // The tweak value is in seconds and becomes milliseconds, e.g. 1.5 gives 1500, the
            // duration handed to the snare hit effect.
            this.growthDuration = (int)(this.PlayerInfo.TweakData.Get("growth-duration").GetFloat() *
                1000.0f);
            this.spreadArrows = this.PlayerInfo.TweakData.Get("spread-arrows").GetInteger();
            this.spreadWaves = this.PlayerInfo.TweakData.Get("spread-waves").GetInteger();
            // Reloading tuning cancels any spread still in progress.
            this.spreadWaveCount = 0;
        }

        public override void Attack(WorldActor actor)
        {
            this.attacking = 1;
            this.attacking = this.Sprite.Length;
            this.Sprite.Reset();
            this.attackSnd.Play3D(actor.Position);
            this.ShootArrow(this.lookDir);
        }

        protected override bool DoUpdate(int ms)
        {
            if (this.spreadWaveCount > 0)
            {
                this.spreadWaveCounter -= ms;
                if (this.spreadWaveCounter <= 0)
                {
                    // Adding the interval instead of resetting keeps leftover time, so arrows stay
                    // evenly paced; the interval is channelingSprite.Length / spreadArrows in
                    // integer division, so one full ring takes about one channeling animation.
                    this.spreadWaveCounter += this.channelingSprite.Length / this.spreadArrows;
                    this.spreadWaveCount--;

                    this.spreadSnd.Play3D(this.actor.Position);

                    float angleOffset = 0.0f;
                    // The count runs down from spreadWaves * spreadArrows, so the angle steps
                    // backwards around the circle: with 8 arrows and 2 waves the count goes 15,
                    // 14, ..., the first arrow leaves at 7 * 45 = 315 degrees, the next at 270,
                    // and each block of 8 arrows closes one ring.
                    int wave = this.spreadWaveCount % this.spreadArrows;
                    float angle = ((float)Math.PI * 2.0f) / this.spreadArrows * wave + angleOffset;
                    this.ShootArrow(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)));
                }
            }

            if (this.dodgeEffectColor > 0.0f)
            {
                // Fades by one over 500 ms, e.g. a 100 ms update takes 0.2 off, and is clamped at
                // zero.
                this.dodgeEffectColor = Math.Max(0.0f, this.dodgeEffectColor - (float)ms / 500.0f);
            }

            return this.PlayerInfo.Dead;
        }

        public override IHitEffect GetHitEffect(int effectId)
        {
            // Only effect id 3 is handled here, giving a snare that lasts growthDuration ms; any
            // other id yields null.
            switch (effectId)
            {
                case 3:
                    return new SnareHitEffect(this.growthDuration, this.growthEffect);
            }
            return null;
        }

        private void ShootArrow(Vector2 dir)
        {
            // The arrow starts at the actor's position with the loaded projectile type and
            // penetration, and gets its direction only after it is produced.
            WorldProjectile projectile = PlayerRangerActorBehavior.ProduceProjectile(this.actor, this.actor.Position,
                this.projectile, 0, this.penetration, this.hitSnd, 0.0f, true);
            projectile.SetDirection(dir.X, dir.Y);
            EnemyHiveMind.Instance.BaseWorld.Place(projectile.Position.X, projectile.Position.Y, projectile, false);
        }

        public void NetPlaceBomb(Vector2 pos)
        {
            // The bomb is produced at the actor's current position and its behaviour is configured
            // with the owner and bombSplash before it is placed in the world.
            WorldItem bombItem = (WorldItem)this.bombItem.Produce(this.actor.Position);
            ((WorldItemBehaviors.WorldItemBombBehavior)bombItem.Behavior).Configure(this.actor, 0, this.bombSplash);
            EnemyHiveMind.Instance.BaseWorld.Place(this.actor.Position.X, this.actor.Position.Y, bombItem, false);
            this.bombSnd.Play3D(actor.Position);

        }

        public void NetDodge()
        {
            // Starts the black tint that SpriteColor applies and DoUpdate winds down.
            this.dodgeEffectColor = 1.0f;
            this.dodgeSnd.Play3D(actor.Position);
        }

        public void NetSpread()
        {
            // For example 2 waves of 8 arrows gives 16 arrows; the first fires once the first
            // interval has run down in DoUpdate.
            this.spreadWaveCount = this.spreadWaves * this.spreadArrows;
            this.spreadWaveCounter = this.channelingSprite.Length / this.spreadArrows;
        }
    }
}
