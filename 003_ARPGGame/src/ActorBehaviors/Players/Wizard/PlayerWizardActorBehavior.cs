/*
 * Runs a player-controlled wizard. Each update reads the player's controls, spends mana on one
 * spell at a time (fireball, spray, nova or meteor barrage), places the resulting objects into the
 * world and broadcasts the matching network messages. RefreshTweakData fills the damage, range,
 * cost and projectile fields from the player's tweak data. Spells rely on those values, so it has
 * to run before they are cast. Initialize has to run before a meteor barrage starts, because the
 * Sprite property then switches to the channeling sprite. The barrage state in meteorCounter and
 * meteorTimer is shared between DoUpdate, which advances it, and Sprite, which reads it.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using FarseerPhysics.Dynamics;
using ARPGGame.ActorBehaviors.HitEffects;

namespace ARPGGame.ActorBehaviors.Players.Wizard {

    class PlayerWizardActorBehavior : PlayerActorBehavior
    {
        /// <summary>
        /// Sprite shown instead of the base sprite while meteorCounter is above zero.
        /// </summary>
        Sprite channelingSprite;

        int dmg;
        float splash;
        float range;
        Light projLight;

        int sprayDmg;
        float sprayDist;
        int sprayCost;
        /// <summary>
        /// Milliseconds left until the next spray burst. It counts down across updates and is set
        /// back to 100 when spraying stops.
        /// </summary>
        int sprayCounter;
        /// <summary>
        /// Recomputed on every update and compared with its previous value, so the start and the
        /// end of spraying can each be handled exactly once.
        /// </summary>
        bool spraying;
        Light explLight;
        Sound spraySnd;
        /// <summary>
        /// Looping spray sound. It is held so it can be stopped when spraying ends or when the
        /// actor is destroyed.
        /// </summary>
        SoundInstance spraySndI;
        Sprite sprayParticle;

        bool novaEnabled;
        int novaRange;
        int novaShards;
        int novaCost;
        Sound novaSnd;
        Sound iceShardHitSnd;
        ProjectileType iceShard;
        Sprite iceParticle;

        bool meteorEnabled;
        int meteorDmg;
        int meteorCount;
        /// <summary>
        /// Meteors still to drop. While it is above zero, movement and all other attacks are
        /// blocked and the channeling sprite is shown.
        /// </summary>
        int meteorCounter;
        /// <summary>
        /// Milliseconds until the next meteor of the current barrage drops.
        /// </summary>
        int meteorTimer;
        int meteorCost;
        Sprite meteorImg;
        Sound meteorHitSnd;
        Sound meterorSummonSnd;
        Sprite meteorParticle;

        /// <summary>
        /// Chance from 0 to 1 that the frost shield in Damaged triggers.
        /// </summary>
        float shieldChance;

        bool combustEnabled;
        int combustTime;
        int combustDmg;

        /// <summary>
        /// The counter also drives RefreshSize, which DoUpdate calls whenever meteorCounter
        /// changes, so the size follows whichever sprite is current.
        /// </summary>
        public override Sprite Sprite { get { return meteorCounter > 0 ? channelingSprite : base.Sprite; } }

        public PlayerWizardActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            // The fireball particle is reused for the meteor marker and for the combust burn
            // effect.
            fireParticle = resBank.GetSprite("effects/particles.xml:fire-particle");

            sprayParticle = resBank.GetSprite("effects/particles.xml:spray-particle");
            
            iceParticle = resBank.GetSprite("effects/particles.xml:ice-particle");

            meteorParticle = resBank.GetSprite("effects/particles.xml:meteor-particle");

            meteorImg = resBank.GetSprite("effects/meteor.xml:meteor");

            attackSnd = resBank.GetSound("sound/players.xml:wizard_shoot");
            hitSnd = resBank.GetSound("sound/players.xml:wizard_fireball_explode");

            spraySnd = resBank.GetSound("sound/players.xml:wizard_spray");

            meterorSummonSnd = resBank.GetSound("sound/players.xml:wizard_meteor_summon");
            meteorHitSnd = resBank.GetSound("sound/players.xml:wizard_meteor_hit");

            novaSnd = resBank.GetSound("sound/players.xml:wizard_nova");
            iceShardHitSnd = resBank.GetSound("sound/players.xml:wizard_ice_shard_hit");
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            // Throws KeyNotFoundException if the sprite set has no "channeling" entry.
            channelingSprite = sprites["channeling"];
        }

        /// <summary>
        /// Public and static, so other code can build the same fireball lights. The projectile
        /// light gets zero for both numeric arguments and black colours apart from one dark red.
        /// The explosion light scales with splash: for example, splash 2 gives numeric arguments of
        /// 20 and 6.
        /// </summary>
        public static void FireballLights(float splash, out Light projectile, out Light explosion)
        {
            projectile = new Light(
                new Vector2(0, -0.3f), splash * 0,
                System.Drawing.Color.FromArgb(0, 0, 0),
                System.Drawing.Color.FromArgb(0, 0, 0),
                System.Drawing.Color.FromArgb(0, 0, 0),
                0.0f * splash,
                System.Drawing.Color.FromArgb(128, 0, 0),
                System.Drawing.Color.FromArgb(0, 0, 0),
                System.Drawing.Color.FromArgb(0, 0, 0));

            explosion = new Light(
                Vector2.Zero, splash * 10,
                System.Drawing.Color.Blue,
                System.Drawing.Color.Orange,
                System.Drawing.Color.Red,
                splash * 3,
                System.Drawing.Color.White,
                System.Drawing.Color.Orange,
                System.Drawing.Color.Red);
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            dmg = PlayerInfo.TweakData.Get("fireball-dmg").GetInteger();
            splash = PlayerInfo.TweakData.Get("fireball-splash").GetFloat();
            range = PlayerInfo.TweakData.Get("fireball-range").GetFloat();
            // Resolves the fireball's projectile type by the name stored in the tweak data.
            projectile = resBank.GetProjectile(PlayerInfo.TweakData.Get("fireball-projectile").GetString());

            FireballLights(splash, out this.projLight, out this.explLight);

            sprayDmg = PlayerInfo.TweakData.Get("spray-dmg").GetInteger();
            sprayDist = PlayerInfo.TweakData.Get("spray-dist").GetFloat();
            sprayCost = PlayerInfo.TweakData.Get("spray-mana-cost").GetInteger();

            novaEnabled = PlayerInfo.TweakData.Get("nova").GetBoolean();
            novaRange = PlayerInfo.TweakData.Get("nova-rng").GetInteger();
            novaShards = PlayerInfo.TweakData.Get("nova-shards").GetInteger();
            novaCost = PlayerInfo.TweakData.Get("nova-mana-cost").GetInteger();
            iceShard = resBank.GetProjectile(PlayerInfo.TweakData.Get("nova-projectile").GetString());

            meteorEnabled = PlayerInfo.TweakData.Get("meteor").GetBoolean();
            meteorDmg = PlayerInfo.TweakData.Get("meteor-dmg").GetInteger();
            meteorCount = PlayerInfo.TweakData.Get("meteor-amount").GetInteger();
            meteorCost = PlayerInfo.TweakData.Get("meteor-mana-cost").GetInteger();

            // Stored as a percentage and converted to a fraction, for example 25 becomes 0.25.
            shieldChance = PlayerInfo.TweakData.Get("shield-chance").GetInteger() / 100.0f;

            combustEnabled = PlayerInfo.TweakData.Get("combust").GetBoolean();
            // Converted from seconds to milliseconds and truncated, for example 1.5 becomes 1500.
            combustTime = (int)(PlayerInfo.TweakData.Get("combust-dur").GetFloat() * 1000.0f);
            combustDmg = PlayerInfo.TweakData.Get("combust-dmg").GetInteger();
        }

        protected override bool DoUpdate(int ms)
        {
            // Sprite may be the channeling sprite, so the animation that advances here is the one
            // currently shown.
            if (Sprite.Update(ms))
                RefreshSize();

            Vector2 vMove = new Vector2(0, 0);

            bool lastSpraying = spraying;
            spraying = false;

            // Controls are read only when no attack is running and no barrage is in progress.
            // Otherwise vMove stays zero and the body is stopped further down.
            if (!actor.Attacking && meteorCounter <= 0)
            {
                vMove	= PlayerInfo.Controls.Direction;

                // The else-if chain allows one action per update. Holding the spray button takes
                // priority over the fireball, nova and meteor presses. CheckMana runs once per
                // update, but the cost is paid once per burst.
                if (PlayerInfo.Controls.Attack2 && this.CheckMana(sprayCost))
                {
                    spraying = true;

                    // Counts down by elapsed time and fires one burst whenever it reaches zero,
                    // carrying the remainder forward. For example, 30 minus 16 gives 14 with no
                    // burst; the next 16 gives -2, a burst, and then 98. A starting value of zero
                    // fires on the first update.
                    sprayCounter -= ms;
                    if (sprayCounter <= 0)
                    {
                        sprayCounter += 100;

                        this.PlayerInfo.Mana -= sprayCost;

                        var ang = Math.Atan2(lookDir.Y, lookDir.X);

                        for (int i = 0; i < 4; i++)
                        {
                            // Spreads each of the four particles randomly within plus or minus
                            // 0.15π radians, about 27 degrees, around the look direction.
                            var iAngle = ang + (EnemyHiveMind.Random.NextDouble() - 0.5) * 0.5 * Math.PI * 0.6;
                            // Damage is scaled by damageMul and truncated to an integer.
                            var spray = new WizardSpray(false, actor.Position, sprayParticle, (int)(sprayDmg * damageMul), sprayDist, 2.0f, this.actor, 0.2f, sprayLight);
                            spray.SetDirection((float)(Math.Cos(iAngle)), (float)(Math.Sin(iAngle)));
                            TiltedEngine.EnemyHiveMind.Instance.BaseWorld.Place(spray.Position.X, spray.Position.Y, spray, false);
                        }

                        Network.SendToAll("PlayerRotated", lookDir);
                    }

                    // Runs only on the first spraying update: it starts the looped sound and tells
                    // other peers that spraying began.
                    if (!lastSpraying)
                    {
                        spraySndI = spraySnd.Play3D(actor.Position, true);
                        Network.SendToAll("WizardSpray", true);
                    }
                }

                else if (PlayerInfo.Controls.Attack1Press)
                    actor.Attack();

                else if (PlayerInfo.Controls.Attack3Press && novaEnabled && CheckMana(novaCost))
                {
                    this.PlayerInfo.Mana -= novaCost;
                    novaSnd.Play3D(actor.Position, false);

                    // Shards are spaced evenly around a full circle, for example 8 shards are π/4
                    // radians apart. With zero shards none are produced, but the mana is still
                    // spent.
                    var ang = 0;
                    for (int i = 0; i < novaShards; i++)
                    {
                        var iAngle = 2 * Math.PI / novaShards * i + ang;
                        Vector2 dir = new Vector2((float)Math.Cos(iAngle), (float)Math.Sin(iAngle));
                        var proj = ProduceIceShard(actor, actor.Position, iceShard, iceParticle, novaRange, iceShardHitSnd, false);
                        proj.SetDirection(dir.X, dir.Y);
                        TiltedEngine.EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
                    }

                    attacking = 1;
                    // Locks the attack for two lengths of the sprite's animation, twice as long as
                    // a fireball cast in Attack.
                    attacking = Sprite.Length * 2;
                    Sprite.Reset();

                    Network.SendToAll("WizardNova");
                }

                else if (PlayerInfo.Controls.Attack4Press && meteorEnabled && CheckMana(meteorCost))
                {
                    this.PlayerInfo.Mana -= meteorCost;

                    // The first meteor drops 100 ms after the cast.
                    meteorCounter = meteorCount;
                    meteorTimer = 100;
                    // Called because Sprite now returns the channeling sprite.
                    RefreshSize();

                    Network.SendToAll("WizardMeteor");
                }
            }
            else if (meteorCounter > 0)
            {
                meteorTimer -= ms;
                if (meteorTimer <= 0)
                {
                    // Spaces the meteors evenly over about one second using integer division, for
                    // example 250 ms apart for 4 meteors.
                    meteorTimer += 1000 / meteorCount;

                    meteorCounter--;
                    RefreshSize();

                    meterorSummonSnd.Play3D(actor.Position, false);

                    // The row is chosen by meteorCount minus 3, so only counts from 3 to 7 match a
                    // row of meteorPositions. Other counts throw IndexOutOfRangeException. The
                    // column runs from 0 to count minus 1. For example, with a count of 5 the
                    // first meteor leaves meteorCounter at 4 and uses index 0.
                    var pos = actor.Position + meteorPositions[meteorCount - 3][meteorCount - meteorCounter - 1];
                    // Second position passed to WizardMeteor, offset by (6, -24) from the landing
                    // spot.
                    var pos2 = pos + new Vector2(6, -24);

                    var meteor = new WizardMeteor((int)(meteorDmg * damageMul), actor, pos, pos2, meteorImg, meteorParticle, 100, meteorLight, meteorExplodeLight, meteorHitSnd);
                    TiltedEngine.EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, meteor, false);

                    // Placed at the same landing spot as the meteor.
                    var marker = new WizardMeteorMarker(pos, fireParticle, meteorMarkLight);
                    TiltedEngine.EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, marker, false);
                }
            }

            if (!spraying)
            {
                // Runs on the first update after spraying stops, whether the button was released
                // or mana ran out. Setting the counter to 100 makes the first burst of the next
                // spray wait about 100 ms.
                if (lastSpraying)
                {
                    sprayCounter = 100;

                    Network.SendToAll("WizardSpray", false);

                    if (spraySndI != null)
                    {
                        spraySndI.Stop();
                        spraySndI = null;
                    }
                }
            }

            Body lpBody = actor.PhysicsBody;

            // Loop
            if (vMove.LengthSquared > 0)
            { // Als player gaat bewegen
                // While spraying, a movement input stops the body but still turns the player,
                // which lets the spray be aimed.
                if (!actor.Attacking && !spraying) {
                    PhysicsSystem.ApplyLinearVelocity(lpBody, speedMul * vMove.X * speed * PhysicsSystem.SpeedMultiplier, speedMul * vMove.Y * speed * PhysicsSystem.SpeedMultiplier);
                }
                else {
                    PhysicsSystem.ApplyLinearVelocity(lpBody, 0,  0);
                }

                SetLookDir(vMove);
            }
            else
            {
                PhysicsSystem.ApplyLinearVelocity(lpBody, 0, 0);
            }

            // The update returns the player's dead flag.
            return PlayerInfo.Dead;
        }

        /// <summary>
        /// One row per meteor count from 3 to 7. Each row has exactly that many offsets from the
        /// actor's position, used in order as the meteors drop.
        /// </summary>
        public static Vector2[][] meteorPositions = new[] {
            new Vector2[] { new Vector2(-3, 2), new Vector2(3, 2), new Vector2(0, -3), },
            new Vector2[] { new Vector2(-3, 3), new Vector2(3, -3), new Vector2( 3, 3),  new Vector2(-3, -3), },
            new Vector2[] { new Vector2( 0, 0), new Vector2(-3.5f, -3.5f), new Vector2( 3.5f, 3.5f), new Vector2(-3.5f,  3.5f), new Vector2( 3.5f, -3.5f), },
            new Vector2[] { new Vector2( 0, -1.5f), new Vector2(-2, 1.5f),  new Vector2( 2, 1.5f),  new Vector2( 4, -3),  new Vector2( -4, -3), new Vector2(0, 5), },
            new Vector2[] { new Vector2( 0, -3),    new Vector2(-3, 2),     new Vector2( 3, 2),     new Vector2(-4, -4), new Vector2(  4, 4), new Vector2(-4, 4), new Vector2( 4, -4), },
        };

        /// <summary>
        /// Static and shared by every spray particle this class creates.
        /// </summary>
        public static Light sprayLight = new Light(Vector2.Zero, 0,
               System.Drawing.Color.Blue,
               System.Drawing.Color.Orange,
               System.Drawing.Color.Red,
               0,
               System.Drawing.Color.FromArgb(32, 32, 64),
               System.Drawing.Color.FromArgb(64, 32, 0),
               System.Drawing.Color.FromArgb(64, 0, 0));

        public static Light meteorLight = new Light(Vector2.Zero, 0,
               System.Drawing.Color.Blue,
               System.Drawing.Color.Orange,
               System.Drawing.Color.Red,
               0,
               System.Drawing.Color.Green,
               System.Drawing.Color.Green,
               System.Drawing.Color.Green);

        public static Light meteorMarkLight = new Light(Vector2.Zero, 0,
                System.Drawing.Color.FromArgb(150, 150, 150),
                System.Drawing.Color.Black,
                System.Drawing.Color.Black,
                4,
                System.Drawing.Color.FromArgb(25, 25, 10),
                System.Drawing.Color.FromArgb(0, 0, 0),
                System.Drawing.Color.FromArgb(75, 75, 50)
            );

        /// <summary>
        /// Static and shared by every meteor, like meteorLight and meteorMarkLight.
        /// </summary>
        public static Light meteorExplodeLight = new Light(Vector2.Zero, 20,
               System.Drawing.Color.Blue,
               System.Drawing.Color.Orange,
               System.Drawing.Color.Red,
               20 * 0.2f,
               System.Drawing.Color.White,
               System.Drawing.Color.Orange,
               System.Drawing.Color.Red);

        /// <summary>
        /// Set by RefreshTweakData. It stays null until that method runs.
        /// </summary>
        ProjectileType projectile;
        Sprite fireParticle;

        Sound attackSnd;
        Sound hitSnd;

        /// <summary>
        /// Fires one fireball along lookDir, locks the attack for one sprite length and tells other
        /// peers the direction.
        /// </summary>
        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();

            attackSnd.Play3D(actor.Position, false);

            Network.SendToAll("PlayerAttack", lookDir);

            // Scaled by damageMul and truncated, for example 10 with a multiplier of 1.25 gives
            // 12.
            int _dmg = (int)(this.dmg * damageMul);
            WorldProjectile lpProjectile = ProduceProjectile(actor, actor.Position, projectile, fireParticle, _dmg, range, splash, hitSnd, projLight, explLight, false);
            lpProjectile.SetDirection(lookDir.X, lookDir.Y);
            
            TiltedEngine.EnemyHiveMind.Instance.BaseWorld.Place(lpProjectile.Position.X, lpProjectile.Position.Y, lpProjectile, false);
        }

        public static WorldProjectile ProduceProjectile(WorldActor owner, Vector2 pos, ProjectileType projectile, Sprite particle,
            int dmg, float range, float splash, Sound hitSnd, Light projLight, Light explLight, bool husk)
        {
            // Gives the projectile its own Sprite instances from Copy rather than the ones held by
            // the shared projectile type.
            var sprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; i++)
                sprites[i] = projectile.Sprites[i].Copy();

            var deathSprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; i++)
                if (projectile.DestroySprites[i] != null)
                    deathSprites[i] = projectile.DestroySprites[i].Copy();

            // The public static helper lets other code build the same fireball, with the husk flag
            // passed through unchanged.
            return new WizardProjectile(husk, pos, sprites, deathSprites,
                dmg, projectile.Speed, owner, projectile.CollisionSize, splash, range, particle, projLight, explLight, hitSnd);
        }

        public static WorldProjectile ProduceIceShard(WorldActor owner, Vector2 pos, ProjectileType projectile, Sprite particle,
            float range, Sound hitSnd, bool husk)
        {
            var sprites = new Sprite[projectile.Sprites.Length];
            for (int i = 0; i < projectile.Sprites.Length; i++)
                sprites[i] = projectile.Sprites[i].Copy();

            var deathSprites = new Sprite[projectile.DestroySprites.Length];
            for (int i = 0; i < projectile.DestroySprites.Length; i++)
                if (projectile.DestroySprites[i] != null)
                    deathSprites[i] = projectile.DestroySprites[i].Copy();

            // Same sprite copying as ProduceProjectile, but ice shards take no damage, splash or
            // light arguments.
            return new WizardIceShard(husk, pos, sprites, deathSprites, particle, range,
                projectile.Speed, owner, projectile.CollisionSize, hitSnd);
        }

        /// <summary>
        /// Returns null when combust is disabled, so callers must check for it.
        /// </summary>
        public BurnHitEffect GetCombustEffect()
        {
            if (!combustEnabled)
                return null;

            return new BurnHitEffect(actor, combustTime, combustDmg, fireParticle);
        }

        public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
        {
            // The shield only rolls against WorldActor attackers. Its effect, frost plus halved
            // damage, applies only when the attacker's behaviour is a BaseEnemyBehavior that does
            // not ignore hit effects. Otherwise the full damage passes through.
            if (attacker is WorldActor && TiltedEngine.EnemyHiveMind.Random.NextDouble() < shieldChance) {
                var behaviour = ((WorldActor)attacker).Behaviour as BaseEnemyBehavior;
                if (behaviour != null && !behaviour.IgnoreHitEffects) {
                    var effect = new FrostHitEffect(5000, 0.33f, this.iceParticle);
                    // The message goes out only when AddHitEffect reports that the effect was
                    // added.
                    if (behaviour.AddHitEffect(effect))
                        Network.SendToAll("UnitHitEffectApplied", attacker.NodeId, effect.EffectId);

                    // Halves the damage but never drops it below 1, for example 7 becomes 3 and 1
                    // stays 1.
                    dmg = Math.Max(1, dmg/2);
                }
            }

            return base.Damaged(attacker, dmg, hitEffect);
        }

        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            // Stops the looped spray sound, which would otherwise keep playing if the actor is
            // destroyed mid-spray.
            if (spraySndI != null)
                spraySndI.Stop();

            base.OnDestroy(worldNode);
        }

    }
}
