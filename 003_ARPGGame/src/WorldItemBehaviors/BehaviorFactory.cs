/*
 * Builds behavior objects from a string id and a BehaviorData parameter set, for items, actors and
 * projectiles. Each of the three Produce methods first sets a variant on param from
 * GameBase.Instance.tweakData.Difficulty ("easy", "medium" or "hard"). It then picks a concrete
 * class by id and passes along the ResourceBank field. Item behaviors split on Network.IsClient:
 * clients get husk classes for doors and for key, money, life and collectable pickups, while the
 * other branch builds the full behaviors for those ids. Unknown item and actor ids fall back to a
 * neutral or passive behavior; unknown projectile ids return null.
 */
using System;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Networking;
using ARPGGame.Behaviors.Projectiles;
using ARPGGame.ActorBehaviors;

namespace ARPGGame.WorldItemBehaviors
{
    public class BehaviorFactory : IWorldObjectBehaviorFactory
    {
        /// <summary>
        /// This field is handed as-is to every concrete behavior built here except the neutral and
        /// passive fallbacks, and nothing here checks it for null.
        /// </summary>
        public ResourceBank ResourceBank;

        public IWorldItemBehavior ProduceItemBehavior(String id, BehaviorData param)
        {
            // The variant is set first, so the constructor below receives param already switched
            // to the current difficulty. A Difficulty value outside the three cases leaves
            // whatever variant param already had.
            switch (GameBase.Instance.tweakData.Difficulty)
            {
                case Difficulty.EASY:
                    param.SetVariant("easy");
                    break;
                case Difficulty.MEDIUM:
                    param.SetVariant("medium");
                    break;
                case Difficulty.HARD:
                    param.SetVariant("hard");
                    break;
            }

            // On the client, door and the four pickup ids map to husk classes. Checkpoint, bomb,
            // breakable, potion, food and mana use the same classes as the other branch.
            if (Network.IsClient)
            {
                switch (id)
                {
                    case "checkpoint":
                        return new WorldItemCheckpointBehavior(param, ResourceBank);
                    case "bomb":
                        return new WorldItemBombBehavior(param, ResourceBank);
                    case "door":
                        return new WorldItemDoorHuskBehavior(param, ResourceBank);
                    // Key, money, life and collectable fall through to one shared husk class, so
                    // the client does not tell them apart here.
                    case "key":
                    case "money":
                    case "life":
                    case "collectable":
                        return new WorldItemPickupHuskBehavior(param, ResourceBank);
                    case "breakable":
                        return new WorldItemBreakableBehavior(param, ResourceBank);
                    case "potion":
                        return new WorldItemPotionBehavior(param, ResourceBank);
                    case "food":
                        return new WorldItemFoodBehavior(param, ResourceBank);
                    case "mana":
                        return new WorldItemManaBehavior(param, ResourceBank);
                    default:
                        // Unknown ids get a neutral behavior which, unlike the others, receives
                        // the id and no ResourceBank.
                        return new WorldItemNeutralBehavior(id, param);
                }
            }
            else
            {
                switch (id)
                {
                    case "checkpoint":
                        return new WorldItemCheckpointBehavior(param, ResourceBank);
                    case "bomb":
                        return new WorldItemBombBehavior(param, ResourceBank);
                    case "breakable":
                        return new WorldItemBreakableBehavior(param, ResourceBank);
                    case "key":
                        return new WorldItemKeyBehavior(param, ResourceBank);
                    case "door":
                        return new WorldItemDoorBehavior(param, ResourceBank);
                    case "food":
                        return new WorldItemFoodBehavior(param, ResourceBank);
                    case "mana":
                        return new WorldItemManaBehavior(param, ResourceBank);
                    case "potion":
                        return new WorldItemPotionBehavior(param, ResourceBank);
                    case "money":
                        return new WorldItemMoneyBehavior(param, ResourceBank);
                    case "life":
                        return new WorldItemLifeBehavior(param, ResourceBank);
                    case "collectable":
                        return new WorldItemCollectableBehavior(param, ResourceBank);
                    default:
                        return new WorldItemNeutralBehavior(id, param);
                }
            }
        }

        public IActorBehaviour ProduceActorBehavior(string id, BehaviorData param)
        {
            // This is the same difficulty-to-variant step as in ProduceItemBehavior, and it runs
            // for every actor id, including ones that end in the passive default.
            switch (GameBase.Instance.tweakData.Difficulty)
            {
                case Difficulty.EASY:
                    param.SetVariant("easy");
                    break;
                case Difficulty.MEDIUM:
                    param.SetVariant("medium");
                    break;
                case Difficulty.HARD:
                    param.SetVariant("hard");
                    break;
            }

            // Ids are matched exactly and case-sensitively; for example, "Melee" or "tower_nova"
            // would not match and falls to the default.
            switch (id)
            {
                case "melee":
                    return new MeleeActorBehavior(param, ResourceBank);
                case "ranged":
                    return new RangedActorBehavior(param, ResourceBank);
                case "spawner":
                    return new SpawnerActorBehavior(param, ResourceBank);
                case "bomb":
                    return new BombActorBehavior(param, ResourceBank);
                case "tower-nova":
                    return new TowerNovaActorBehavior(param, ResourceBank);
                case "tower-tracking":
                    return new TowerTrackingActorBehavior(param, ResourceBank);
                case "tower-flower":
                    return new TowerFlowerActorBehavior(param, ResourceBank);
                case "caster":
                    return new CasterActorBehavior(param, ResourceBank);
                case "boss-maggot":
                    return new BossMaggotActorBehavior(param, ResourceBank);
                case "boss-knight":
                    return new BossKnightActorBehavior(param, ResourceBank);
                default:
                    // Unrecognised actor ids yield a PassiveActorBehaviour built with 1, without
                    // param or ResourceBank.
                    return new PassiveActorBehaviour(1);
            }
        }

        public IProjectileBehavior ProduceProjectileBehavior(String id, BehaviorData param)
        {
            switch (GameBase.Instance.tweakData.Difficulty)
            {
                case Difficulty.EASY:
                    param.SetVariant("easy");
                    break;
                case Difficulty.MEDIUM:
                    param.SetVariant("medium");
                    break;
                case Difficulty.HARD:
                    param.SetVariant("hard");
                    break;
            }

            // Only three projectile ids are known here, and unlike the other two methods this
            // switch has no default case.
            switch (id)
            {
                case "spray":
                    return new SprayBehavior(param, ResourceBank);
                case "seeker":
                    return new SeekerBehavior(param, ResourceBank);
                case "neutral":
                    return new NeutralBehavior(param, ResourceBank);
            }
            // Callers get null for any other id; nothing is thrown.
            return null;
        }
    }
}
