/*
 * Ends a projectile when its time to live in milliseconds runs out or its remaining travel
 * distance is used up, whichever is configured; with neither configured it lives 5000 ms. It can
 * also leave trail particles at a fixed interval. Update returning true means the projectile
 * should be destroyed.
 */
using System;
using System.Text;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine;

namespace ARPGGame.Behaviors.Projectiles
{
    class NeutralBehavior : IProjectileBehavior
    {
        private int? ttl;
        private float? range;

        private Vector2? lastPos;

        private Sprite trail;
        private int trailCounter;
        private int trailTime;

        public NeutralBehavior(BehaviorData data, ResourceBank resBank)
        {
            // ttl is taken only when stored as an integer, and range only when stored as a float;
            // a range written as an integer is ignored.
            SValue ttlVal = data.Get("ttl");
            if (ttlVal.Type == SValueType.Integer)
                this.ttl = ttlVal.GetInteger();

            SValue rangeVal = data.Get("range");
            if (rangeVal.Type == SValueType.Float)
                this.range = rangeVal.GetFloat();

            if (!this.ttl.HasValue && !this.range.HasValue)
                this.ttl = 5000;

            SValue trailVal = data.Get("trail");
            if (trailVal.Type == SValueType.String)
            {
                this.trail = resBank.GetSprite(trailVal.GetString());
                // trail-spawn-time is read only when a trail sprite is set.
                this.trailTime = data.Get("trail-spawn-time").GetInteger();
            }
        }

        public virtual void Initialize(WorldProjectile projectile, WorldObject owner)
        {
        }

        public virtual bool Update(int ms, WorldProjectile projectile, Body body)
        {
            if(this.range.HasValue)
            {
                if (this.lastPos.HasValue)
                {
                    // The first update only records the position; e.g. moving 0.3 per update with
                    // range 3 ends after about 11 updates.
                    float aMoved = (this.lastPos.Value - projectile.Position).Length;
                    this.range -= aMoved;
                }
                this.lastPos = projectile.Position;

                if (this.range <= 0.0f)
                    return true;
            }

            if(this.ttl.HasValue)
            {
                this.ttl -= ms;
                if (this.ttl <= 0)
                    return true;
            }

            if(this.trail != null)
            {
                this.trailCounter -= ms;
                // trailCounter starts at 0, so the first update spawns a particle; adding
                // trailTime keeps the cadence even when a frame overshoots.
                if(this.trailCounter <= 0)
                {
                    this.trailCounter += this.trailTime;
                    ParticleSystem.Instance.SpawnParticles(projectile.Position, trail, Vector2.Zero, 1, 1, 0, 0, 25, 0);
                }
            }

            return false;
        }

        public virtual void OnDestroy(WorldNodeLeaf worldNode)
        {
        }
    }
}
