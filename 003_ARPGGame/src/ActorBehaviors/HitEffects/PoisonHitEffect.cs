/*
 * Poisons an actor and slows it to 0.75 speed, dealing half the given damage every 500 ms until
 * its time runs out. Update is called each frame with the elapsed milliseconds and returns false
 * when the effect has expired. A warlock owner gets OnKill whenever Hit returns true.
 */
using TiltedEngine;
using OpenTK;
using TiltedEngine.WorldObjects;
using System.Drawing;
using ARPGGame.ActorBehaviors.Players.Warlock;

namespace ARPGGame.ActorBehaviors.HitEffects
{
    public class PoisonHitEffect : IHitEffect
    {
        private WorldActor owner;
        private int ttl;
        private int dmgCounter;
        private int dmg;
        private int particleCounter;
        private Sprite particle;

        public Color ColorModifier { get { return Color.ForestGreen; } }
        public float SpeedModifier { get { return 0.75f; } }
        public bool Stunned { get { return false; } }
        public int EffectId { get { return 5; } }

        public PoisonHitEffect(WorldActor owner, int time, int damage, Sprite particle)
        {
            this.owner = owner;
            this.ttl = time;
            // Integer halving turns damage 1 into 0, which the dmg > 0 check then skips. With
            // damage 10 and time 3000 at steady frames, ticks of 5 land at 500 through 3000 ms,
            // six in all.
            this.dmg = damage / 2;
            this.dmgCounter = 500;
            this.particle = particle;
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            this.particleCounter -= ms;
            if (particleCounter <= 0)
            {
                particleCounter += 100;
                ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, particle, new Vector2(0f, -0.5f), 0f, 0.1f, 75, 75, 25);
            }

            this.dmgCounter -= ms;
            if (dmgCounter <= 0)
            {
                // Only one tick happens per Update, even after a long frame.
                this.dmgCounter += 500;
                if (this.dmg > 0 && worldActor.Hit(owner, this.dmg, null))
                {
                    if (owner != null)
                    {
                        PlayerWarlockActorBehavior behav = owner.Behaviour as PlayerWarlockActorBehavior;
                        if (behav != null)
                            behav.OnKill();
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
