/*
 * Runs the knight player class each frame. DoUpdate reads the controls and picks movement, a sword
 * swing, a charge that costs mana, a held group heal or a timed whirlwind, then sets the velocity
 * through PhysicsSystem. RefreshTweakData loads the tuning values and must run before DoUpdate,
 * Attack or Damaged use them. DoUpdate, OnCollision, Damaged and the Sprite property all read the
 * charge state (chargePos), the heal state (healing, healCounter) and the whirlwind timer, so the
 * animation and blocking follow whichever ability is active. The start and end of a heal or
 * whirlwind are sent over Network, and OnDestroy stops the looping sounds and the heal particles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using ARPGGame.ActorBehaviors.HitEffects;
namespace ARPGGame.ActorBehaviors.Players.Knight
{
    class PlayerKnightActorBehavior : PlayerActorBehavior
    {
        Sprite channelingSprite;
        Sprite whirlwindSprite;
        float range;
        float ang;
        int dmg;

        float chargeDist;
        float chargeSpeed;
        int chargeCost;
        float chargeDmgMultiplier;
        /// <summary>
        /// Start position of the current charge. Null means no charge is running, which DoUpdate,
        /// OnCollision and the animation speed all check.
        /// </summary>
        Vector2? chargePos;
        int chargeDustCounter;
        Sound chargeSnd;

        bool healEnabled;
        int healAmount;
        int healCost;
        /// <summary>
        /// Milliseconds left until the next heal tick. It is reset to 250 whenever the heal is not
        /// held, so the first tick comes 250 ms after the button goes down.
        /// </summary>
        int healCounter;
        bool healing;
        Sound healSnd;
        SoundInstance healSndI;
        /// <summary>
        /// One heal particle spawner per player, matched to GameBase.Instance.Players by index.
        /// </summary>
        ParticleSpawner[] pSpawners;

        bool whirlEnabled;
        int whirlCost;
        int whirlDur;
        /// <summary>
        /// Remaining whirlwind time in milliseconds. Any positive value means the whirlwind is
        /// active.
        /// </summary>
        int whirlTimer;
        float whirlDmgMul;
        float whirlRange;
        Sound whirlSnd;
        SoundInstance whirlSndI;

        /// <summary>
        /// Half of the shield's blocking arc in radians, compared with the absolute angle to an
        /// attacker.
        /// </summary>
        float shieldArc;
        float bashChance;

        Sprite dustParticle;
        Sprite bashEffect;

        Sound attackSnd;
        Sound hitSnd;
        Sound blockSnd;
        Sprite[] attackEffects;

        /// <summary>
        /// Reused buffer for sword-swing targets, cleared at the start of each Attack.
        /// </summary>
        List<WorldObject> foundObjs;
        /// <summary>
        /// The whirlwind animation wins over channeling, and channeling wins over the base sprite.
        /// </summary>
        public override Sprite Sprite { get { return whirlTimer <= 0 ? healing ? channelingSprite : base.Sprite : whirlwindSprite; } }

        public PlayerKnightActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
            : base(player, resBank, lookDir)
        {
            dustParticle = resBank.GetSprite("effects/particles.xml:dust-particle");
            bashEffect = resBank.GetSprite("effects/misc.xml:stun");

            attackSnd = resBank.GetSound("sound/players.xml:knight_attack");
            hitSnd = resBank.GetSound("sound/players.xml:knight_hit");
            blockSnd = resBank.GetSound("sound/players.xml:knight_block");
            chargeSnd = resBank.GetSound("sound/players.xml:knight_charge");
            healSnd = resBank.GetSound("sound/players.xml:knight_heal");
            whirlSnd = resBank.GetSound("sound/players.xml:knight_whirlwind");

            foundObjs = new List<WorldObject>();
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);
            channelingSprite = sprites["channeling"];
            whirlwindSprite = sprites["whirlwind"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            range = PlayerInfo.TweakData.Get("sword-range").GetFloat();
            dmg = PlayerInfo.TweakData.Get("sword-dmg").GetInteger();
            // The tweak value is in degrees and is turned into radians for QueryArc.
            ang = PlayerInfo.TweakData.Get("sword-arc").GetInteger() * (float)Math.PI / 180f;

            chargeDist = PlayerInfo.TweakData.Get("charge-dist").GetFloat();
            chargeSpeed = PlayerInfo.TweakData.Get("charge-speed").GetFloat();
            chargeDmgMultiplier = PlayerInfo.TweakData.Get("charge-dmg-multiplier").GetFloat();
            chargeCost = PlayerInfo.TweakData.Get("charge-mana-cost").GetInteger();

            healEnabled = PlayerInfo.TweakData.Get("heal").GetBoolean();
            healAmount = PlayerInfo.TweakData.Get("heal-amount").GetInteger();
            healCost = PlayerInfo.TweakData.Get("heal-mana-cost").GetInteger();

            Sprite hS = resBank.GetSprite("effects/particles.xml:player_heal");
            // Sized by the player count at the time tweak data is refreshed. DoUpdate indexes
            // Players with the same index.
            pSpawners = new ParticleSpawner[GameBase.Instance.Players.Count];
            for (int i = 0; i < pSpawners.Length; i++)
            {
                pSpawners[i] = ParticleSystem.Instance.SpawnParticleSpawner(Vector2.Zero, 0.25f, hS, -Vector2.UnitY, 0, 0.1f, int.MaxValue, 15, 25, healLight);
                pSpawners[i].Enabled = false;
            }

            whirlEnabled = PlayerInfo.TweakData.Get("whirl").GetBoolean();
            whirlDmgMul = PlayerInfo.TweakData.Get("whirl-dmg-multiplier").GetFloat();
            whirlRange = PlayerInfo.TweakData.Get("whirl-range").GetFloat();
            // The tweak value is multiplied by 1000 to match the millisecond ms values that
            // whirlTimer is reduced by.
            whirlDur = PlayerInfo.TweakData.Get("whirl-dur").GetInteger() * 1000;
            whirlCost = PlayerInfo.TweakData.Get("whirl-mana-cost").GetInteger();

            string swordArcGfx = PlayerInfo.TweakData.Get("sword-arc-gfx").GetString();
            // Indexed by direction in the order west, northwest, north and onward clockwise.
            // QueryArc turns the same index into an angle.
            attackEffects = new Sprite[8];
            attackEffects[0] = resBank.GetSprite(swordArcGfx + ":west");
            attackEffects[1] = resBank.GetSprite(swordArcGfx + ":northwest");
            attackEffects[2] = resBank.GetSprite(swordArcGfx + ":north");
            attackEffects[3] = resBank.GetSprite(swordArcGfx + ":northeast");
            attackEffects[4] = resBank.GetSprite(swordArcGfx + ":east");
            attackEffects[5] = resBank.GetSprite(swordArcGfx + ":southeast");
            attackEffects[6] = resBank.GetSprite(swordArcGfx + ":south");
            attackEffects[7] = resBank.GetSprite(swordArcGfx + ":southwest");

            // Degrees are turned into radians and halved, so a 90 degree arc blocks within 45
            // degrees of the look direction.
            shieldArc = PlayerInfo.TweakData.Get("shield-arc").GetInteger() * (float)Math.PI / 180f / 2.0f;
            // A percentage becomes a 0..1 probability (25 becomes 0.25), compared against
            // NextDouble.
            bashChance = PlayerInfo.TweakData.Get("bash-chance").GetInteger() / 100.0f;
        }

        protected override bool DoUpdate(int ms)
        {
            if (Sprite != null)
            {
                // The animation runs at double speed during a charge.
                if (Sprite.Update(chargePos == null ? ms : ms * 2))
                    RefreshSize();
            }

            // healing is rebuilt every frame. The value from the last frame shows when a heal
            // starts and ends.
            bool wasHealing = healing;
            healing = false;

            Vector2 dir = new Vector2();
            // No new ability can start while swinging or charging. An active whirlwind comes first
            // (movement only), then a held heal, then starting a whirlwind, then normal movement
            // with attack or charge.
            if (!actor.Attacking && chargePos == null)
            {
                if (whirlTimer > 0)
                    dir = PlayerInfo.Controls.Direction;
                else if (PlayerInfo.Controls.Attack3 && healEnabled && CheckMana(healCost))
                {
                    healing = true;
                    healCounter -= ms;
                    // Ticks every 250 ms. Adding instead of assigning keeps leftover time, so a
                    // 260 ms frame leaves 240 ms until the next tick.
                    if (healCounter <= 0)
                    {
                        healCounter += 250;
                        int num = 0;
                        // Every living, wounded player with an actor is healed, the knight
                        // included. Remote players get the amount through a Healed message to
                        // their peer.
                        foreach (PlayerInfo info in GameBase.Instance.Players)
                        {
                            if (info.Dead || info.FullHealth || info.Actor == null)
                                continue;

                            WorldDrawer.AddHitText(info.Actor.Position + new Vector2(0.0f, -0.9f), healAmount.ToString(), HitTextType.PlayerHealed);

                            num++;
                            if (info.IsLocalPlayer)
                                info.ChangeHealth(healAmount);
                            else
                                Network.SendToPeer(info.PeerID, "Healed", info.PeerID, healAmount);
                        }

                        // Mana is charged once per tick, and only when someone was actually
                        // healed.
                        if (num > 0)
                            PlayerInfo.Mana -= healCost;
                    }

                    // On the first healing frame only, the looping sound starts and peers are
                    // told.
                    if (!wasHealing)
                    {
                        healSndI = healSnd.Play3D(actor.Position, true);
                        Network.SendToAll("KnightHeal", true);
                    }
                }
                else if (PlayerInfo.Controls.Attack4Press && whirlEnabled && CheckMana(whirlCost))
                {
                    PlayerInfo.Mana -= whirlCost;
                    ParticleSystem.Instance.SpawnParticles(actor.Position, dustParticle, Vector2.Zero, 6, 8, 0.4f, 1, 20);
                    whirlTimer = whirlDur;
                    whirlSndI = whirlSnd.Play3D(actor.Position, true);
                    Network.SendToAll("KnightWhirlwind");
                }
                else
                {
                    // Direction is read only here and during the whirlwind, so the knight stands
                    // still while healing.
                    dir = PlayerInfo.Controls.Direction;

                    if (PlayerInfo.Controls.Attack1Press)
                        actor.Attack();
                    else if (PlayerInfo.Controls.Attack2Press && CheckMana(chargeCost))
                    {
                        PlayerInfo.Mana -= chargeCost;
                        // Recording the start turns the charge on. ForeachContact then runs
                        // OnCollision on bodies already touching, so they are handled at once.
                        chargePos = actor.Position;
                        PhysicsSystem.ForeachContact(actor.PhysicsBody, OnCollision);
                        chargeSnd.Play3D(actor.Position);
                        ParticleSystem.Instance.SpawnParticles(actor.Position, dustParticle, -lookDir, 6, 8, 0.4f, 1, 20);
                        chargeDustCounter = 100;
                    }
                }
            }

            // On the frame the heal ends, peers are told, the sound stops and all heal spawners
            // turn off.
            if (!healing)
            {
                healCounter = 250;
                if (wasHealing)
                {
                    Network.SendToAll("KnightHeal", false);

                    if (healSndI != null)
                    {
                        healSndI.Stop();
                        healSndI = null;
                    }

                    for (int i = 0; i < pSpawners.Length; i++)
                        pSpawners[i].Enabled = false;
                }
            }
            else
            {
                // Each spawner follows its player every frame and shows only over players that can
                // still be healed.
                for (int i = 0; i < pSpawners.Length; i++)
                {
                    PlayerInfo info = GameBase.Instance.Players[i];
                    if (info != null && info.Actor != null && !info.Dead && !info.FullHealth)
                    {
                        pSpawners[i].Enabled = true;
                        pSpawners[i].Position = info.Actor.Position;
                    }
                    else
                        pSpawners[i].Enabled = false;
                }
            }

            if (whirlTimer > 0)
            {
                // Pulses once per 250 ms of whirlwind. The remainder within the current 250 ms
                // step is at most ms exactly when this frame crosses a multiple of 250. With
                // whirlDur 3000 and 16 ms frames, 3000 pulses at once, and 2760 (remainder 10)
                // pulses as it crosses 2750.
                if ((whirlTimer % 250) - ms <= 0)
                {
                    ParticleSystem.Instance.SpawnParticles(actor.Position, dustParticle, Vector2.Zero, 2, 4, 0.2f, 1, 20);

                    List<WorldObject> objs = new List<WorldObject>();
                    // The ray below narrows this square query. It is only whirlRange long and must
                    // hit the object's body first, so corners beyond the radius and targets behind
                    // walls are skipped.
                    RectangleF rect = new RectangleF(actor.Position.X - whirlRange, actor.Position.Y - whirlRange, whirlRange * 2, whirlRange * 2);
                    PhysicsSystem.QueryRect(rect, objs.Add);
                    foreach (WorldObject obj in objs)
                    {
                        // Projectiles and actors of the knight's own category are never hit.
                        if (obj is WorldProjectile || obj is WorldActor && ((WorldActor)obj).Category == actor.Category)
                            continue;

                        Vector2 objDir = obj.Position - actor.Position;
                        objDir.Normalize();

                        RaycastResult raycastResult = PhysicsSystem.RayCastTo(actor.Position.X, actor.Position.Y, actor.Position.X + objDir.X * whirlRange, actor.Position.Y + objDir.Y * whirlRange);
                        if (raycastResult.HitBody != obj.PhysicsBody)
                            continue;

                        IHitEffect hitEffect = null;
                        // Each target rolls the bash chance on its own, and a success adds a stun
                        // effect.
                        if (bashChance > 0.0f && EnemyHiveMind.Random.NextDouble() < bashChance)
                            hitEffect = new global::ARPGGame.ActorBehaviors.HitEffects.StunHitEffect(2000, bashEffect);

                        // The cast to int truncates. 10 x 1.5 x 1.0 gives 15, while 10 x 1.25
                        // gives 12.
                        bool hit = obj.Hit(actor, (int)(dmg * whirlDmgMul * damageMul), hitEffect);

                        if (hit)
                        {
                            if (obj is WorldActor)
                                ComboKill();
                        }

                        // Dust is spawned on every actor reached, whether it was hit or not.
                        if (obj is WorldActor)
                            ParticleSystem.Instance.SpawnParticles(obj.Position, dustParticle, objDir, 4, 6, 1.2f, 0.2f, 4);
                    }
                }

                if (whirlSndI != null)
                    whirlSndI.Position = actor.Position;
                whirlTimer -= ms;
                if (whirlTimer <= 0 && whirlSndI != null)
                {
                    whirlSndI.Stop();
                    whirlSndI = null;
                }
            }

            Body body = actor.PhysicsBody;
            if (chargePos != null)
            {
                // Squared lengths are compared so no square root is needed. The charge ends once
                // the knight has moved chargeDist from where it started.
                if ((chargePos.Value - actor.Position).LengthSquared < chargeDist * chargeDist)
                {
                    PhysicsSystem.ApplyLinearVelocity(body, lookDir.X * chargeSpeed * PhysicsSystem.SpeedMultiplier, lookDir.Y * chargeSpeed * PhysicsSystem.SpeedMultiplier);
                    chargeDustCounter -= ms;
                    if (chargeDustCounter <= 0)
                    {
                        ParticleSystem.Instance.SpawnParticles(actor.Position, dustParticle, -Vector2.UnitY, 3, 5, 0.2f, 0.33f, 20);
                        // Adding 100 keeps one dust puff per 100 ms of charging.
                        chargeDustCounter += 100;
                    }
                }
                else
                {
                    PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
                    chargePos = null;
                }
            }
            else
            {
                // Steering while attacking only turns the knight, and the velocity is zeroed.
                if (dir.LengthSquared > 0)
                {
                    if (!actor.Attacking)
                        PhysicsSystem.ApplyLinearVelocity(body, speedMul * dir.X * speed * PhysicsSystem.SpeedMultiplier, speedMul * dir.Y * speed * PhysicsSystem.SpeedMultiplier);
                    else
                        PhysicsSystem.ApplyLinearVelocity(body, 0, 0);

                    SetLookDir(dir);
                }
                else
                    PhysicsSystem.ApplyLinearVelocity(body, 0, 0);
            }

            return PlayerInfo.Dead;
        }

        /// <summary>
        /// Allies always get false, and outside a charge everything else gets true. During a
        /// charge, projectiles get false and anything else takes charge damage. A hit that succeeds
        /// returns false and the charge goes on. An obstacle that is not harmed ends the charge
        /// when the contact normal lies far enough along the charge direction (absolute dot above
        /// 0.25).
        /// </summary>
        public override bool OnCollision(WorldObject obj, Vector2 normal)
        {
            if (obj is WorldActor && ((WorldActor)obj).Category == ActorCategory.Ally)
                return false;
            else if (chargePos == null)
                return true;
            else if (obj is WorldProjectile)
                return false;

            if (!(obj is WorldActor) || ((WorldActor)obj).Category != ActorCategory.Ally)
            {
                bool hit = obj.Hit(actor, (int)(dmg * chargeDmgMultiplier * damageMul), null);
                if (hit)
                {
                    if (obj is WorldActor)
                    {
                        ComboKill();
                    }
                    return false;
                }
            }

            if (Math.Abs(Vector2.Dot(normal, lookDir)) > 0.25f)
                chargePos = null;

            return true;
        }

        /// <summary>
        /// A blockable enemy attack is cancelled without calling base.Damaged. It is always blocked
        /// during the whirlwind, and otherwise when the attacker lies within shieldArc of the look
        /// direction.
        /// </summary>
        public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
        {
            // check if we block the attack
            if (shieldArc > 0.0f && attacker is WorldActor)
            {
                BaseEnemyBehavior b = ((WorldActor)attacker).Behaviour as BaseEnemyBehavior;
                if (b != null && b.Blockable)
                {
                    bool block = whirlTimer > 0;
                    if (!block)
                    {
                        float towardsAngle = (float)Math.Atan2(lookDir.Y, lookDir.X);
                        float enemyAngle = (float)Math.Atan2(attacker.Position.Y - actor.Position.Y, attacker.Position.X - actor.Position.X);

                        float diff = towardsAngle - enemyAngle;
                        // Wraps the difference into -pi..pi. Looking at 170 degrees with an enemy
                        // at -170 gives 340, wrapped to -20, which a 90 degree shield (45 degree
                        // half-arc) blocks.
                        diff += diff > MathHelper.Pi ? -MathHelper.TwoPi : diff < -MathHelper.Pi ? MathHelper.TwoPi : 0;

                        block = Math.Abs(diff) < shieldArc;
                    }

                    if (block)
                    {
                        blockSnd.Play3D(actor.Position);
                        return false;
                    }
                }
            }

            return base.Damaged(attacker, dmg, hitEffect);
        }

        /// <summary>
        /// Walks the sword arc centred on the facing direction. direction times 45 degrees plus 180
        /// maps index 0 to west, matching attackEffects. The arc of width ang is cut into numRays
        /// equal steps, and each chord between neighbouring points at radius range is ray-queried,
        /// plus a point query at the first end. With numRays 0 nothing is queried.
        /// </summary>
        void QueryArc(Vector2 pos, int numRays, float range, Action<WorldObject> foundObject)
        {
            Vector2 point0 = new Vector2();
            Vector2 point1 = new Vector2();

            var baseAng = (direction * (float)(Math.PI / 4)) - ang / 2 + (float)Math.PI;
            for (int i = 0; i < numRays; i++)
            {
                float ang0 = ang / numRays * i + baseAng;
                float ang1 = ang / numRays * (i + 1) + baseAng;

                point0.X = (float)Math.Cos(ang0) * range + pos.X;
                point0.Y = (float)Math.Sin(ang0) * range + pos.Y;
                point1.X = (float)Math.Cos(ang1) * range + pos.X;
                point1.Y = (float)Math.Sin(ang1) * range + pos.Y;

                if (i == 0)
                    PhysicsSystem.QueryPoint(point0, foundObject);

                PhysicsSystem.QueryRay(point0, point1, foundObject);
            }
        }

        /// <summary>
        /// Skips objects already collected, since both arcs and neighbouring chords can report the
        /// same object.
        /// </summary>
        void AddToFoundObjs(WorldObject obj)
        {
            foreach (WorldObject a in foundObjs)
            {
                if (a == obj)
                    return;
            }
            foundObjs.Add(obj);
        }

        /// <summary>
        /// The swing lasts as long as the attack animation, which restarts here. Each target from
        /// the outer and inner arc is hit once, if it is not a projectile or an ally and it is the
        /// first body on a straight ray from the knight (ignoring shoot-through bodies).
        /// </summary>
        public override void Attack(WorldActor actor)
        {
            attacking = 1;
            attacking = Sprite.Length;
            Sprite.Reset();

            Network.SendToAll("PlayerAttack", lookDir);
            Vector2 attackPos = new Vector2(actor.Position.X, actor.Position.Y + 0.01f);
            EnemyHiveMind.Instance.BaseWorld.Place(
                attackPos.X,
                attackPos.Y,
                new WorldEffect(attackPos, attackEffects[direction].Copy(), 20), false);

            foundObjs.Clear();
            // Ray counts scale with the arc in radians. A 90 degree arc (1.571) gives (int)3.64 =
            // 3 outer rays and (int)2.07 = 2 inner rays at half range plus 0.1.
            QueryArc(actor.Position, (int)(2.0f * ang + 0.5f), range, AddToFoundObjs);
            QueryArc(actor.Position, (int)(1.0f * ang + 0.5f), (range / 2.0f) + 0.1f, AddToFoundObjs);

            Vector2 offsetPos = actor.Position;
            bool hitEnemy = false;
            foreach (WorldObject wo in foundObjs)
            {
                if (wo is WorldProjectile)
                    continue; // don't hit projectiles its too difficult to hit them without the animations being crazy

                RaycastResult raycast = PhysicsSystem.RayCastToWithIgnore(offsetPos.X, offsetPos.Y, wo.Position.X, wo.Position.Y, IgnoreFunc);
                if (raycast.HitBody != wo.PhysicsBody)
                    continue;

                WorldActor woa = wo as WorldActor;
                if (woa != null && woa.Category == ActorCategory.Ally)
                    continue;

                IHitEffect hitEffect = null;
                if (bashChance > 0.0f && EnemyHiveMind.Random.NextDouble() < bashChance)
                    hitEffect = new global::ARPGGame.ActorBehaviors.HitEffects.StunHitEffect(2000, bashEffect);


                bool hit = wo.Hit(actor, (int)(dmg * damageMul), hitEffect);

                if (hit)
                {
                    if (woa != null)
                        ComboKill();
                }

                // The hit sound plays once if any non-ally actor was reached, whether or not its
                // Hit returned true.
                if (!hitEnemy && wo is WorldActor)
                    hitEnemy = true;
            }

            attackSnd.Play3D(actor.Position);

            if (hitEnemy)
                hitSnd.Play3D(actor.Position);
        }

        public static bool IgnoreFunc(WorldObject obj) { return PhysicsSystem.IsShootThrough(obj.PhysicsBody); }

        /// <summary>
        /// Stops the looping sounds and heal particles, and sends the heal end if a heal was
        /// running.
        /// </summary>
        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (healSndI != null)
                healSndI.Stop();
            if (whirlSndI != null)
                whirlSndI.Stop();

            if (healing)
                Network.SendToAll("KnightHeal", false);
            if (pSpawners != null)
                for (int i = 0; i < pSpawners.Length; i++)
                    pSpawners[i].Enabled = false;

            base.OnDestroy(worldNode);
        }

        /// <summary>
        /// One shared green light used by every heal particle spawner.
        /// </summary>
        public static Light healLight = new Light(Vector2.Zero, 2.0f, Color.Green, Color.Green, Color.Green, 0, Color.FromArgb(0, 128, 0), Color.FromArgb(0, 0, 0), Color.FromArgb(0, 0, 0));
    }
}
