/*
 * Routes incoming system packets, each tagged with the sender's peer id, to the lobby menu or to
 * the running game. GetLobby resolves the lobby menu through GameBase, and a null result means no
 * lobby is open. In that case most handlers drop the packet. Join requests, disconnects and
 * campaign-data requests fall back to game-level handling instead. Drop-in, level loading and
 * loading-finished packets always go straight to GameBase.Instance.
 */
using TiltedEngine;
using TiltedEngine.Networking;

namespace ARPGGame.Networking
{
    static class SystemHandler
    {
        public static void ChatMessage(int peerId, string message)
        {
            // Name lookup order is the PlayerHandler record, then the lobby slot indexed by the
            // peer id, then "???". For example, peer 3 with no player record and a four-slot lobby
            // shows slots[3].Name.
            string senderName = null;

            PlayerInfo p = PlayerHandler.GetPlayer(peerId);
            if (p != null)
                senderName = p.Name;

            if (senderName == null && GameBase.Instance != null)
            {
                var menu = GameBase.Instance.GetMenu<Menus.LobbyMenu>();
                // The peer id doubles as the slot index here, so negative or past-the-end ids skip
                // to the "???" fallback instead of indexing out of range.
                if (menu != null && menu.slots != null && peerId >= 0 && peerId < menu.slots.Length)
                {
                    var slot = menu.slots[peerId];
                    if (slot != null)
                        senderName = slot.Name;
                }
            }

            if (senderName == null)
                senderName = "???";

            GUI.ChatWidget.AddChatLine(senderName, message);
        }

        /// <summary>
        /// Returns null both when there is no game instance and when no lobby menu is found, and
        /// every caller treats either case as being outside the lobby.
        /// </summary>
        private static Menus.LobbyMenu GetLobby()
        {
            if (GameBase.Instance == null)
                return null;
            return GameBase.Instance.GetMenu<Menus.LobbyMenu>();
        }

        // System packets
        public static void JoinRequest(int peerId, string name, int version)
        {
            var menu = GetLobby();
            if (menu == null)
            {
                // With no lobby open, the join request is not dropped but handed to the static
                // handler on LobbyMenu for games already started.
                Menus.LobbyMenu.ClientJoinRequestWhenStarted(peerId, name, version);
                return;
            }
            menu.ClientJoinRequest(peerId, name, version);
        }

        public static void JoinRequestResponse(int peerId, int response, int myPeerId)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            menu.JoinRequestResponse(response, myPeerId);
        }

        public static void JoinRequestResponseDropin(int peerId, int myPeerId, SValue syncData)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            menu.JoinRequestResponseDropin(myPeerId, syncData);
        }

        /// <summary>
        /// The sender's id is ignored; the joining player is the plrPeerId carried in the packet.
        /// </summary>
        public static void ClientDropin(int peerId, int plrPeerId, string name)
        {
            GameBase.Instance.ClientDropin(plrPeerId, name);
        }

        public static void PlayerJoined(int peerId, int plrPeerId, string name, int classId, bool ready)
        {
            var menu = GetLobby();
            if (menu == null)
                return;

            menu.PlayerJoined(plrPeerId, name, classId, ready);
        }

        public static void ClientDisconnected(int peerId, int plrPeerId)
        {
            // Both paths get null as the second argument; the lobby handles a disconnect while it
            // is open, otherwise the game does.
            var menu = GetLobby();
            if (menu != null)
                menu.OnDisconnect(plrPeerId, null);
            else
                GameBase.Instance.ClientDisconnected(plrPeerId, null);
        }

        public static void ChangeClass(int peerId, int classId)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            // The sender changes its own class, whereas SetClassVariation below acts on the player
            // named in the packet.
            menu.ChangeClass(peerId, classId);
        }

        public static void SetClassVariation(int peerId, int plrPeerId, int classVar)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            menu.NetSetClassVariation(plrPeerId, classVar);
        }

        public static void ChangeClassVariation(int peerId)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            // Assigns a variation for the sender, then redraws the slots so the change shows.
            menu.AssignClassVariation(peerId, true);
            menu.RefreshSlots();
        }

        public static void ChangeReady(int peerId, bool ready)
        {
            var menu = GetLobby();
            if (menu == null)
                return;

            menu.ChangeReady(peerId, ready);
        }

        public static void SetModifiers(int peerId, SValue val)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            menu.UpdateModifiers(val.GetObject());
        }

        public static void SetDifficulty(int peerId, int difficulty)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            // The raw integer from the packet is cast directly to the Difficulty enum.
            menu.SetDifficulty((Difficulty)difficulty);
        }

        public static void SetCampaign(int peerId, string campaign, string fileName)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            menu.SetLevel(campaign, fileName);
        }

        public static void SetGameName(int peerId, string gameName)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            menu.SetGameName(gameName);
        }

        public static void StartGame(int peerId)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            menu.StartGame();
        }

        public static void StartLoadingLevel(int peerId)
        {
            GameBase.Instance.StartLoadingLevel();
        }

        public static void StartLevel(int peerId, string lvlId, int startPos, SValue save)
        {
            GameBase.Instance.ChangeLevel(lvlId, startPos, save);
        }

        public static void FinishedLoading(int peerId)
        {
            // The loading flag is cleared before branching, so CheckFinishedLoading already sees
            // this player as loaded.
            GameBase.Instance.Players[peerId].LoadingLevel = false;
            // A player dropping into a running game finishes through its own path instead of the
            // group level-start check.
            if (GameBase.Instance.Players[peerId].DroppingIn)
                GameBase.Instance.FinishedDroppingIn(peerId);
            else
                GameBase.Instance.CheckFinishedLoading();
        }

        public static void RequestCampaignData(int peerId, string campaign, int part)
        {
            // Outside the lobby nothing vetoes the request, so supply stays true; inside it the
            // menu decides.
            bool supply = true;
            var menu = GetLobby();
            if (menu != null)
            {
                supply = menu.RequestedLevelData(peerId, campaign, part);
            }

            // Only the server sends mod parts, and only when supply is still true.
            if (Network.IsServer && GameBase.Instance != null)
                if (supply)
                    GameBase.Instance.modList.SendModPart(peerId, campaign, part);
        }

        public static void SupplyCampaignData(int peerId, string campaign, int part, int totSize, byte[] data)
        {
            var menu = GetLobby();
            if (menu == null)
                return;
            // The part index and total size go along with each chunk so the menu can place the
            // data and tell when all of it has arrived.
            menu.GotLevelData(peerId, campaign, part, totSize, data);
        }
    }
}
