/*
 * Freezes an actor for a set number of milliseconds. Add places a copy of the given sprite as a
 * world effect at the actor's position for that long. Each Update counts the timer down and keeps
 * the actor's physics body static. Remove lets the body move again and stops the visual. Update
 * returning false is the signal that the stun has run out.
 */
namespace ARPGGame.ActorBehaviors.HitEffects
{
    using System.Drawing;
    using OpenTK;
    using TiltedEngine;
    using TiltedEngine.WorldObjects;

    public class StunHitEffect : IHitEffect
    {
        int ttl;
        Sprite effect;
        WorldEffect worldEffect;

        public Color ColorModifier { get { return Color.White; } }

        public float SpeedModifier { get { return 0; } }

        public bool Stunned { get { return true; } }

        public int EffectId { get { return 4; } }

        public StunHitEffect(int time, Sprite effect)
        {
            ttl = time;
            this.effect = effect;
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            ttl -= ms;
            // The body is pinned again on every tick rather than once, so it is static again on
            // the next tick even if something else clears the flag meanwhile.
            worldActor.PhysicsBody.IsStatic = true;
            return ttl > 0;
        }

        public void Add(WorldActor actor)
        {
            Vector2 worldEffectPos = actor.Position + new Vector2(0, 0.01f);
            worldEffect = new WorldEffect(worldEffectPos, this.effect.Copy(), actor.Layer);
            worldEffect.SetPlaytime(ttl);
            EnemyHiveMind.Instance.BaseWorld.Place(worldEffectPos.X, worldEffectPos.Y, worldEffect, false);
        }

        public void Remove(WorldActor actor)
        {
            actor.PhysicsBody.IsStatic = false;

            if (worldEffect != null)
                worldEffect.Stop();
        }
    }
}
