using System;
using System.Collections.Generic;
using System.Drawing;
using ARPGGame.Menus;
using ARPGGame.ScriptNodes;
using ARPGGame.WorldItemBehaviors;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ActorBehaviors.Players
{
    /// <summary>
    /// The locally controlled player. The class behaviours move and attack by PlayerInfo.Controls
    /// in DoUpdate; this base keeps health, mana, potion and combo, takes damage, dies, opens the
    /// shop of a ShopArea the player walks into, and sends what PlayerActorHuskBehavior shows on
    /// the other peers.
    /// </summary>
    public abstract class PlayerActorBehavior : PassiveActorBehaviour
    {
        /// <summary>
        /// Low-health overlays, lightest first; null when the effects file has none.
        /// </summary>
        public static Sprite[] damageIndicators;

        protected WorldActor actor;
        protected Vector2 lookDir;
        protected float hitColor;
        protected float speed;
        protected float speedMul = 1f;
        protected float damageMul = 1f;

        private readonly PlayerInfo player;
        private readonly Sprite blood, bloodParticle, comboIndEffect;
        private readonly Sound hurtSnd, potionSnd, comboActivate, comboDeactivate, comboNovaSnd;
        private PlayerDamageIndicator damageIndicator;
        private float dmgReduction;
        private int manaRegen, regenTimer;
        private PotionType activePotion;
        private int potionTimer;
        private ParticleSpawner potionParticles;
        private int comboCount, comboTimer, comboActive, comboNovaTick, comboNovaDamage, comboNovaParts;
        private ProjectileType comboNovaProjectile;
        private PlayerAttachedEffect comboIndicator;
        private ShopArea openedShop;
        private Vector2 sentPos;
        private int moveTimer;
        private bool died;

        public override ActorCategory Category { get { return ActorCategory.Player; } }
        public override Color SpriteColor { get { return BaseEnemyBehavior.ColorLerp(Color.White, Color.Red, hitColor); } }
        public PlayerInfo PlayerInfo { get { return player; } }

        /// <summary>
        /// Set by ShopArea while the player stands in an enabled shop.
        /// </summary>
        public ShopArea Shop { get; set; }

        public int ComboCount
        {
            get { return comboCount; }
            set
            {
                comboCount = value;
                Network.SendToAll("SetComboCount", value);
                // As on the husk: from 10 on, every kill keeps the combo running for 4000 ms.
                if (comboCount >= 10)
                {
                    if (comboActive <= 0)
                    {
                        comboNovaTick = 0;
                        comboActivate.Play3D(actor.Position);
                        comboIndicator = new PlayerAttachedEffect(actor, comboIndEffect.Copy(), 21);
                        EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, comboIndicator);
                    }
                    comboActive = 4000;
                    comboIndicator.SetPlaytime(comboActive);
                }
            }
        }

        protected PlayerActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(1)
        {
            this.player = player;
            this.lookDir = lookDir;
            RefreshTweakData(resBank);
            potionSnd = resBank.GetSound("sound/players.xml:drink_potion");
            blood = resBank.GetSprite("effects/particles.xml:blood");
            bloodParticle = resBank.GetSprite("effects/particles.xml:blood-particle");
            hurtSnd = resBank.GetSound("sound/players.xml:hurt");
            comboIndEffect = resBank.GetSprite("effects/player_effects.xml:combo_overlay");
            comboActivate = resBank.GetSound("sound/players.xml:combo_activate");
            comboDeactivate = resBank.GetSound("sound/players.xml:combo_deactivate");
            comboNovaSnd = resBank.GetSound("sound/players.xml:combo_nova");

            var indicators = new List<Sprite>();
            Sprite indicator;
            while ((indicator = resBank.GetSprite("effects/player_effects.xml:damage_indicator_" + indicators.Count)) != null)
                indicators.Add(indicator);
            damageIndicators = indicators.Count > 0 ? indicators.ToArray() : null;
            SetLookDir(lookDir);
        }

        /// <summary>
        /// Besides the combo nova, the base reads "speed", "dmg-reduction" (whole percent of
        /// damage taken off) and "mana-regen" (mana a second).
        /// </summary>
        public virtual void RefreshTweakData(ResourceBank resBank)
        {
            player.RefreshTweakData();
            speed = player.TweakData.Get("speed").GetFloat();
            dmgReduction = player.TweakData.Get("dmg-reduction").GetInteger() / 100f;
            manaRegen = player.TweakData.Get("mana-regen").GetInteger();
            comboNovaDamage = player.TweakData.Get("combo-nova-dmg").GetInteger();
            comboNovaParts = player.TweakData.Get("combo-nova-parts").GetInteger();
            comboNovaProjectile = resBank.GetProjectile(player.TweakData.Get("combo-nova-projectile").GetString());
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            this.actor = actor;
            player.Actor = actor;
            damageIndicator = new PlayerDamageIndicator(player, actor);
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);
            if (player.Actor == actor)
                player.Actor = null;
            if (potionParticles != null)
                potionParticles.Stop();
        }

        public override bool Update(int ms, WorldActor worldActor, Body body)
        {
            if (player.Dead)
            {
                CheckDead();
                return true;
            }

            damageIndicator.Update();
            // The console's noclip: walls stop pushing the player, pickups and zones still see him.
            body.IsSensor = InGameConsole.Instance.GetVar("noclip");
            hitColor = Math.Max(0f, hitColor - ms / 200f);
            idle = worldActor.MoveDirection.LengthSquared <= 0;
            if (Attacking)
                attacking -= ms;
            UpdateCombo(ms);
            UpdatePotion(ms);
            Regenerate(ms);

            // The shop opens once on walking into a ShopArea; walking in again opens it again.
            if (Shop != openedShop)
            {
                openedShop = Shop;
                if (Shop != null)
                    GameBase.Instance.SetMenu(MenuType.SHOP, player, Shop);
            }

            // The husks smooth a move over 50 ms, so the position goes out at most that often.
            moveTimer -= ms;
            if (moveTimer <= 0 && worldActor.Position != sentPos)
            {
                moveTimer = 50;
                sentPos = worldActor.Position;
                Network.SendToAll("PlayerMoved", sentPos);
            }

            return DoUpdate(ms);
        }

        /// <summary>
        /// The class's movement and abilities; true once the player is dead.
        /// </summary>
        protected abstract bool DoUpdate(int ms);

        private void UpdateCombo(int ms)
        {
            if (comboCount > 0 && (comboTimer -= ms) <= 0)
            {
                GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
                if (hud != null)
                    hud.AnnounceCombo(player, comboCount);
                ComboCount = 0;
            }
            if (comboActive <= 0)
                return;

            // A running combo fires a nova of real projectiles every 1000 ms; the husks fire husk
            // ones.
            comboActive -= ms;
            comboNovaTick -= ms;
            if (comboNovaDamage > 0 && comboNovaTick <= 0)
            {
                comboNovaTick += 1000;
                WorldNode container = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
                for (int i = 0; i < comboNovaParts; i++)
                {
                    float radians = MathHelper.TwoPi / comboNovaParts * i;
                    WorldProjectile proj = comboNovaProjectile.Produce(actor, actor.Position, damageMul, false, comboNovaDamage);
                    proj.SetDirection((float)Math.Cos(radians), (float)Math.Sin(radians));
                    container.Place(proj.Position.X, proj.Position.Y, proj);
                }
                comboNovaSnd.Play3D(actor.Position);
            }
            if (comboActive <= 0)
            {
                comboDeactivate.Play3D(actor.Position);
                comboIndicator.Stop();
            }
        }

        private void UpdatePotion(int ms)
        {
            if (player.Controls.PotionPress && player.Potion != PotionType.None)
                UsePotion(player.Potion);
            if (potionTimer > 0)
            {
                potionTimer -= ms;
                if (potionParticles != null)
                    potionParticles.Position = actor.Position;
            }
            // A damage potion doubles the damage dealt while it lasts, and so does DoubleDamage.
            damageMul = (potionTimer > 0 && activePotion == PotionType.Damage ? 2f : 1f) * (GameBase.Instance.GameModifiers.DoubleDamage ? 2f : 1f);
        }

        private void UsePotion(PotionType potion)
        {
            player.Potion = PotionType.None;
            Network.SendToAll("ActivatedPotion", (int)potion);
            // Rejuvenation fills health and mana at once and, as on the husk, shows nothing.
            if (potion == PotionType.Rejuvenation)
            {
                player.Rejuvenate();
                return;
            }

            activePotion = potion;
            potionTimer = 10000;
            potionSnd.Play3D(actor.Position);
            if (potionParticles != null)
                potionParticles.Stop();
            Sprite particle = GameBase.Instance.resources.GetSprite(potion == PotionType.Immortality ? "effects/particles.xml:potion_immortality" : "effects/particles.xml:potion_damage");
            potionParticles = ParticleSystem.Instance.SpawnParticleSpawner(actor.Position, 0.33f, particle, -Vector2.UnitY, 0f, 0.2f, potionTimer, 15, 21);
        }

        /// <summary>
        /// Once a second: mana comes back unless NoManaRegen is on; HpRegen heals a point and
        /// ReverseHpRegen drains one, down to 1.
        /// </summary>
        private void Regenerate(int ms)
        {
            regenTimer -= ms;
            if (regenTimer > 0)
                return;
            regenTimer += 1000;
            GameModifiers mods = GameBase.Instance.GameModifiers;
            if (!mods.NoManaRegen && !player.FullMana)
                player.Mana += manaRegen;
            if (mods.HpRegen && !player.FullHealth)
                player.ChangeHealth(1);
            else if (mods.ReverseHpRegen && player.Health > 1)
                player.ChangeHealth(-1);
        }

        public bool CheckMana(int cost)
        {
            return player.Mana >= cost;
        }

        /// <summary>
        /// Counts a kill toward the combo; 4000 ms without another kill end it.
        /// </summary>
        public void ComboKill()
        {
            if (!player.ComboEnabled)
                return;
            comboTimer = 4000;
            ComboCount++;
        }

        public bool Damaged(WorldObject attacker, int dmg)
        {
            return Damaged(attacker, dmg, null);
        }

        /// <summary>
        /// Damage to the local player is dealt here only; the husks show it on PlayerHurt.
        /// </summary>
        public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
        {
            dmg -= (int)(dmg * dmgReduction);
            if (dmg <= 0 || player.Dead || (potionTimer > 0 && activePotion == PotionType.Immortality) || InGameConsole.Instance.GetVar("godmode"))
                return false;

            player.ChangeHealth(-dmg);
            hitColor = 1f;
            Vector2 particlePos = actor.Position - new Vector2(0f, 0.5f);
            EnemyHiveMind.Instance.BaseWorld.Place(particlePos.X, particlePos.Y, new WorldEffect(particlePos, blood.Copy(), 25));
            ParticleSystem.Instance.SpawnParticles(particlePos, bloodParticle, -lookDir, 4, 8, 0.75f, 33f / 100f, 3);
            hurtSnd.Play3D(actor.Position);
            WorldDrawer.AddHitText(actor.Position + new Vector2(0f, -0.9f), dmg.ToString(), HitTextType.PlayerDamaged);
            Network.SendToAll("PlayerHurt");
            CheckDead();
            return player.Dead;
        }

        /// <summary>
        /// Leaves the death effect and reports the death to the game, once.
        /// </summary>
        public void CheckDead()
        {
            if (!player.Dead || died)
                return;
            died = true;
            EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WorldEffect(actor.Position, sprites[24].Copy(), 20));
            GameBase.Instance.PlayerDeath(player.PeerID, sprites[24].Length + 100);
        }

        public override bool OnCollision(WorldObject obj, Vector2 normal)
        {
            // Players pass through each other.
            WorldActor otherActor = obj as WorldActor;
            return otherActor == null || otherActor.Category != ActorCategory.Player;
        }

        public void SetLookDir(Vector2 dir)
        {
            if (dir.LengthSquared > 0f)
            {
                dir.Normalize();
                lookDir = dir;
                float angle = (float)Math.Atan2(lookDir.Y, lookDir.X) + MathHelper.Pi;
                direction = ((int)((angle / (MathHelper.TwoPi / 8)) - 0.5f + 1f)) % 8;
            }
        }
    }

    /// <summary>
    /// The low-health overlay over a player's actor, the same for the local player and the husks.
    /// </summary>
    internal class PlayerDamageIndicator
    {
        private readonly PlayerInfo PlayerInfo;
        private readonly WorldActor actor;
        private WorldEffect currDmgIndicator;
        private int currDmgIndicatorIndex;

        public PlayerDamageIndicator(PlayerInfo player, WorldActor actor)
        {
            this.PlayerInfo = player;
            this.actor = actor;
        }

        public void Update()
        {
            //Show damage indicator depending on how much health player has left
            float percentHealth = ((float)this.PlayerInfo.Health / (float)this.PlayerInfo.MaxHealth);
            // The overlay is shown only between zero and 33% health. At exactly zero the else
            // branch removes it.
            if (percentHealth < 0.33f && percentHealth > 0)
            {
                if (PlayerActorBehavior.damageIndicators != null)
                {
                    // Picks an overlay frame from how far health sits below 33%: with 4 frames and
                    // 20% health, 4 - (int)(0.606 * 4) - 1 = 4 - 2 - 1 = 1. Lower health gives a
                    // higher index, up to Length - 1 just above zero health.
                    int targetIndicatorIndex = PlayerActorBehavior.damageIndicators.Length - (int)((percentHealth / 0.33f) * PlayerActorBehavior.damageIndicators.Length) - 1;
                    // A new overlay is placed only when the index changes or none exists, so a
                    // steady health value does not spawn an effect every frame.
                    if (targetIndicatorIndex != this.currDmgIndicatorIndex || this.currDmgIndicator == null)
                    {
                        if (this.currDmgIndicator != null)
                            this.currDmgIndicator.Stop();
                        this.currDmgIndicatorIndex = targetIndicatorIndex;

                        this.currDmgIndicator = new WorldEffect(this.actor.Position, PlayerActorBehavior.damageIndicators[this.currDmgIndicatorIndex].Copy(), 21);
                        EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, this.currDmgIndicator);
                    }
                }
            }
            else if (this.currDmgIndicator != null)
            {
                this.currDmgIndicator.Stop();
                this.currDmgIndicatorIndex = -1;
                this.currDmgIndicator = null;
            }
            if (this.currDmgIndicator != null)
            {
                Vector2 playerPos = actor.Position;
                this.currDmgIndicator.Position = playerPos;
                // The overlay lifetime is kept topped up to 250 ms each update, so it fades on its
                // own if updates stop for this actor.
                this.currDmgIndicator.SetPlaytime(250);
            }
        }
    }
}
