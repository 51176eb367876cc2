/*
 * A pickup that gives a player a potion, with the type read from the item's "type" parameter. A
 * player can hold only one potion.
 */
using TiltedEngine;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    public class WorldItemPotionBehavior : WorldItemPickupBehavior
    {
        private readonly PotionType type;

        public WorldItemPotionBehavior(BehaviorData param, ResourceBank resBank)
            : base(param, resBank)
        {
            // Any unrecognised name gives PotionType.None.
            switch (param.Get("type").GetString())
            {
                case "immortality":
                    type = PotionType.Immortality;
                    break;
                case "rejuv":
                    type = PotionType.Rejuvenation;
                    break;
                case "damage":
                    type = PotionType.Damage;
                    break;
                default:
                    type = PotionType.None;
                    break;
            }
        }

        /// <summary>
        /// Refuses the pickup, leaving the player's potion unchanged, if the player already holds
        /// one. A None-type item is accepted but leaves the slot empty.
        /// </summary>
        protected override bool DoPickup(PlayerInfo plr)
        {
            if (plr.Potion != PotionType.None)
                return false;

            plr.Potion = type;
            return true;
        }
    }
}
