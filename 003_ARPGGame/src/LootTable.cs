/*
 * Picks weighted random loot from a flat data array of alternating chance and item-name pairs. The
 * constructor leaves out food or life pickups that the current game modifiers disable, and takes
 * their weight off a pool that starts at 1000. It then sorts the remaining entries by descending
 * weight. SpawnLoot rolls within that pool and walks the list subtracting weights. It places and
 * broadcasts the first item whose weight takes the roll below zero. If the kept weights sum to
 * less than the pool, some rolls spawn nothing.
 */
namespace ARPGGame
{
    using System.Collections.Generic;
    using System.Text;
    using OpenTK;
    using TiltedEngine;
    using TiltedEngine.Networking;
    using TiltedEngine.WorldObjects.WorldObjectProducers;

    class LootTable
    {
        List<System.Tuple<int, ItemType>> items;
        int totChance;

        public LootTable(SValue[] data, ResourceBank resBank)
        {
            totChance = 1000;
            items = new List<System.Tuple<int, ItemType>>();
            // Entries come in pairs (chance at i, item name at i + 1), so the array length must be
            // even.
            for (int i = 0; i < data.Length; i += 2)
            {
                ItemType item = resBank.GetItem(data[i + 1].GetString());
                string behavior = item.BehaviorId;
                if ((GameBase.Instance.GameModifiers.NoHpPickups && behavior == "food")
                    || (GameBase.Instance.GameModifiers.OneHealth && behavior == "food")
                    || (GameBase.Instance.GameModifiers.InfiniteLives && behavior == "life")
                    || (GameBase.Instance.GameModifiers.NoLives && behavior == "life"))
                {
                    totChance -= data[i].GetInteger();
                    continue; // Don't spawn these pickups
                }

                items.Add(System.Tuple.Create(data[i].GetInteger(), item));
            }
            items.Sort((System.Tuple<int, ItemType> firstPair, System.Tuple<int, ItemType> secondPair) => { return secondPair.Item1.CompareTo(firstPair.Item1); });
        }

        public void SpawnLoot(TiltedEngine.WorldNode worldNode, Vector2 pos)
        {
            // Example: weights 600 and 300 in a pool of 1000. A roll of 650 gives 650 - 600 = 50,
            // which is not below zero, so the loop moves on; 50 - 300 = -250 spawns the second
            // item. Rolls from 900 to 999 spawn nothing.
            int chance = EnemyHiveMind.Random.Next(totChance);
            foreach (var tup in items)
            {
                chance -= tup.Item1;
                if (chance >= 0)
                    continue;

                var obj = tup.Item2.Produce(pos);
                worldNode.Place(pos.X, pos.Y, obj, false);

                Network.SendToAll("SpawnItem", tup.Item2.Name, obj.NodeId, pos);
                return;
            }
        }
    }
}
