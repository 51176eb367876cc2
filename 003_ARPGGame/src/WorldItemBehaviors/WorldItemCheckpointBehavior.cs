/*
 * Checkpoint behaviour for world items. When a player actor touches an inactive checkpoint on a
 * non-client, `SetCheckpoint` runs locally and the id is sent to all peers, who call the same
 * static method. Activation plays a sound, shows a HUD announcement, moves the spawn position,
 * saves on the non-client and swaps in the active sprite. Every other checkpoint is deactivated
 * and restores its stored sprite.
 */
using System.Text;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using OpenTK;
using TiltedEngine;
using ARPGGame.Menus;
using TiltedEngine.Networking;
using TiltedEngine.Audio;
using ARPGGame.ActorBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using ARPGGame.GUI;

namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemCheckpointBehavior : TiltedEngine.WorldObjects.WorldItemBehaviors.IWorldItemBehavior
    {
        Sound sound;
        Sprite inactiveSpr, activeSpr;
        bool active;

        public int Layer { get { return 0; } }
        public bool IsWalkable { get { return true; } }
        public bool CollisionResponse { get { return true; } }

        /// <summary>
        /// The inactive sprite is not loaded here; it is captured from the item when it is first
        /// activated.
        /// </summary>
        public WorldItemCheckpointBehavior(BehaviorData param, ResourceBank resBank)
        {
            sound = resBank.GetSound(param.Get("snd").GetString());
            activeSpr = resBank.GetSprite(param.Get("active-sprite").GetString());
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            // Clients never trigger checkpoints themselves; they wait for the `SetCheckpoint`
            // message.
            if (Network.IsClient)
                return false;
            if (active)
                return false;
            if (actor.Category != ActorCategory.Player)
                return false;

            SetCheckpoint(worldItem.NodeId);
            Network.SendToAll("SetCheckpoint", worldItem.NodeId);
            // Returns false on every path.
            return false;
        }

        void Activate(WorldItem item)
        {
            if (active)
                return;

            sound.Play3D(item.Position, false, -1);
            var hud = GameBase.Instance.GetMenu<GameHUD>();
            if (hud != null)
                hud.SetAnnounceText("Activated checkpoint", 2500, AnnounceTextType.SystemText);
            GameBase.Instance.spawnPos = item.Position;
            if (!Network.IsClient)
                GameBase.Instance.SaveGame(null);
            active = true;
            // The current sprite is stored so `Deactivate` can restore it.
            inactiveSpr = item.Sprite;
            item.sprite = activeSpr;
        }

        void Deactivate(WorldItem item)
        {
            if (!active)
                return;
            active = false;
            item.sprite = inactiveSpr;
        }

        public static void SetCheckpoint(int nodeId)
        {
            EnemyHiveMind.Instance.BaseWorld.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
            {
                foreach (var obj in leaf.Items)
                {
                    if (obj is WorldItem)
                    {
                        var item = (WorldItem)obj;
                        var beh = item.Behavior as WorldItemCheckpointBehavior;
                        if (beh != null)
                        {
                            // Checkpoints for which `HasId` matches are activated; all others are
                            // deactivated.
                            if (item.HasId(nodeId))
                                beh.Activate(item);
                            else
                                beh.Deactivate(item);
                        }
                    }
                }
            });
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
}
