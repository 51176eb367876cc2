/*
 * A script node that brings every player back. Each player is restored, spawned at its spawn
 * position and announced to peers, and the producer builds the node for world scripts.
 */
using System.Drawing;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class RespawnPlayers : BaseScriptNode
    {
        public RespawnPlayers(Sprite icon, Color color)
            : base(icon, color, true)
        {
        }

        public override bool SyncExecution { get { return false; } }

        public override void OnExecute()
        {
            foreach (PlayerInfo info in GameBase.Instance.Players)
            {
                info.Rejuvenate();
                Network.SendToAll("Respawn", info.PeerID);
                Vector2 pos = GameBase.Instance.GetSpawnPos(info);
                // Spawning comes before the SpawnPlayer message because the message carries the
                // new actor's NodeId.
                GameBase.Instance.SpawnPlayer(info, pos, -1);
                Network.SendToAll("SpawnPlayer", info.PeerID, pos, info.Actor.NodeId);
            }
        }
    }

    public class RespawnPlayersProducer : BaseScriptProducer
    {
        public override string Name => "RespawnPlayers";

        public RespawnPlayersProducer(Sprite sprite, Color color)
            : base(sprite, color) { }

        public override WorldObject DoProduce() { return new RespawnPlayers(icon, color); }

        /// <summary>
        /// Parameters are ignored, so both factory methods build the same node.
        /// </summary>
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) { return new RespawnPlayers(icon, color); }
    }
}
