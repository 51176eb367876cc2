/*
 * Gives a player one extra life on pickup and returns true, leaving construction entirely to the
 * WorldItemPickupBehavior base.
 */
using TiltedEngine;
using TiltedEngine.WorldObjects;
using System.Windows.Forms;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemLifeBehavior : WorldItemPickupBehavior
    {
        public WorldItemLifeBehavior(BehaviorData param, ResourceBank resBank) : base(param, resBank) { }

        protected override bool DoPickup(PlayerInfo plr)
        {
            plr.Lives += 1;
            return true;
        }
    }
}
