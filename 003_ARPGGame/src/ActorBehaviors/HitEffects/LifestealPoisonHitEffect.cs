/*
 * Poisons an actor: about once a second it deals fixed damage, sends a particle from the victim
 * toward the owner, and heals the owner by a fixed amount when the owner is a living player.
 * Update runs each frame with the elapsed milliseconds and returns false once the effect has
 * expired. A single random offset shifts both the first tick and the expiry.
 */
using System;
using ARPGGame.ActorBehaviors.Players;
using ARPGGame.ActorBehaviors.Players.Warlock;
using OpenTK;
using System.Drawing;
using TiltedEngine;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.HitEffects
{
    public class LifestealPoisonHitEffect : IHitEffect
    {
        private WorldActor owner;
        private int ttl;
        private int dmgCounter;
        private int dmg;
        private int steal;
        private int particleCounter;
        private Sprite particle;

        public Color ColorModifier { get { return Color.LimeGreen; } }
        public float SpeedModifier { get { return 1f; } }
        public bool Stunned { get { return false; } }
        public int EffectId { get { return 6; } }

        public LifestealPoisonHitEffect(WorldActor owner, int time, int damage, int lifesteal, Sprite particle)
        {
            this.owner = owner;
            // Next(-200, 350) yields -200 to 349. With time 5000 and offset 100, the first tick
            // comes at 1100 ms and the effect ends at 5100 ms.
            int offset = EnemyHiveMind.Random.Next(-200, 350);
            this.ttl = time + offset;
            this.dmg = damage;
            this.steal = lifesteal;
            this.dmgCounter = 1000 + offset;
            this.particle = particle;
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            this.particleCounter -= ms;
            if (particleCounter <= 0)
            {
                // Adding the period keeps any leftover time, so spawns hold a 100 ms cadence. The
                // counter starts at 0, so the first Update spawns at once.
                particleCounter += 100;
                ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, particle, Vector2.Zero, 0f, 0f, 75, 75, 25);
            }

            this.dmgCounter -= ms;
            if (dmgCounter <= 0)
            {
                this.dmgCounter += 1000;
                if (this.dmg > 0 && worldActor.Hit(owner, this.dmg, null))
                {
                    if (owner != null)
                    {
                        PlayerWarlockActorBehavior behav = owner.Behaviour as PlayerWarlockActorBehavior;
                        if (behav != null)
                            behav.OnKill();
                    }
                }
                if (owner != null)
                {
                    Vector2 dist = owner.Position - worldActor.Position;
                    float mag = dist.Length;
                    dist /= mag;
                    ParticleSystem.Instance.SpawnParticles(worldActor.Position, particle, dist, 1, 1, mag, 0f, 25, 0);

                    // Healing runs on every tick while the owner exists, whether or not damage was
                    // dealt.
                    if (steal > 0)
                    {
                        PlayerActorBehavior behav = owner.Behaviour as PlayerActorBehavior;
                        if (behav != null && !behav.PlayerInfo.Dead)
                        {
                            behav.PlayerInfo.ChangeHealth(this.steal);
                            // The heal text appears 0.9 above the owner, with a random horizontal
                            // jitter of up to 0.25 either way.
                            WorldDrawer.AddHitText(owner.Position + new Vector2((float)(EnemyHiveMind.Random.NextDouble() - 0.5) * 0.5f, -0.9f), this.steal.ToString(), HitTextType.PlayerHealed);
                        }
                    }
                }
            }

            this.ttl -= ms;
            return this.ttl > 0;
        }

        public void Add(WorldActor actor) { }
        public void Remove(WorldActor actor) { }
    }
}
