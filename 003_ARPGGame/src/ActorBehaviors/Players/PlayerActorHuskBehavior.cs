/*
 * Drives a player's world actor from outside input instead of from local physics or AI. Position,
 * facing, attacks and hits arrive through SetPosition, SetLookDir, NetAttack and NetDamaged, and
 * Update applies them each frame. Update also runs the hit tint, potion particles and combo mode,
 * which fires a timed ring of projectiles. Initialize must run before any method that uses the
 * actor. PlayerAttachedEffect is a sprite that follows another object and lives for a set number
 * of milliseconds.
 */
using System;
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors.Players
{
    public class PlayerActorHuskBehavior : PassiveActorBehaviour
    {
        /// <summary>
        /// Hit tint strength from 0 to 1. NetDamaged sets it to 1, Update lowers it by ms/200, and
        /// SpriteColor blends white toward red by this amount.
        /// </summary>
        protected float hitColor = 0f;
        protected Vector2 lookDir;
        Sprite hitEffect, hitParticle;
        Sound hurtSnd;
        Sound potionSnd;
        /// <summary>
        /// Milliseconds left before the actor counts as idle again.
        /// </summary>
        int idleCounter = 0;

        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        protected WorldActor actor;

        PlayerInfo player;

        public override ActorCategory Category { get { return ActorCategory.Player; } }
        public override Color SpriteColor { get { return BaseEnemyBehavior.ColorLerp(Color.White, Color.Red, hitColor); } }
        public PlayerInfo PlayerInfo { get { return player; } }

        int potionTimer;
        ParticleSpawner potionParticles;
        PlayerDamageIndicator damageIndicator;
        
        int comboActive = 0;
        Sprite comboIndEffect;
        PlayerAttachedEffect comboIndicator;

        /// <summary>
        /// Nova settings come from tweak data in RefreshTweakData. The nova only fires while
        /// comboNovaDamage is above zero.
        /// </summary>
        int comboNovaDamage = 0;
        int comboNovaParts = 0;
        int comboNovaTick = 0;
        ProjectileType comboNovaProjectile = null;

        Sound comboNovaSnd;

        Sound comboActivate;
        Sound comboDeactivate;

        /// <summary>
        /// Setting 10 or more starts combo mode, or refreshes it, for 4000 ms. Lower values only
        /// store the count.
        /// </summary>
        int _comboCount;
        public int ComboCount
        {
            get
            {
                return this._comboCount;
            }
            set
            {
                this._comboCount = value;
                if (this._comboCount >= 10)
                {
                    // The indicator effect and activation sound are created only when combo mode
                    // is off. A refresh while combo is active just resets both timers to 4000.
                    // Setting comboNovaTick to 0 makes the first nova fire on the next Update.
                    if (this.comboActive <= 0)
                    {
                        this.comboNovaTick = 0;
                        this.comboActivate.Play3D(this.actor.Position);
                        this.comboIndicator = new PlayerAttachedEffect(this.actor, this.comboIndEffect.Copy(), 21);
                        EnemyHiveMind.Instance.BaseWorld.Place(this.actor.Position.X, this.actor.Position.Y, this.comboIndicator);
                    }
                    this.comboActive = 4000;
                    this.comboIndicator.SetPlaytime(this.comboActive);
                }
            }
        }

        /// <summary>
        /// Calls SetLookDir so `direction` matches the starting facing. The actor is not known yet.
        /// </summary>
        public PlayerActorHuskBehavior(PlayerInfo player, TiltedEngine.ResourceBank resBank, Vector2 lookDir)
            : base(1)
        {
            this.player = player;
            this.lookDir = lookDir;
            this.RefreshTweakData(resBank);
            potionSnd = resBank.GetSound("sound/players.xml:drink_potion");
            hitEffect = resBank.GetSprite("effects/particles.xml:blood");
            hitParticle = resBank.GetSprite("effects/particles.xml:blood-particle");
            hurtSnd = resBank.GetSound("sound/players.xml:hurt");
            comboIndEffect = resBank.GetSprite("effects/player_effects.xml:combo_overlay");
            comboActivate = resBank.GetSound("sound/players.xml:combo_activate");
            comboDeactivate = resBank.GetSound("sound/players.xml:combo_deactivate");
            comboNovaSnd = resBank.GetSound("sound/players.xml:combo_nova");
            this.SetLookDir(lookDir);
            hitColor = 0f;
        }

        /// <summary>
        /// Refreshes the player's tweak data before reading the nova values from it.
        /// </summary>
        public virtual void RefreshTweakData(ResourceBank resBank)
        {
            this.PlayerInfo.RefreshTweakData();

            comboNovaDamage = this.PlayerInfo.TweakData.Get("combo-nova-dmg").GetInteger();
            comboNovaParts = this.PlayerInfo.TweakData.Get("combo-nova-parts").GetInteger();
            comboNovaProjectile = resBank.GetProjectile(this.PlayerInfo.TweakData.Get("combo-nova-projectile").GetString());
        }

        /// <summary>
        /// Ignores the damage amount and only reports whether the player is dead. Hits take effect
        /// through NetDamaged.
        /// </summary>
        public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
        {
            return this.player.Dead;
        }

        public void NetDamaged()
        {
            this.hitColor = 1f;

            // Blood is placed half a unit above the actor and sprays opposite to where the player
            // is looking.
            Vector2 particleDir = -lookDir;
            Vector2 particlePos = new Vector2(this.actor.Position.X, this.actor.Position.Y);
            particlePos.Y -= 0.5f;
            EnemyHiveMind.Instance.BaseWorld.Place(particlePos.X, particlePos.Y, new WorldEffect(particlePos, this.hitEffect.Copy(), 25));
            ParticleSystem.Instance.SpawnParticles(particlePos, this.hitParticle, particleDir, 4, 8, 0.75f, 33f/100f, 3);
            this.hurtSnd.Play3D(actor.Position);
        }

        public override void Initialize(WorldActor actor, System.Collections.Generic.Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            this.actor = actor;
            this.player.Actor = actor;
            this.damageIndicator = new PlayerDamageIndicator(this.player, actor);
        }

        public override void OnDestroy(TiltedEngine.WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);
            // Only clears the link when it still points to this actor, so a newer actor for the
            // same player keeps its link.
            if (this.player.Actor == this.actor)
                this.player.Actor = null;
            if (this.potionParticles != null)
                this.potionParticles.Stop();
        }

        Vector2? moveTarget = null;
        int moveTimer = 0;
        public override bool Update(int ms, WorldActor worldActor, Body body)
        {
            // A behavior whose actor is no longer the player's current actor, or whose player has
            // disconnected, returns true at once and skips all other work.
            if (this.PlayerInfo.Actor != worldActor || this.PlayerInfo.Disconnected)
                return true;
            if (this.PlayerInfo.Dead)
            {
                // On death, places a copy of sprites[24] as a world effect. It passes that
                // sprite's length plus 100 to PlayerDeath, then returns true.
                EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WorldEffect(actor.Position, sprites[24].Copy(), 20));
                GameBase.Instance.PlayerDeath(this.PlayerInfo.PeerID, this.sprites[24].Length + 100);
                return true;
            }

            this.damageIndicator.Update();

            //Update combo indicators
            if (this.comboActive > 0)
            {
                this.comboActive -= ms;

                if (this.comboNovaDamage > 0)
                {
                    // Fires every 1000 ms while combo is active. Adding 1000 instead of resetting
                    // to 1000 keeps any overshoot. For example, with a tick of -16 the next nova
                    // comes 984 ms later.
                    this.comboNovaTick -= ms;
                    if (this.comboNovaTick <= 0)
                    {
                        this.comboNovaTick += 1000;
                        WorldNode container = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(this.actor.Position.X, this.actor.Position.Y, 0);
                        for (int i = 0; i < this.comboNovaParts; i++)
                        {
                            // Spaces the projectiles evenly around a circle. With 8 parts they
                            // leave at 0°, 45°, 90° and so on up to 315°.
                            float radians = MathHelper.TwoPi / this.comboNovaParts * i;
                            WorldProjectile proj = this.comboNovaProjectile.Produce(this.actor, this.actor.Position, 1f, true, comboNovaDamage);
                            proj.SetDirection((float)Math.Cos(radians), (float)Math.Sin(radians));
                            container.Place(proj.Position.X, proj.Position.Y, proj);
                        }
                        this.comboNovaSnd.Play3D(this.actor.Position);
                    }
                }

                // When the combo time runs out, plays the deactivate sound and ends the indicator
                // on its next update.
                if (this.comboActive <= 0)
                {
                    this.comboDeactivate.Play3D(this.actor.Position);
                    this.comboIndicator.Stop();
                }
            }
            if (this.moveTarget != null)
            {
                this.moveTimer -= ms;
                // Vector2.Lerp(target, pos, t) returns target + (pos - target) * t, with t =
                // moveTimer/50. Because pos is the already moved position, each frame closes part
                // of the remaining gap. For example, after 16 ms t = 34/50, so 32% of the gap is
                // closed. When moveTimer reaches 0 the actor lands exactly on the target.
                this.actor.Position = Vector2.Lerp(this.moveTarget.Value, this.actor.Position, (float)Math.Max(0, (moveTimer / 50f)));
                if (this.moveTimer <= 0)
                    this.moveTarget = null;
            }

            // Velocity is zeroed every frame so the physics body never moves the actor. Position
            // changes only through SetPosition.
            PhysicsSystem.ApplyLinearVelocity(body, 0f, 0f);
            hitColor = Math.Max(0f, hitColor - (ms / 200f));
            idleCounter -= ms;
            // The actor is idle once idleCounter runs out. A short move in SetPosition holds it
            // non-idle for 100 ms.
            this.idle = idleCounter <= 0;
            if (Sprite != null && Sprite.Update(ms))
                RefreshSize();
            if (this.Attacking)
                this.attacking -= ms;
            // While a potion is active, its particle spawner is moved to follow the actor.
            if (this.potionTimer > 0)
            {
                this.potionTimer -= ms;
                if (this.potionParticles != null)
                    this.potionParticles.Position = worldActor.Position;
            }

            // The base logic is done. The subclass hook decides the return value.
            return DoUpdate(ms);
        }

        public void ActivatePotion(global::ARPGGame.WorldItemBehaviors.PotionType potion)
        {
            // Rejuvenation returns at once with no effect. Any running particles are stopped
            // before a new potion starts.
            if (potion == global::ARPGGame.WorldItemBehaviors.PotionType.Rejuvenation)
                return;
            if (potionParticles != null)
                potionParticles.Stop();
            potionTimer = 10000; //10 seconds
            potionSnd.Play3D(actor.Position);

            Sprite particle = null;
            // Only Immortality and Damage have a particle sprite. Other potion types still play
            // the sound and start the timer, but spawn no particles.
            if (potion == global::ARPGGame.WorldItemBehaviors.PotionType.Immortality)
                particle = GameBase.Instance.resources.GetSprite("effects/particles.xml:potion_immortality");
            else if (potion == global::ARPGGame.WorldItemBehaviors.PotionType.Damage)
                particle = GameBase.Instance.resources.GetSprite("effects/particles.xml:potion_damage");

            if (particle != null)
                this.potionParticles = ParticleSystem.Instance.SpawnParticleSpawner(this.actor.Position, 0.33f, particle, -Vector2.UnitY, 0f, 0.2f, this.potionTimer, 15, 21);
        }

        /// <summary>
        /// Hook for subclasses. By default it returns whether the player is dead.
        /// </summary>
        protected virtual bool DoUpdate(int ms) { return player.Dead; }

        public override bool Kill() { return false; }

        public override void Attack(WorldActor actor) { }

        /// <summary>
        /// Faces the actor toward the new position. A move of more than 1.5 units snaps at once. A
        /// shorter move is smoothed over 50 ms by Update and keeps the actor non-idle for 100 ms.
        /// </summary>
        public void SetPosition(float x, float y)
        {
            this.moveTarget = new Vector2(x, y);
            this.SetLookDir(this.moveTarget.Value - this.actor.Position);
            if ((this.actor.Position - this.moveTarget.Value).Length > 1.5f)
            {
                this.actor.Position = this.moveTarget.Value;
                this.moveTarget = null;
            }
            else
                this.idleCounter = 100;
            this.moveTimer = 50;
        }

        /// <summary>
        /// Returns false when the other object is a player actor and true for everything else.
        /// </summary>
        public override bool OnCollision(WorldObject obj, Vector2 normal)
        {
            WorldActor otherActor = obj as WorldActor;
            if (otherActor != null && otherActor.Category == TiltedEngine.WorldObjects.ActorCategory.Player)
                return false;
            return true;
        }

        /// <summary>
        /// Turns the actor to face the given direction, then starts an attack through the actor.
        /// </summary>
        public void NetAttack(Vector2 dir)
        {
            this.SetLookDir(dir);
            this.actor.Attack();
        }

        public void SetLookDir(Vector2 dir)
        {
            // A zero vector leaves both the look direction and the sprite direction unchanged.
            if (dir.LengthSquared > 0f)
            {
                dir.Normalize();
                this.lookDir = dir;

                // Atan2 plus π gives an angle in (0, 2π]. Dividing by π/4 and adding 0.5 rounds it
                // to the nearest of eight sectors, and % 8 folds 8 back to 0. For example, (1,0)
                // gives 4, (0,1) gives 6 and (-1,0) gives 0.
                float angle = (float)Math.Atan2(this.lookDir.Y, this.lookDir.X) + MathHelper.Pi;
                this.direction = ((int)((angle / (MathHelper.TwoPi / 8)) - 0.5f + 1f)) % 8;
            }
        }

        public virtual global::ARPGGame.ActorBehaviors.HitEffects.IHitEffect GetHitEffect(int effectId) { return null; }
    }

    /// <summary>
    /// A sprite that tracks another object's position. It has no physics body, light or shadows,
    /// and it removes itself once its time runs out.
    /// </summary>
    public class PlayerAttachedEffect : WorldObject
    {
        private RectangleF size;
        private int layer;
        private WorldObject attachTo;
        private Sprite sprite;
        private int ttl;

        public override ShadowShape[] Shadows { get { return null; } }
        public override Body PhysicsBody { get { return null; } }
        public override TiltedEngine.WorldObjects.Light Light { get { return null; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override RectangleF Size { get { return this.size; } }
        public override RectangleF Bounds { get { return this.size; } }
        public override int Layer { get { return this.layer; } }
        /// <summary>
        /// Always reports the followed object's position. Assigning Position has no effect.
        /// </summary>
        public override Vector2 Position { get { return this.attachTo.Position; } set { } }
        public override Sprite Sprite { get { return this.sprite; } }

        public PlayerAttachedEffect(WorldObject attachTo, Sprite sprite, int layer)
        {
            this.attachTo = attachTo;
            this.sprite = sprite;
            this.layer = layer;
            // The default lifetime is one play of the sprite. SetPlaytime and Stop can change it.
            this.ttl = sprite.Length;
            // Updating by 0 ms prepares the current frame before its size is read below.
            sprite.Update(0);

            this.size = new RectangleF(0,0,0,0);
            this.size.X = sprite.Origin.X * sprite.Scale;
            this.size.Y = sprite.Origin.Y * sprite.Scale;
            this.size.Width = sprite.Frame.Width * sprite.Scale;
            this.size.Height = sprite.Frame.Height * sprite.Scale;
        }

        /// <summary>
        /// Counts down the lifetime and returns true once it reaches zero. Otherwise it animates
        /// the sprite and recomputes the bounds when Sprite.Update reports true.
        /// </summary>
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            this.ttl -= ms;

            if (this.ttl <= 0)
                return true;
            else
            {
                if (this.Sprite.Update(ms))
                {
                    this.size.X = this.Sprite.Origin.X * this.Sprite.Scale;
                    this.size.Y = this.Sprite.Origin.Y * this.Sprite.Scale;
                    this.size.Width = this.Sprite.Frame.Width * this.Sprite.Scale;
                    this.size.Height = this.Sprite.Frame.Height * this.Sprite.Scale;
                }
            }
            return false;
        }

        public override void Activate() { }
        public override void Deactivate() { }
        public override void Dispose() { }

        public void SetPlaytime(int ms)
        {
            this.ttl = ms;
        }

        public void Stop()
        {
            // The effect is removed on its next Update.
            this.ttl = 0;
        }
    }
}
