/*
 * A door that blocks actors until a player holding a key of its type touches it. Opening consumes
 * one key. It also removes the door and, recursively, every door of the same type whose inflated
 * bounds overlap one already removed. Each removed door is broadcast over the network and flagged
 * consumed so it ignores later collisions.
 */
using System.Collections.Generic;
using System.Drawing;
using ARPGGame.ActorBehaviors.Players;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemDoorBehavior : IWorldItemBehavior
    {
        private bool consumed;
        private int type;
        private Sound openDoorSnd, noKeySnd;
        /// <summary>
        /// Static and rebuilt on each OpenDoor, so it only lives for one opening.
        /// </summary>
        private static List<DoorPair> doorList;

        public int Layer { get { return 20; } }
        public bool IsWalkable { get { return false; } }
        public bool CollisionResponse { get { return true; } }

        public WorldItemDoorBehavior(BehaviorData p, ResourceBank resBank)
        {
            consumed = false;
            type = p.Get("type").GetInteger();
            openDoorSnd = resBank.GetSound(p.Get("open-snd").GetString());
            noKeySnd = resBank.GetSound(p.Get("no-key-snd").GetString());
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            // Once consumed, the door returns false for every collision.
            if (consumed)
                return false;

            PlayerActorBehavior playerBehavior = actor.Behaviour as PlayerActorBehavior;
            // Non-player actors get true with no sound.
            if (playerBehavior == null)
                return true;

            if (playerBehavior.PlayerInfo.HasKey(type))
            {
                openDoorSnd.Play3D(actor.Position, false, -1);
                // The collision returns false even if ConsumeKey fails inside OpenDoor.
                OpenDoor(worldItem, playerBehavior.PlayerInfo);
                return false;
            }
            else
            {
                noKeySnd.Play3D(actor.Position, false, -1);
            }

            return true;
        }

        public void OpenDoor(WorldItem item, PlayerInfo plr)
        {
            if (consumed)
                return;

            if (!plr.ConsumeKey(type))
                return;

            doorList = new List<DoorPair>();
            // Scans every leaf of the world for doors of this type through AddDoor.
            EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs(AddDoor);

            TouchDoors(doorList, new DoorPair(true, item));
        }

        private void AddDoor(WorldNodeLeaf leaf)
        {
            foreach (WorldObject obj in leaf.Items)
            {
                WorldItem item = obj as WorldItem;
                if (item != null)
                {
                    WorldItemDoorBehavior behavior = item.Behavior as WorldItemDoorBehavior;
                    if (behavior != null && behavior.type == this.type)
                    {
                        doorList.Add(new DoorPair(false, item));
                    }
                }
            }
        }

        /// <summary>
        /// Flood fill by recursion: each door is marked Touched before its neighbours are visited,
        /// and recursion depth grows with the length of the chain.
        /// </summary>
        static void TouchDoors(List<DoorPair> doorList, DoorPair doorEntry)
        {
            // Other peers are told to remove the door by its NodeId.
            Network.SendToAll("RemoveItem", doorEntry.Door.NodeId);

            doorEntry.Touched = true;
            doorEntry.Door.Destroy();
            ((WorldItemDoorBehavior)doorEntry.Door.Behavior).consumed = true;
            RectangleF dBounds = new RectangleF(doorEntry.Door.Position.X - doorEntry.Door.Size.X,
                                                doorEntry.Door.Position.Y - doorEntry.Door.Size.Y,
                                                doorEntry.Door.Size.Width,
                                                doorEntry.Door.Size.Height);
            float inf = 0.125f;
            // Grows each side by 0.125, so the width grows by 0.25 and doors that only share an
            // edge still intersect.
            dBounds.Inflate(inf, inf);

            foreach (DoorPair pair in doorList)
            {
                if (!pair.Touched)
                {
                    RectangleF pairBounds = new RectangleF(pair.Door.Position.X - pair.Door.Size.X,
                                                           pair.Door.Position.Y - pair.Door.Size.Y,
                                                           pair.Door.Size.Width,
                                                           pair.Door.Size.Height);
                    if (dBounds.IntersectsWith(pairBounds))
                        TouchDoors(doorList, pair);
                }
            }
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {
        }

        public bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg)
        {
            return false;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {
        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            return false;
        }
    }

    /// <summary>
    /// Pairs a door with a visited flag for TouchDoors.
    /// </summary>
    class DoorPair
    {
        public bool Touched;
        public WorldItem Door;

        public DoorPair(bool touched, WorldItem door)
        {
            Touched = touched;
            Door = door;
        }
    }
}
