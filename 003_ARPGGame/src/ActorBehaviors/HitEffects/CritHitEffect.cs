/*
 * Marks a hit as critical by storing a damage multiplier. Otherwise it leaves the actor as it is:
 * white tint, unchanged speed, no stun and effect id 0. Update returns false and attaching or
 * detaching it does nothing.
 */
using System.Drawing;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.HitEffects
{
    public class CritHitEffect : IHitEffect
    {
        /// <summary>
        /// Whatever value the caller passes in; nothing in this class reads it.
        /// </summary>
        public float Multiplier;

        public CritHitEffect(float multiplier)
        {
            Multiplier = multiplier;
        }

        #region IHitEffect Members

        public Color ColorModifier
        {
            get { return Color.White; }
        }

        public float SpeedModifier
        {
            get { return 1; }
        }

        public bool Stunned
        {
            get { return false; }
        }

        public int EffectId
        {
            get { return 0; }
        }

        public bool Update(int ms, WorldActor worldActor)
        {
            return false;
        }

        public void Add(WorldActor actor)
        {
        }

        public void Remove(WorldActor actor)
        {
        }

        #endregion
    }
}
