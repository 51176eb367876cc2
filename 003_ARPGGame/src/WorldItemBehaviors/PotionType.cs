/*
 * Names potion kinds, with None listed first so it is the default value 0.
 */
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects;
using TiltedEngine;
using OpenTK;

namespace ARPGGame.WorldItemBehaviors
{
    public enum PotionType
    {
        None,

        Immortality,
        Rejuvenation,
        Damage
    }
}
