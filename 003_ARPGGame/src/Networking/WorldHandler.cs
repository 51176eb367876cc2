/*
 * Applies world events received from network peers to the local world held by `EnemyHiveMind`.
 * Each handler returns at once when no base world is loaded. Most then look up the target by node
 * id, type-check it with `as`, and log to the console instead of acting when the lookup or cast
 * fails. The door and pickup handlers pick the acting player by peer id. `SyncActors` reconciles
 * enemy positions and targets from parallel arrays.
 */
using System;
using System.Collections.Generic;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using ARPGGame.ActorBehaviors;
using OpenTK;
using ARPGGame.WorldItemBehaviors;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Networking
{
    static class WorldHandler
    {
        public static void ExecuteScriptNode(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            var node = obj as BaseScriptNode;
            // Testing `obj` separately from the cast lets the log tell a missing object from one
            // of the wrong type.
            if (obj == null || node == null)
            {
                Console.WriteLine("Couldn't execute script node " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            node.OnClientExecute();
        }

        public static void ExecuteSpawnObjectScriptNode(int peerId, int id, int objectId)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            var node = obj as SpawnObject;
            if (obj == null || node == null)
            {
                Console.WriteLine("Couldn't execute script node " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            // `objectId` is forwarded unchanged to the spawn node's client-side execution.
            node.OnClientExecute(objectId);
        }

        public static void EnableScriptNode(int peerId, int id, bool enabled)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            var node = obj as BaseScriptNode;
            if (obj == null || node == null)
            {
                Console.WriteLine("Couldn't enable script node " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (node == null ? "null" : node.ToString()));
                return;
            }
            // Only the flag is set; no node logic is run here.
            node.Enabled = enabled;
        }

        public static void DoodadHit(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            var doodad = obj as WorldDoodad;
            if (obj == null || doodad == null)
            {
                Console.WriteLine("Couldn't find doodad " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (doodad == null ? "null" : doodad.ToString()));
                return;
            }
            // The hit is replayed with no attacker and zero damage.
            doodad.Hit(null, 0, null);
        }

        public static void RemoveItem(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            var item = obj as WorldItem;
            if (obj == null || item == null)
            {
                Console.WriteLine("Couldn't find item " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (item == null ? "null" : item.ToString()));
                return;
            }
            item.Destroy();
        }

        public static void SyncedPickupTaken(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            var item = obj as WorldItem;
            if (obj == null || item == null)
            {
                Console.WriteLine("Couldn't find item " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (item == null ? "null" : item.ToString()));
                return;
            }

            var b = item.Behavior as WorldItemPickupBehavior;
            if (b == null)
            {
                Console.WriteLine("Item is not a pickup " + id + ": " + item + ", " + (item.Behavior == null ? "null" : item.Behavior.ToString()));
                return;
            }

            // `Players` is indexed by peer id. When that slot is null, player 0 acts instead.
            var player = GameBase.Instance.Players[peerId];
            if (player == null)
                player = GameBase.Instance.Players[0];
            b.TryPickup(item, player);
        }

        public static void SpawnItem(int peerId, string itemName, int itemId, Vector2 pos)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            // The item type is looked up by name from the game resources and produced at `pos`.
            ItemType producer = GameBase.Instance.resources.GetItem(itemName);
            WorldObject obj = producer.Produce(pos);
            // The sender's `itemId` becomes the node id, so that later id-based messages such as
            // `RemoveItem` or `SyncedPickupTaken` can find this object through `FindObject`.
            obj.NodeId = itemId;
            EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, obj, false);
        }

        public static void OpenDoor(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var obj = EnemyHiveMind.Instance.BaseWorld.FindObject(id);
            var item = obj as WorldItem;
            if (obj == null || item == null)
            {
                Console.WriteLine("Couldn't find item " + id + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (item == null ? "null" : item.ToString()));
                return;
            }

            var b = item.Behavior as WorldItemDoorBehavior;
            if (b == null)
            {
                Console.WriteLine("Item is not a door" + id + ": " + item + ", " + (item.Behavior == null ? "null" : item.Behavior.ToString()));
                return;
            }

            // Same peer-to-player fallback as for pickups: player 0 opens the door when the peer's
            // slot is null.
            var player = GameBase.Instance.Players[peerId];
            if (player == null)
                player = GameBase.Instance.Players[0];
            b.OpenDoor(item, player);
        }

        public static void SetCheckpoint(int peerId, int id)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            // This activates the checkpoint matching `id` and deactivates every other checkpoint
            // in the world.
            WorldItemCheckpointBehavior.SetCheckpoint(id);
        }

        /// <summary>
        /// `ids`, `poss` and `target` are parallel arrays of boxed int, `Vector2` and int actor
        /// ids.
        /// </summary>
        public static void SyncActors(int peerId, object[] ids, object[] poss, object[] target)
        {
            if (EnemyHiveMind.Instance.BaseWorld == null)
                return;
            var dict = new Dictionary<int, Tuple<Vector2, WorldActor>>();
            // Only entries present in all three arrays are used. For example, lengths 5, 5 and 4
            // give 4 entries.
            int count = Math.Min(ids.Length, Math.Min(poss.Length, target.Length));
            for (int i = 0; i < count; i++)
            {
                // A repeated id overwrites its earlier entry.
                dict[(int)ids[i]] = Tuple.Create((Vector2)poss[i],
                    PlayerHandler.GetActor((int)target[i]));
            }

            // Only live actors with a `BaseEnemyBehavior` and an entry in `dict` are changed.
            EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
            {
                foreach (var obj in leaf.Items)
                {
                    var actor = obj as WorldActor;
                    if (actor == null || actor.IsDisposed)
                        continue;
                    var ai = actor.Behaviour as BaseEnemyBehavior;
                    if (ai == null)
                        continue;

                    Tuple<Vector2, WorldActor> tuple;
                    if (dict.TryGetValue(actor.NodeId, out tuple))
                    {
                        // The actor snaps only when it is more than 2 units off (squared distance
                        // above 4). An offset of (1,1) has a squared length of 2 and is kept;
                        // (3,0) gives 9 and snaps.
                        if ((actor.Position - tuple.Item1).LengthSquared > 4)
                            actor.Position = tuple.Item1;
                        // A target id that resolves to no actor is stored as -1.
                        ai.targetId = (tuple.Item2 == null) ? -1 : tuple.Item2.NodeId;
                        ai.SetTarget(tuple.Item2);
                    }
                }
            });
        }
    }
}
