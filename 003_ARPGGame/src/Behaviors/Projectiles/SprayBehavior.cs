/*
 * A projectile behaviour that emits small particle bursts along the projectile's direction at
 * random intervals for a configured time window, then defers to the base update.
 */
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;
using System;

namespace ARPGGame.Behaviors.Projectiles
{
    class SprayBehavior : NeutralBehavior
    {
        private Sprite particle;
        private int particleCounter;
        private int time;
        private int spawnTimeLimit;

        public SprayBehavior(BehaviorData data, ResourceBank resBank)
            : base(data, resBank)
        {
            particle = resBank.GetSprite(data.Get("particle").GetString());
            // The window length in milliseconds, read from "spawn-time-limit".
            spawnTimeLimit = data.Get("spawn-time-limit").GetInteger();
        }

        public override bool Update(int ms, WorldProjectile projectile, FarseerPhysics.Dynamics.Body body)
        {
            particleCounter -= ms;
            if (particleCounter <= 0 && time < spawnTimeLimit)
            {
                // Both counters start at 0, so the first update emits at once. The next gap is 25
                // plus Next(50), between 25 and 74 ms. Because time grows after the check, one
                // more burst can occur on the frame that crosses the limit.
                particleCounter += 25 + EnemyHiveMind.Random.Next(50);
                ParticleSystem.Instance.SpawnParticles(projectile.Position,
                                                         particle, projectile.Direction, 2,
                                                         3, 1f, 0.2f, 100, time);
            }
            time += ms;
            return base.Update(ms, projectile, body);
        }
    }
}
