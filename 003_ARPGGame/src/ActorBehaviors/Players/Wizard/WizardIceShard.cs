/*
 * Flies a projectile from its spawn point and marks it finished once it has travelled farther than
 * its range, dropping a trail particle about every 50 ms. Each Update looks at the object held in
 * Finished. A non-actor gets a plain hit. An enemy that accepts hit effects gets a frost hit.
 * lastHit stops the same object being hit on consecutive updates. Husk instances skip hits
 * entirely. Finished stays set only for doodads; anything else is cleared so the shard can keep
 * going. On destroy it spawns a particle burst and plays the hit sound.
 */
using ARPGGame.ActorBehaviors;
using ARPGGame.ActorBehaviors.HitEffects;
using ARPGGame.ActorBehaviors.Players;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.Players.Wizard
{
    public class WizardIceShard : WorldProjectile
    {
        private Vector2 startPos;
        private float range;
        private Sprite particle;
        private int particleCounter;
        private Sound hitSnd;
        private WorldActor owner;

        private bool husk;
        private WorldObject lastHit;

        public override Light Light
        {
            get { return null; }
        }

        public WizardIceShard(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites, Sprite particle, float range, float speed, WorldActor owner, float collisionSize, Sound hitSnd)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, null, null, null)
        {
            this.owner = owner;
            this.range = range;
            // Origin kept for the range check in Update.
            this.startPos = new Vector2(pos.X, pos.Y);
            this.Position = pos;
            this.particle = particle;
            // The first trail particle appears after 50 ms.
            this.particleCounter = 50;
            this.hitSnd = hitSnd;
            this.husk = husk;
        }
        
        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            base.OnDestroy(worldNode);

            ParticleSystem.Instance.SpawnParticleSpawner(Position, 0.5f, particle, Vector2.Zero, 1f, 0.3f, 75, 10, 25, null);
            
            hitSnd.Play3D(Position, false, -1f);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            particleCounter -= ms;
            if (particleCounter <= 0)
            {
                // Adding 50 rather than resetting keeps the overshoot: at 10 with ms 16 it goes to
                // -6, then to 44.
                particleCounter += 50;

                ParticleSystem.Instance.SpawnParticles(Position, particle, Vector2.Zero, 1, 1, 0.4f, 0f, 25, 0);
            }

            if (Finished != null)
            {
                // Comparing with lastHit stops repeated hits while the shard stays over the same
                // target across updates.
                if (Finished != lastHit && !husk)
                {
                    WorldActor hitActor = Finished as WorldActor;
                    if (hitActor == null)
                    {
                        // Non-actors get a hit with 0 and no effect.
                        Finished.Hit(owner, 0, null);
                    }
                    else
                    {
                        BaseEnemyBehavior baseEnemyBehavior = hitActor.Behaviour as BaseEnemyBehavior;
                        // Actors whose behaviour is not a BaseEnemyBehavior, or that ignore hit
                        // effects, are not hit at all.
                        if (baseEnemyBehavior != null && !baseEnemyBehavior.IgnoreHitEffects)
                        {
                            Finished.Hit(owner, 0, new FrostHitEffect(5000, 0.33f, particle));
                        }
                    }
                }

                lastHit = Finished;
                // Only doodads keep Finished set; for other targets it is cleared.
                if (!(Finished is WorldDoodad))
                    Finished = null;
            }
            
            // Squared lengths avoid a square root: a range of 10 compares against 100.
            if ((Position - startPos).LengthSquared > range * range)
                Finished = this;

            return base.Update(ms, worldNode);
        }
    }
}
