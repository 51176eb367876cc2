/*
 * A piercing projectile that applies a lifesteal poison hit effect to each object it touches and
 * ends once it is farther than its range from where it started.
 */
using TiltedEngine.Audio;
using OpenTK;
using TiltedEngine;
using ARPGGame.ActorBehaviors.HitEffects;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.Players.Warlock
{
    public class WarlockLifestealShard : WorldProjectile
    {
        private WorldActor owner;
        private Vector2 startPos;
        private float range;
        private Sprite particle;
        private Sound hitSnd;
        private bool husk;
        private int duration;
        private int dmg, steal;
        private WorldObject lastHit;

        public override int Layer { get { return 120; } }
        public override Light Light { get { return null; } }

        public WarlockLifestealShard(bool husk, Vector2 pos, Sprite[] sprites, Sprite[] destroySprites, Sprite particle, float range, float speed, WorldActor owner, float collisionSize, Sound hitSnd, int duration, int dmg, int steal)
            : base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, null, null, null)
        {
            this.duration = duration;
            this.dmg = dmg;
            this.steal = steal;
            this.owner = owner;
            this.range = range;
            this.particle = particle;
            this.startPos = new Vector2(pos.X, pos.Y);
            this.Position = pos;
            this.hitSnd = hitSnd;
            this.husk = husk;
        }

        /// <summary>
        /// Finished holds the object just struck. It is handled and cleared so the shard keeps
        /// flying, and lastHit skips the same object on consecutive contacts. Husk shards never
        /// call Hit. A successful hit on a WorldActor calls ComboKill, which needs the owner's
        /// behaviour to be a PlayerActorBehavior.
        /// </summary>
        public override bool Update(int ms, TiltedEngine.WorldNodeLeaf worldNode)
        {
            if (Finished != null)
            {
                if (Finished != lastHit && !husk && Finished.Hit(owner, 0, new LifestealPoisonHitEffect(owner, duration, dmg, steal, particle)))
                    if (Finished is WorldActor)
                        ((PlayerActorBehavior)owner.Behaviour).ComboKill();
                lastHit = Finished;
                Finished = null;
            }
            // Marks itself finished past its range: with range 5, once the squared distance
            // exceeds 25.
            if ((Position - startPos).LengthSquared > range * range)
                Finished = this;

            return base.Update(ms, worldNode);
        }
    }
}
