/*
 * A wizard's spray projectile that shows only as particles and travels until it passes its range
 * or its time to live runs out. On real, non-husk instances it applies its damage and combust
 * effect to whatever it hits, and it credits a combo kill when that hit lands on an actor.
 */
using System;
using TiltedEngine;
using OpenTK;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.Players.Wizard
{
    public class WizardSpray : WorldProjectile
    {
        private Light light;
        private Vector2 startPos;
        private float range;
        private Sprite particle;
        private int particleCounter;
        private WorldActor owner;
        private int time;
        private int damage;
        private bool husk;

        public override Light Light
        {
            get { return light; }
        }

        /// <summary>
        /// The spray has no sprite of its own, only its particles show. A real spray burns when the
        /// wizard has combust; the husks show the burn when UnitDamagedWithHitEffect arrives.
        /// </summary>
        public WizardSpray(bool husk, Vector2 pos, Sprite particle, int damage, float range, float speed, WorldActor owner, float collisionSize, Light light)
            : base(husk, new Sprite[1], new Sprite[1], damage, speed, owner, collisionSize, null, null, light)
        {
            this.husk = husk;
            this.Position = pos;
            this.startPos = pos;
            this.particle = particle;
            this.damage = damage;
            this.range = range;
            this.owner = owner;
            this.light = light;
            if (!husk)
                this.HitEffect = ((PlayerWizardActorBehavior)owner.Behaviour).GetCombustEffect();
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);
            Finished = null;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            particleCounter -= ms;
            if (particleCounter <= 0 && time < 150)
            {
                // Particles appear every 25 to 74 ms, and only during the first 150 ms of flight.
                particleCounter += 25 + EnemyHiveMind.Random.Next(50);
                ParticleSystem.Instance.SpawnParticles(Position, particle, Direction, 2, 3, 1.0f, 0.2f, 100, time);
            }
            // Comparing squared lengths avoids a square root; setting Finished to itself marks the
            // end without a hit target.
            if ((Position - startPos).LengthSquared > range * range)
            {
                Finished = this;
            }

            // Finished holding another object means a collision; husks skip this, so only the real
            // spray deals damage.
            if (!husk && Finished != null && Finished != this && Finished.Hit(owner, damage, HitEffect))
            {
                if (Finished is WorldActor)
                {
                    ((PlayerActorBehavior)owner.Behaviour).ComboKill();
                }
            }
            time += ms;

            ttl -= ms;
            // Returning true ends the projectile on a hit, on leaving range, or when ttl reaches
            // zero.
            return Finished != null || ttl <= 0;
        }
    }
}
