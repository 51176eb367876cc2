/*
 * Names the kinds of hit effect, with None listed first so it is the enum's default value 0.
 */
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.HitEffects
{
    public enum HitEffects
    {
        None,

        Burn,
        Frost,
        Snare,
        Stun,
        Poison,
        LifestealPoison
    }
}
