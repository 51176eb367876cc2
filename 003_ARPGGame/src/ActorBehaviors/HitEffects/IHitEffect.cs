/*
 * Declares an effect attached to a WorldActor. It exposes colour, speed and stun modifiers and an
 * id, is advanced by Update with an int ms value and the actor, and has Add and Remove hooks for
 * that actor.
 */
using TiltedEngine.WorldObjects;
using System.Drawing;

namespace ARPGGame.ActorBehaviors.HitEffects
{
    public interface IHitEffect
    {
        Color ColorModifier { get; }
        float SpeedModifier { get; }
        bool Stunned { get; }
        int EffectId { get; }

        bool Update(int ms, WorldActor worldActor);
        void Add(WorldActor actor);
        void Remove(WorldActor actor);
    }
}
