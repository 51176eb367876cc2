/*
 * Drives a knight player's husk: which animation shows, the attack and ability effects, and the
 * looping sounds for healing and whirlwind. The constructor loads the sounds and effect sprites,
 * and Initialize takes the "channeling" and "whirlwind" sprites from the actor's set.
 * RefreshTweakData builds one heal particle spawner per player slot, the eight sword-arc sprites
 * and the whirlwind duration. pSpawners stays null until RefreshTweakData runs, yet DoUpdate
 * (while healing), OnDestroy and NetHeal(false) all index it. NetHeal and NetWhirlwind switch the
 * abilities on or off, and DoUpdate then animates them each frame.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using System.Text;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.Audio;

using ARPGGame.ActorBehaviors.HitEffects;
using ARPGGame.WorldItemBehaviors;
using ARPGGame.ScriptNodes;

using Enumerable = System.Linq.Enumerable;

using WorldNodeLeaf = TiltedEngine.WorldNodeLeaf;
using WorldNode = TiltedEngine.WorldNode;
using WorldObject = TiltedEngine.WorldObjects.WorldObject;
using WorldActor = TiltedEngine.WorldObjects.WorldActor;
using WorldEffect = TiltedEngine.WorldObjects.WorldEffect;
using ARPGGame.ActorBehaviors.Players.Wizard;
using ARPGGame.ActorBehaviors.Players;
#endregion

namespace ARPGGame.ActorBehaviors.Players.Knight
{
    class PlayerKnightActorHuskBehavior : PlayerActorHuskBehavior
    {
        private Sprite channelingSprite;
        private Sprite whirlwindSprite;

        private bool healing;

        private ParticleSpawner[] pSpawners;
        private Sprite[] attackEffects;

        private int whirlDur, whirlTimer;

        private Sound whirlSnd;
        private SoundInstance whirlSndI;
        private Sound attackSnd;
        private Sound healSnd;
        private SoundInstance healSndI;
        private Sprite dustParticle, bashEffect;

        /// <summary>
        /// Whirlwind wins over healing, and healing wins over the base sprite, so a whirlwind
        /// started during a heal shows the whirlwind animation.
        /// </summary>
        public override Sprite Sprite { get { return whirlTimer > 0 ? whirlwindSprite : healing ? channelingSprite : base.Sprite; } }

        public PlayerKnightActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir) : base(player, resBank, lookDir)
        {
            dustParticle = resBank.GetSprite("effects/particles.xml:dust-particle");
            bashEffect = resBank.GetSprite("effects/misc.xml:stun");
            attackSnd = resBank.GetSound("sound/players.xml:knight_attack");
            healSnd = resBank.GetSound("sound/players.xml:knight_heal");
            whirlSnd = resBank.GetSound("sound/players.xml:knight_whirlwind");
        }

        public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
        {
            base.Initialize(actor, sprites);

            this.channelingSprite = sprites["channeling"];
            this.whirlwindSprite = sprites["whirlwind"];
        }

        public override void RefreshTweakData(ResourceBank resBank)
        {
            base.RefreshTweakData(resBank);

            Sprite healSprite = resBank.GetSprite("effects/particles.xml:player_heal");

            // Spawner i follows GameBase.Instance.Players[i], and DoUpdate indexes both arrays in
            // step. The count is fixed at the time of refresh.
            pSpawners = new ParticleSpawner[GameBase.Instance.Players.Count];
            for(int i = 0; i < pSpawners.Length; i++)
            {
                pSpawners[i] = ParticleSystem.Instance.SpawnParticleSpawner(
                    Vector2.Zero,
                    0.25f,
                    healSprite,
                    -Vector2.UnitY,
                    0f,
                    0.1f,
                    int.MaxValue,
                    15,
                    25,
                    PlayerKnightActorBehavior.healLight
                    );
                // Spawners start disabled at the origin; DoUpdate moves and enables them only
                // while healing.
                pSpawners[i].Enabled = false;
            }

            string arcSet = this.PlayerInfo.TweakData.Get("sword-arc-gfx").GetString();

            // Indices 0 to 7 go from west round through north, east and south, and the base's
            // direction value picks one of them in Attack, so this order must match it.
            attackEffects = new Sprite[8];
            attackEffects[0] = resBank.GetSprite(arcSet + ":west");
            attackEffects[1] = resBank.GetSprite(arcSet + ":northwest");
            attackEffects[2] = resBank.GetSprite(arcSet + ":north");
            attackEffects[3] = resBank.GetSprite(arcSet + ":northeast");
            attackEffects[4] = resBank.GetSprite(arcSet + ":east");
            attackEffects[5] = resBank.GetSprite(arcSet + ":southeast");
            attackEffects[6] = resBank.GetSprite(arcSet + ":south");
            attackEffects[7] = resBank.GetSprite(arcSet + ":southwest");

            // whirlTimer is counted down in milliseconds, so the tweak value is read as seconds; 3
            // becomes 3000 ms.
            whirlDur = (this.PlayerInfo.TweakData.Get("whirl-dur").GetInteger() * 1000);
        }

        public override void Attack(WorldActor actor)
        {
            this.attacking = 1;
            // Sprite here is the overridden property, so during a whirlwind or heal it is that
            // animation's length that is used and reset.
            this.attacking = Sprite.Length;
            Sprite.Reset();

            Vector2 dpos = new Vector2(actor.Position.X, actor.Position.Y + 0.01f);

            // Copy gives each swing its own animation state, so overlapping swings don't share one
            // frame counter.
            WorldEffect eff = new WorldEffect(dpos, attackEffects[direction].Copy(), 20);
            EnemyHiveMind.Instance.BaseWorld.Place(dpos.X, dpos.Y, eff, false);

            attackSnd.Play3D(actor.Position, false);
        }

        protected override bool DoUpdate(int ms)
        {
            if(this.whirlTimer > 0)
            {
                // True when the remainder is no more than this frame's ms, that is when the timer
                // crosses a 250 ms mark. With timer 1010 and ms 16, 10-16 is below zero and dust
                // spawns; at 1100 it gives 100-16 and nothing spawns.
                if(whirlTimer % 250 - ms <= 0)
                {
                    ParticleSystem.Instance.SpawnParticles(actor.Position, dustParticle, Vector2.Zero, 2, 4, 0.2f, 1f, 20, 0);
                }
                if(this.whirlSndI != null)
                {
                    // Keeps the looping 3D sound on the moving actor.
                    this.whirlSndI.Position = actor.Position;
                }
                this.whirlTimer -= ms;
                // The loop sound stops on the first frame the timer runs out, and the reference is
                // cleared so OnDestroy and NetWhirlwind don't stop it again.
                if (this.whirlTimer <= 0 && this.whirlSndI != null)
                {
                    this.whirlSndI.Stop();
                    this.whirlSndI = null;
                }
            }

            if (this.healing)
            {
                for(int i = 0; i < pSpawners.Length; i++)
                {
                    PlayerInfo pi = GameBase.Instance.Players[i];
                    // A spawner shows only over a living, present player who is below full health.
                    // Every other slot is switched off each frame, so players who heal up or die
                    // lose the effect at once.
                    if (pi != null && pi.Actor != null && !pi.Dead && !pi.FullHealth)
                    {
                        pSpawners[i].Enabled = true;
                        pSpawners[i].Position = pi.Actor.Position;
                    }
                    else
                    {
                        pSpawners[i].Enabled = false;
                    }
                }
            }

            // The result is the owning player's dead state.
            return PlayerInfo.Dead;
        }

        /// <summary>
        /// Both looping sounds and all spawners belong to this husk and would keep going after it
        /// is gone, so they are stopped before the base teardown.
        /// </summary>
        public override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (healSndI != null)
                healSndI.Stop();
            if (whirlSndI != null)
                whirlSndI.Stop();
            for (int i = 0; i < pSpawners.Length; i++) pSpawners[i].Enabled = false;

            base.OnDestroy(worldNode);
        }

        public override IHitEffect GetHitEffect(int effectId)
        {
            // 4 is Stun
            if (effectId == 4)
                return new StunHitEffect(2000, bashEffect);
            return null;
        }

        public void NetHeal(bool enable)
        {
            if (enable)
            {
                this.healing = true;
                // The heal sound loops until NetHeal(false) stops it.
                healSndI = healSnd.Play3D(actor.Position, true);
            }
            else
            {
                this.healing = false;
                if (healSndI != null)
                    healSndI.Stop();
                healSndI = null;
                // DoUpdate no longer touches the spawners once healing is false, so they are
                // switched off here.
                for (int i = 0; i < pSpawners.Length; i++) pSpawners[i].Enabled = false;
            }
        }

        public void NetWhirlwind()
        {
            // A new whirlwind restarts the full duration. The old loop is stopped before a new one
            // starts, so only one whirlwind sound plays.
            this.whirlTimer = this.whirlDur;
            if (this.whirlSndI != null)
                this.whirlSndI.Stop();
            this.whirlSndI = this.whirlSnd.Play3D(actor.Position, true);
        }
    }

}
