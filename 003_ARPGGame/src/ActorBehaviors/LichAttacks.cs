/*
 * Internal enum, so it is visible only inside this assembly, naming four attack kinds: nova,
 * seeker, summon and healing.
 */
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine;
using Color = System.Drawing.Color;

namespace ARPGGame.ActorBehaviors
{
    enum LichAttacks
    {
        NOVA,
        SEEKER,
        SUMMON,
        HEALING
    }
}
