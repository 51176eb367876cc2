/*
 * When a player picks up this item, the player's collectable count goes up by one and the pickup
 * always succeeds.
 */
using TiltedEngine;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemCollectableBehavior : WorldItemPickupBehavior
    {
        public WorldItemCollectableBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
        }

        protected override bool DoPickup(PlayerInfo plr)
        {
            plr.Collectables++;
            return true;
        }
    }
}
