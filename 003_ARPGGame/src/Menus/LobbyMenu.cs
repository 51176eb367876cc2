/*
 * Runs the pre-game lobby for local and network play, where each player slot holds a name, class,
 * skin variation, ready flag and download progress. The constructor hosts, joins or builds a local
 * game, then loads the GUI. The network handlers (join requests and responses, class, ready,
 * campaign and difficulty changes) write into the shared slots array and then call RefreshSlots,
 * which redraws every slot widget and the start button from that array. The host also reports the
 * lobby to the master server on a countdown, and on start StartGame turns the filled slots into
 * player infos.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ARPGGame.GUI;
using ARPGGame.Menus;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.Networking;

namespace ARPGGame.Menus
{
    public class LobbyMenu : GameMenu
    {
        public const string NetworkID = "Hammerwatch";
        public const int port = 9995;
        /// <summary>
        /// Address the constructor joins when not hosting; it is also copied into hostIp for
        /// display.
        /// </summary>
        public static string iHost = "";

        /// <summary>
        /// Shown while a client waits for its join to be accepted; OnDisconnect reads its
        /// visibility to tell a failed join from a later drop.
        /// </summary>
        private Widget joining;

        /// <summary>
        /// Always four widgets, however many slots the lobby allows; RefreshSlots hides those past
        /// the end of slots.
        /// </summary>
        private Widget[] slotWidgets;

        /// <summary>
        /// Indexed by network peer id, with the host at 0; a null entry is an empty slot.
        /// </summary>
        public PlayerSlot[] slots;

        /// <summary>
        /// Index of this machine's own slot, or -1 for a client whose join has not been accepted
        /// yet.
        /// </summary>
        private int myPeerId;
        private bool local;
        private string gameName;
        private string modification;

        private Difficulty diff;

        /// <summary>
        /// Countdown in milliseconds until the host next reports the lobby; it only runs while
        /// positive, and most lobby changes set it to 1000 so the listing updates about a second
        /// later.
        /// </summary>
        private int reportLobbyTimer;

        /// <summary>
        /// Countdown before the typed game name is applied and sent; each edit resets it to 1000,
        /// so the name goes out one second after the last keystroke.
        /// </summary>
        private int nameRefresh;

        /// <summary>
        /// Address shown in the lobby: the joined address for clients, or the one the master server
        /// returns to the host.
        /// </summary>
        private string hostIp;

        private string actualMod; // Actually used modification, in case of downloading

        /// <summary>
        /// Tries the Steam name, then the game's stored name, then the OS account name, and cuts
        /// the result to at most 17 characters.
        /// </summary>
        public static string UserName
        {
            get
            {
                string name = SteamManager.GetUsername();
                if (name == null)
                    name = ARPGGame.Instance.Username;
                if (name == null)
                    name = Environment.UserName;
                if (name.Length > 17)
                    name = name.Substring(0, 17);
                return name;
            }
        }

        /// <summary>
        /// In network games a host takes slot 0 as a ready knight, while a client has no slot until
        /// JoinRequestResponse gives it one. In local games slot 0 is filled at once, named after
        /// the user only when a single player is allowed.
        /// </summary>
        public LobbyMenu(GameBase gameBase, ResourceBank resBank, bool host,
            bool local, int maxPlayers)
            : base(gameBase)
        {
            // Clears the chat so lines from an earlier lobby do not carry over.
            ChatWidget.ClearChat();

            slots = new PlayerSlot[maxPlayers];

            myPeerId = -1;

            this.local = local;

            hostIp = "";

            if (!local)
            {
                if (host)
                {
                    gameName = UserName + "'s Game";
                    // When hosting fails, the error menu and Back are deferred through the event
                    // system because Document does not exist until LoadGUI runs further down, and
                    // Back reads it.
                    try
                    {
                        Network.HostGame(NetworkID, port, game.OnDisconnect);
                    }
                    catch (System.Net.Sockets.SocketException e)
                    {
                        if (e.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse)
                        {
                            EventSystem.Instance.AddDelayedCallback(1, () =>
                            {
                                gameBase.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.h-title"), LanguageManager.Get("err.h-inuse"));
                                Back();
                            });
                        }
                        else
                        {
                            ResourceContext.OutputError("HOST ERROR", e.ToString());
                            EventSystem.Instance.AddDelayedCallback(1, () =>
                            {
                                gameBase.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.h-title"), LanguageManager.Get("err.h-nohost"));
                                Back();
                            });
                        }
                    }
                    slots[0] = new PlayerSlot();
                    slots[0].Name = UserName;
                    slots[0].PlayerClass = PlayerClass.KNIGHT;
                    AssignClassVariation(0); // Class Skins
                    slots[0].Ready = true;
                    myPeerId = 0;
                    reportLobbyTimer = 5000;
                }
                else
                {
                    gameName = "";
                    try
                    {
                        // Success here only means a connection attempt started; OnJoined runs once
                        // the host is reached.
                        Network.JoinGame(NetworkID, iHost, port, OnJoined, game.OnDisconnect);
                    }
                    catch (Exception e1)
                    {
                        // The second attempt passes the address with ":" and the port appended,
                        // after shutting down whatever the first call set up; both exceptions are
                        // logged only if this one also fails.
                        try // Original failed, so try adding the port at the end
                        {
                            Network.ShutDown();
                            Network.JoinGame(NetworkID, iHost + ":" + port, port, OnJoined, game.OnDisconnect);
                        }
                        catch (Exception e2)
                        {
                            ResourceContext.OutputError("JOIN ERROR 1", e1.ToString());
                            ResourceContext.OutputError("JOIN ERROR 2", e2.ToString());
                            EventSystem.Instance.AddDelayedCallback(1, () =>
                            {
                                gameBase.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-noaddress"));
                                Back();
                            });
                        }
                    }
                    hostIp = iHost;
                }
            }
            else
            {
                gameName = "Local game";
                slots[0] = new PlayerSlot();
                // One local player keeps the real user name; with room for more, names follow the
                // "Player N" scheme also used by the add-player button.
                slots[0].Name = maxPlayers == 1 ? UserName : "Player 1";
                slots[0].PlayerClass = PlayerClass.KNIGHT;
                AssignClassVariation(0);
                slots[0].Ready = true;
                myPeerId = 0;
            }
            diff = Difficulty.MEDIUM;

            // LoadGUI needs gameName, diff and slots to be set, which is why it comes after the
            // branches above.
            LoadGUI(new GUILoader(resBank, this), resBank);

            (Document.GetWidget("ready")).Visible = false; //Ready button
            // The joining notice stays up until OnJoined; in local games host is false too, so it
            // is shown there as well.
            if (!host)
                (joining).Visible = true; //Joining
        }

        /// <summary>
        /// Sends the player count (filled slots), game name, user name and campaign to the master
        /// server and resets the timer to a minute, so while hosting the report repeats every 60
        /// seconds. The callback stores the address the server reports for the host and shows it.
        /// </summary>
        void ReportLobby()
        {
            reportLobbyTimer = 60000;

            int num = 0;
            foreach (PlayerSlot t in slots)
                if (t != null)
                    num++;

            Action<string> hostRetrieved = delegate(string ip)
            {
                hostIp = ip;
                RefreshSlots();
                reportLobbyTimer = 60000;
            };
            MasterServerCommunicator.ReportLobby(hostRetrieved, gameName, UserName, num, modification);
        }

        /// <summary>
        /// Stores the difficulty and shows its localized label; clients get the button disabled
        /// because only the host may cycle it.
        /// </summary>
        public void SetDifficulty(Difficulty difficulty)
        {
            diff = difficulty;

            Widget w = Document.GetWidget("btn-diff").Children[0];
            if (Network.IsClient)
                w.Enabled = false;
            (w.Children[0] as TextWidget).SetText(LanguageManager.Get("diff-" + diff.ToString().ToLower()));
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            // The layout is loaded at the game size divided by MenuScale, so widget coordinates
            // are in menu units.
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/lobby.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            joining = Document.GetWidget("joining");

            slotWidgets = new Widget[4];
            for (int i = 0; i < slotWidgets.Length; i++)
                slotWidgets[i] = Document.GetWidget("slot" + i);

            (Document.GetWidget("game-name-input") as InputWidget).SetText(gameName);

            // Passing null reads the modifier checkboxes as loaded and, on a server, broadcasts
            // them.
            UpdateModifiers(null);

            // Without a default mod SetLevel gets an empty id, which lookup cannot resolve, so the
            // lobby starts with no campaign and nobody can ready up.
            if (game.modList.DefaultMod != null)
                SetLevel(game.modList.DefaultMod.ID, Path.GetFileName(game.modList.DefaultMod.Path));
            else
                SetLevel("", "");
            SetDifficulty(diff);
        }

        /// <summary>
        /// While the modifier panel is open the main panel is disabled so only the panel takes
        /// input. Host-only work follows base.Update: the lobby report countdown and the delayed
        /// game-name commit.
        /// </summary>
        public override void Update(int ms, bool updateControls)
        {
            Widget modPnl = Document.GetWidget("pick-modifiers");
            Document.GetWidget("panel").Enabled = !modPnl.Visible;
            base.Update(ms, updateControls);
            // Menus pause the game and with it the event system, so the lobby runs the delayed
            // callbacks of its constructor itself; no level, so no script timer, is loaded here.
            EventSystem.Instance.Update(ms);

            if (Network.IsServer)
            {
                if (reportLobbyTimer > 0)
                {
                    reportLobbyTimer -= ms;
                    if (reportLobbyTimer <= 0)
                        ReportLobby();
                }
                if (nameRefresh > 0)
                {
                    nameRefresh -= ms;
                    if (nameRefresh <= 0)
                    {
                        InputWidget nameWidget = Document.GetWidget("game-name-input") as InputWidget;
                        gameName = nameWidget.GetText();
                        // Names are capped at 32 characters, and the input box is rewritten so it
                        // shows what was actually sent.
                        if (gameName.Length > 32)
                        {
                            gameName = gameName.Substring(0, 32);
                            nameWidget.SetText(gameName);
                        }
                        Network.SendToAll("SetGameName", gameName);
                        // A name change triggers a lobby report a second later, so the listing
                        // picks up the new name.
                        reportLobbyTimer = 1000;
                    }
                }
            }
        }

        /// <summary>
        /// The first Back only closes an open modifier panel; the next one leaves the lobby,
        /// removes any server listing and shuts the network down.
        /// </summary>
        public override void Back()
        {
            Widget modPnl = Document.GetWidget("pick-modifiers");
            if (modPnl.Visible)
            {
                modPnl.Visible = false;
                return;
            }

            CloseServerListing();
            Network.ShutDown();
            game.CloseMenu(MenuType.LOBBY);
        }

        /// <summary>
        /// Only the hosting side has a listing on the master server to remove.
        /// </summary>
        private void CloseServerListing()
        {
            if (!Network.IsServer)
                return;
            MasterServerCommunicator.CloseServerListing();
        }

        /// <summary>
        /// Builds a PlayerInfo for each filled slot in slot order, all sharing one SharedPlayerInfo
        /// and getting the campaign's StartLives added. In local games each player gets its slot
        /// index for the seventh argument, in network games 0; the last flag is true for every
        /// local player and, online, only for this machine's own slot. Rejuvenate runs on every
        /// player after the game has been built.
        /// </summary>
        public void StartGame()
        {
            CloseServerListing();

            // modInfo is used without a null check, so a campaign must be set; RefreshSlots keeps
            // the start button disabled while modification is empty.
            ModificationInfo modInfo = game.modList.GetModification(modification);

            SharedPlayerInfo sharedInfo = new SharedPlayerInfo();
            var infos = new List<PlayerInfo>();
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != null)
                {
                    PlayerTweakData tweakData = new PlayerTweakData(slots[i].PlayerClass);
                    PlayerInfo info = new PlayerInfo(slots[i].Name, sharedInfo, slots[i].PlayerClass,
                        slots[i].PlayerClassVariation, tweakData, local? i : 0, i, local || myPeerId == i);
                    info.Lives += modInfo.StartLives;
                    infos.Add(info);
                }
            }

            game.StartGame(diff, infos, modification);

            foreach (PlayerInfo info_ in game.Players)
                info_.Rejuvenate();
        }

        /// <summary>
        /// Runs once the connection to the host is up; the host answers the request with
        /// JoinRequestResponse.
        /// </summary>
        private void OnJoined()
        {
            joining.Visible = false;
            Network.SendToHost("JoinRequest", UserName, ResourceContext.NetworkVersion);
        }

        /// <summary>
        /// Peer 0 is the host. If it drops while the joining notice is still up, the join never
        /// completed and a version or generic join error is shown; a "kick" reason shows the kicked
        /// message; any other reason just leaves. The second block frees the peer's slot, announces
        /// it in chat and, on a server, tells the remaining clients.
        /// </summary>
        public void OnDisconnect(int peerId, string reason)
        {
            if (peerId == 0)
            {
                if (joining.Visible)
                {
                    if (reason == "version")
                        game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-version"));
                    else
                        game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-nojoin"));
                }
                else if (reason == "kick")
                {
                    game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("msg.t-kicked"), LanguageManager.Get("msg.m-kicked"));
                }
                Back();
            }
            //Server
            if (slots.Length > peerId && slots[peerId] != null)
            {
                ChatWidget.AddSystemLine(LanguageManager.Get("status-disced", "name", slots[peerId].Name));
                slots[peerId] = null;
                RefreshSlots();
                reportLobbyTimer = 1000;
                if (Network.IsServer)
                    Network.SendToAll("ClientDisconnected", peerId);
            }
        }
        
        /// <summary>
        /// Handles join requests after the game has started. A client with the right version may
        /// only drop into a player entry at its own peer id that is marked disconnected. It then
        /// gets a full snapshot: the saved current level, level id, campaign, modifiers, every
        /// player and the difficulty. Any other request gets code -1.
        /// </summary>
        public static void ClientJoinRequestWhenStarted(int peerId, string name, int version)
        {
            if (version != ResourceContext.NetworkVersion)
            {
                Network.SendToPeer(peerId, "JoinRequestResponse", -3, peerId);
                return; // Wrong version
            }

            if (GameBase.Instance.Players != null && GameBase.Instance.Players.Count > peerId)
            {
                PlayerInfo oldInfo = GameBase.Instance.Players[peerId];
                if (oldInfo != null && oldInfo.Disconnected)
                {
                    // Other clients hear about the drop-in before the game state is sent, so their
                    // player list already matches the snapshot.
                    Network.SendToAllExcept(peerId, "ClientDropin", peerId, name);
                    GameBase.Instance.ClientDropin(peerId, name);

                    SObject modifiers = new SObject();
                    RunOnAllModifiers((id, val) => modifiers.Set(id, (SValue)val));

                    SObject syncData = new SObject();
                    syncData.Set("level", (SValue)GameBase.Instance.lvlList.SaveLevel(
                        GameBase.Instance.lvlList.CurrentLevel.File,
                        GameBase.Instance.world, GameBase.Instance.mapObs));
                    syncData.Set("level-id", (SValue)GameBase.Instance.lvlList.LevelID);
                    syncData.Set("modification", (SValue)GameBase.Instance.modList.CurrentMod.ID);
                    syncData.Set("modifiers", (SValue)modifiers);
                    syncData.Set("players", PlayerInfo.Save(GameBase.Instance.Players));
                    syncData.Set("difficulty", (SValue)(int)GameBase.Instance.tweakData.Difficulty);

                    Network.SendToPeer(peerId, "JoinRequestResponseDropin", peerId, (SValue)syncData);
                    return;
                }
            }

            Network.SendToPeer(peerId, "JoinRequestResponse", -1, peerId); // Game has already begun
        }

        /// <summary>
        /// Applies the host's modifiers and difficulty first, because DropinGame reads the diff
        /// field that SetDifficulty sets.
        /// </summary>
        public void JoinRequestResponseDropin(int peerId, SValue syncData)
        {
            SObject data = syncData.GetObject();
            UpdateModifiers(data.Get("modifiers").GetObject());
            SetDifficulty((Difficulty)data.Get("difficulty").GetInteger());

            game.DropinGame(diff, PlayerInfo.Load(data.Get("players"), peerId, false),
                data.Get("modification").GetString(), data.Get("level-id").GetString(), data.Get("level"));
        }

        /// <summary>
        /// Host side of a lobby join: the peer id is used as the slot index, so an id past the end
        /// gets -2 (full) and a version mismatch -3. On success the reply code is the network
        /// version itself. The newcomer then gets a PlayerJoined and SetClassVariation for each
        /// filled slot, plus the modifiers, campaign, difficulty and name, before its own slot is
        /// created.
        /// </summary>
        public void ClientJoinRequest(int peerId, string name, int version)
        {
            if (peerId >= slots.Length)
            {
                Network.SendToPeer(peerId, "JoinRequestResponse", -2, peerId);
                return;
            } // Server is full
            if (version != ResourceContext.NetworkVersion)
            {
                Network.SendToPeer(peerId, "JoinRequestResponse", -3, peerId);
                return;
            }// Wrong version

            Network.SendToPeer(peerId, "JoinRequestResponse", ResourceContext.NetworkVersion, peerId);
            // Other clients learn of the newcomer with class 0 and not ready, matching what the
            // host then stores for it.
            Network.SendToAllExcept(peerId, "PlayerJoined", peerId, name, 0, false);
            // The newcomer's own slot is still empty here, so it is not echoed back to it; the
            // client creates it itself in JoinRequestResponse.
            for (int i = 0; i < slots.Length; i++)
                if (slots[i] != null)
                {
                    Network.SendToPeer(peerId, "PlayerJoined", i, slots[i].Name, slots[i].PlayerClass, slots[i].Ready);
                    Network.SendToPeer(peerId, "SetClassVariation", i, slots[i].PlayerClassVariation);
                }
            UpdateModifiers(null);

            ModificationInfo modInfo = game.modList.GetModification(modification);
            Network.SendToPeer(peerId, "SetCampaign", modInfo.ID,
                Path.GetFileName(modInfo.Path));

            Network.SendToPeer(peerId, "SetDifficulty", (int)diff);
            Network.SendToPeer(peerId, "SetGameName", gameName);

            // AssignClassVariation broadcasts the chosen skin to everyone, so the newcomer's skin
            // is synced without a separate message.
            slots[peerId] = new PlayerSlot();
            slots[peerId].Name = name;
            slots[peerId].PlayerClass = PlayerClass.KNIGHT;
            AssignClassVariation(peerId); // Class Skins
            slots[peerId].Ready = false;
            RefreshSlots();
            reportLobbyTimer = 1000;
            ChatWidget.AddSystemLine(LanguageManager.Get("status-conned", "name", name));
        }

        /// <summary>
        /// Any code other than the current network version counts as a version mismatch, so an
        /// unknown negative code also shows the version error. After that checks pass, this client
        /// takes the slot at its peer id as a not-ready knight and shows its ready button.
        /// </summary>
        public void JoinRequestResponse(int responseCode, int peerId)
        {
            if (responseCode == -1)
            {
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-started"));
                Back();
                return;
            }// Game has already begun
            if (responseCode == -2)
            {
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-full"));
                Back();
                return;
            } // Server is full
            if (responseCode == -3 || responseCode != ResourceContext.NetworkVersion)
            {
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-version"));
                Back();
                return;
            } // Wrong version
            if (!IsSlotIndex(peerId))
            {
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.j-title"), LanguageManager.Get("err.j-nojoin"));
                Back();
                return;
            }

            myPeerId = peerId;
            (Document.GetWidget("ready")).Visible = true; //Ready button
            slots[peerId] = new PlayerSlot();
            slots[peerId].Name = UserName;
            slots[peerId].PlayerClass = PlayerClass.KNIGHT;
            AssignClassVariation(peerId); // Class Skins
            slots[peerId].Ready = false;
            RefreshSlots();
        }

        /// <summary>
        /// Received by clients for each player already present and for each later arrival; ids
        /// outside the slot range are ignored.
        /// </summary>
        public void PlayerJoined(int peerId, string name, int classId, bool ready)
        {
            if (!IsSlotIndex(peerId))
                return;
            slots[peerId] = new PlayerSlot();
            slots[peerId].Name = name;
            slots[peerId].PlayerClass = (PlayerClass)classId;
            AssignClassVariation(peerId); // Class Skins
            slots[peerId].Ready = ready;
            RefreshSlots();
            ChatWidget.AddSystemLine(LanguageManager.Get("status-conned", "name", name));
        }

        /// <summary>
        /// Applies a class change and lets the host pick a skin that is free for the new class; on
        /// clients AssignClassVariation returns at once and the skin arrives by SetClassVariation.
        /// </summary>
        public void ChangeClass(int peerId, int classId)
        {
            if (!IsSlotIndex(peerId) || slots[peerId] == null)
                return;
            slots[peerId].PlayerClass = (PlayerClass)classId;
            AssignClassVariation(peerId); // Class Skins
            RefreshSlots();
        }
        public void ChangeReady(int peerId, bool ready)
        {
            if (!IsSlotIndex(peerId) || slots[peerId] == null)
                return;
            slots[peerId].Ready = ready;
            RefreshSlots();
        }

        public void SetGameName(string name)
        {
            gameName = name;
            RefreshSlots();
        }

        /// <summary>
        /// Records the campaign id in both modification and actualMod; if it is not installed,
        /// modification is cleared while actualMod keeps the id so a finished download can find it
        /// again. A missing campaign unchecks this player's ready flag and tells the others; a
        /// client also starts downloading and asks the host for the first part. On the host the
        /// choice is broadcast before the lookup, so clients also get ids the host cannot resolve.
        /// </summary>
        public void SetLevel(string id, string modFileName)
        {
            modification = id;
            actualMod = id;
            if (Network.IsServer)
            {
                Network.SendToAll("SetCampaign", modification, modFileName);
            }

            ModificationInfo modInfo = game.modList.GetModification(modification);
            if (modInfo == null)
            {
                modification = "";
                (Document.GetWidget("level") as TextWidget).SetText(LanguageManager.Get("err.missing"));
                Document.GetWidget("image").Visible = false;

                CheckboxWidget ready = Document.GetWidget("ready").Children[0] as CheckboxWidget;
                ready.Checked = false;
                // Only a filled slot for myPeerId is cleared. Before a client's join is accepted
                // it is still -1.
                if (IsSlotIndex(myPeerId) && slots[myPeerId] != null)
                    slots[myPeerId].Ready = false;
                Network.SendToAll("ChangeReady", false);
                
                // Start downloading
                if (Network.IsClient)
                {
                    int dlPart = game.modList.StartDownload(id, modFileName);
                    Network.SendToHost("RequestCampaignData", id, dlPart);
                }
            }
            else
            {
                (Document.GetWidget("level") as TextWidget).SetText(modInfo.Name);
                if (modInfo.Icon != null)
                {
                    var spriteWidget = (Document.GetWidget("image") as SpriteWidget);
                    spriteWidget.Visible = true;
                    // The icon is shown as one 80 by 60 frame taken from its top-left corner.
                    Sprite sprite = new Sprite(modInfo.Icon, new SpriteFrames(
                        Tuple.Create(100, Point.Empty, new Rectangle(0, 0, 80, 60))));
                    spriteWidget.SetSprite(sprite);
                }
                else
                {
                    Document.GetWidget("image").Visible = false;
                }
            }
            RefreshSlots();
            reportLobbyTimer = 1000;
        }

        /// <summary>
        /// Client side of the campaign download. SetModificationData returns 0 when more parts are
        /// needed, so the next part is requested and this client's own progress display is updated;
        /// 1 means complete, so SetLevel runs again with actualMod, which now resolves. Any other
        /// result is not acted on.
        /// </summary>
        public void GotLevelData(int peerId, string id, int part, int totSize, byte[] data)
        {
            int ret = game.modList.SetModificationData(id, part, totSize, data);
            if (ret == 0) // More data
            {
                Network.SendToPeer(peerId, "RequestCampaignData", id, part + 1);
                RequestedLevelData(myPeerId, id, part + 1);
            }
            else if (ret == 1) // Done
            {
                ModificationInfo modInfo = game.modList.GetModification(actualMod);
                if (modInfo != null)
                    SetLevel(modInfo.ID, Path.GetFileName(modInfo.Path));
            }
            // Else Error
        }

        /// <summary>
        /// Tracks a peer's download progress in its slot, assuming parts of 102400 bytes. For
        /// example, part 2 of a 1,024,000 byte campaign gives 100 * 3 * 102400 / 1024000 = 30
        /// percent. An unknown size shows as 0 ("?%"), and 100 or more, or a request for a
        /// different campaign, sets -1, which hides the display. The return value only says whether
        /// the requested id is the current campaign.
        /// </summary>
        public bool RequestedLevelData(int peerId, string lvlId, int part)
        {
            if (!IsSlotIndex(peerId))
                return actualMod == lvlId;

            PlayerSlot slot = slots[peerId];
            if (slot == null)
                return actualMod == lvlId;

            if (actualMod != lvlId)
            {
                slot.DownloadProgress = -1;
            }
            else
            {
                int totalSize = game.modList.GetModSize(lvlId);
                if (totalSize == -1)
                {
                    slot.DownloadProgress = 0;
                }
                else
                {
                    slot.DownloadProgress = 100 * (part + 1) * 102400 / totalSize;
                }
                if (slot.DownloadProgress >= 100)
                    slot.DownloadProgress = -1; // Done
            }

            RefreshSlots();
            return actualMod == lvlId;
        }

        /// <summary>
        /// Redraws all four slot widgets from slots and recomputes the start button. Each widget's
        /// first child is the add-local-player button and its second the player panel. The host
        /// sees kick buttons instead of class buttons on other players' slots, and the costume and
        /// class buttons work only on one's own slot or in local games. Start is enabled only on a
        /// non-client when every filled slot is ready and a campaign is set.
        /// </summary>
        public void RefreshSlots()
        {
            if (slots == null)
                return;
            bool allReady = true;
            for (int i = 0; i < slotWidgets.Length; i++)
            {
                if (slots.Length > i && slots[i] != null)
                {
                    slotWidgets[i].Visible = true;
                    slotWidgets[i].Children[0].Visible = false;
                    slotWidgets[i].Children[1].Visible = true;

                    // The idle sprite is copied before its scale is set, so the shared resource is
                    // left unchanged.
                    Sprite idleSprite = game.resources.GetSprite(GetPlayerFile(slots[i].PlayerClass, slots[i].PlayerClassVariation) + ":southeast").Copy();
                    idleSprite.Scale = 1;
                    (slotWidgets[i].GetWidget("name") as TextWidget).SetText(slots[i].Name);
                    (slotWidgets[i].GetWidget("plr-ready") as CheckboxWidget).Checked = slots[i].Ready;
                    (slotWidgets[i].GetWidget("costume") as ButtonWidget).SetSprites(idleSprite, idleSprite, idleSprite, idleSprite);
                    (slotWidgets[i].GetWidget("costume") as ButtonWidget).Enabled = (i == myPeerId || local);

                    // Kick Button
                    if (Network.IsServer && i != myPeerId)
                    {
                        slotWidgets[i].GetWidget("class").Visible = false;
                        slotWidgets[i].GetWidget("kick").Visible = true;
                    }
                    else
                    {
                        slotWidgets[i].GetWidget("class").Visible = true;
                        slotWidgets[i].GetWidget("kick").Visible = false;
                        (slotWidgets[i].GetWidget("class").Children[0] as ButtonWidget).Enabled = (i == myPeerId || local);
                        (slotWidgets[i].GetWidget("class").Children[0].Children[0] as TextWidget).SetText(LanguageManager.Get("class-" + slots[i].PlayerClass.ToString().ToLower()));
                    }

                    // A value of 0 or more means a download is in progress, so the percentage
                    // replaces the ready box; the ready box is never shown for slot 0 or in local
                    // games.
                    int dlProgress = slots[i].DownloadProgress;
                    if (dlProgress >= 0)
                    {
                        slotWidgets[i].GetWidget("plr-ready").Visible = false;
                        TextWidget dlState = (slotWidgets[i].GetWidget("dl-status") as TextWidget);
                        dlState.Visible = true;
                        if (dlProgress == 0)
                            dlState.SetText("?%");
                        else
                            dlState.SetText(dlProgress + "%");
                    }
                    else
                    {
                        slotWidgets[i].GetWidget("dl-status").Visible = false;
                        // In local games the add-player button appears only on the first empty
                        // widget right after a filled slot, so players are added in order.
                        slotWidgets[i].GetWidget("plr-ready").Visible = i != 0 && !local;
                    }

                    if (!slots[i].Ready)
                        allReady = false;
                }
                else if (local && slots.Length > i - 1 && slots[i - 1] != null && slots.Length > i)
                {
                    // "Add Local Player" button
                    slotWidgets[i].Visible = true;
                    slotWidgets[i].Children[0].Visible = true;
                    slotWidgets[i].Children[1].Visible = false;
                }
                else
                {
                    // No slot, invisible
                    slotWidgets[i].Visible = false;
                }
            }

            CheckboxWidget meReady = Document.GetWidget("ready").Children[0] as CheckboxWidget;
            meReady.Checked = (myPeerId != -1 && slots[myPeerId].Ready);
            meReady.Enabled = true;

            // Check if empty game
            if (string.IsNullOrEmpty(modification))
            {
                allReady = false; // Nothing to play
                meReady.Checked = false;
                meReady.Enabled = false;
            }

            (Document.GetWidget("start").Children[0] as ButtonWidget).Enabled = Network.IsClient ? false : allReady;
            Document.GetWidget("start").Visible = !Network.IsClient;

            (Document.GetWidget("btn-lvl").Children[0] as ButtonWidget).Enabled = !Network.IsClient;

            (Document.GetWidget("host-ip") as TextWidget).SetText(hostIp);
            (Document.GetWidget("game-name") as TextWidget).SetText(gameName);
            Document.GetWidget("game-name-input-bg").Visible = Network.IsServer;
            Document.GetWidget("game-name").Visible = !Network.IsServer;
        }

        /// <summary>
        /// Received skin choice for a slot; out-of-range or empty slots are ignored.
        /// </summary>
        public void NetSetClassVariation(int slot, int var)
        {
            if (!IsSlotIndex(slot) || slots[slot] == null)
                return;
            slots[slot].PlayerClassVariation = var;
            RefreshSlots();
        }

        private bool IsSlotIndex(int index)
        {
            return slots != null && index >= 0 && index < slots.Length;
        }

        /// <summary>
        /// Only the host or a local game picks skins. It tries the four variations in turn,
        /// starting at 0, or just after the current one when change is set, and takes the first one
        /// no other slot of the same class uses. For example, if the current variation is 2, the
        /// order is 3, 0, 1, 2. If all four are taken it falls back to 3; the choice is always
        /// broadcast.
        /// </summary>
        public void AssignClassVariation(int slot, bool change = false)
        {
            if (Network.IsClient)
                return;
            int start = 0;
            if (change)
                start = slots[slot].PlayerClassVariation + 1;
            int[] types = new int[4]
            {
                (start + 0) % 4, (start + 1) % 4, (start + 2) % 4, (start + 3) % 4
            };
            int index = 0;
            while (index <= 3)
            {
                bool conflict = false;
                for (int i = 0; i < slots.Length; i++)
                    if (i != slot && slots[i] != null
                        && slots[slot].PlayerClass == slots[i].PlayerClass
                        && slots[i].PlayerClassVariation == types[index]) // Conflict
                        conflict = true;
                if (!conflict) // Found open slot!
                {
                    slots[slot].PlayerClassVariation = types[index];
                    Network.SendToAll("SetClassVariation", slot, types[index]);
                    return;
                }
                index++;
            }
            slots[slot].PlayerClassVariation = 3;
            Network.SendToAll("SetClassVariation", slot, 3);
        }

        /// <summary>
        /// Builds the actor file from the class and a suffix _a to _d for variations 0 to 3; any
        /// other class or variation leaves that part of the path out.
        /// </summary>
        public static string GetPlayerFile(PlayerClass pc, int variation)
        {
            string file_name = null;
            switch (pc)
            {
                case PlayerClass.KNIGHT:
                    file_name = "actors/player/knight";
                    break;
                case PlayerClass.WIZARD:
                    file_name = "actors/player/wizard";
                    break;
                case PlayerClass.RANGER:
                    file_name = "actors/player/ranger";
                    break;
                case PlayerClass.WARLOCK:
                    file_name = "actors/player/warlock";
                    break;
            }
            switch (variation)
            {
                case 0:
                    file_name += "_a.xml";
                    break;
                case 1:
                    file_name += "_b.xml";
                    break;
                case 2:
                    file_name += "_c.xml";
                    break;
                case 3:
                    file_name += "_d.xml";
                    break;
            }
            return file_name;
        }

        /// <summary>
        /// Passes each modifier id and its current value from GameBase.Instance in one fixed order;
        /// the ids are both the sync keys and the ids of the checkbox widgets in the modifier
        /// panel.
        /// </summary>
        public static void RunOnAllModifiers(Action<string, bool> setMod)
        {
            GameModifiers mods = GameBase.Instance.GameModifiers;
            setMod("nolives", mods.NoLives);
            setMod("1hp", mods.OneHealth);
            setMod("sharehp", mods.SharedHpPool);
            setMod("nohppup", mods.NoHpPickups);
            setMod("nomanaregen", mods.NoManaRegen);
            setMod("revhpregen", mods.ReverseHpRegen);
            setMod("inflives", mods.InfiniteLives);
            setMod("hpregen", mods.HpRegen);
            setMod("doubledmg", mods.DoubleDamage);
        }

        /// <summary>
        /// With null the modifiers are read from the panel's checkboxes and, on a server, broadcast
        /// as a SetModifiers object; with received data they are read from it and the checkboxes
        /// are updated to match. Either way the result becomes the game's modifiers, and a summary
        /// is written under the button.
        /// </summary>
        public void UpdateModifiers(SObject modData)
        {
            Func<string, bool> seeMod;
            if (modData == null)
            {
                Widget modPnl = Document.GetWidget("pick-modifiers");
                seeMod = (id) => (modPnl.GetWidget(id).Children[0] as CheckboxWidget).Checked;
            }
            else
            {
                seeMod = (id) => modData.Get(id).GetBoolean();
            }

            GameModifiers mods = new GameModifiers()
            {
                NoLives = seeMod("nolives"),
                OneHealth = seeMod("1hp"),
                SharedHpPool = seeMod("sharehp"),
                NoHpPickups = seeMod("nohppup"),
                NoManaRegen = seeMod("nomanaregen"),
                ReverseHpRegen = seeMod("revhpregen"),
                InfiniteLives = seeMod("inflives"),
                HpRegen = seeMod("hpregen"),
                DoubleDamage = seeMod("doubledmg")
            };

            GameBase.Instance.GameModifiers = mods;

            if (modData == null) // No sync data, but we have one to create!
            {
                SObject syncData = new SObject();
                RunOnAllModifiers((id, val) => syncData.Set(id, (SValue)val));
                if (Network.IsServer) // We are server, sync it
                    Network.SendToAll("SetModifiers", (SValue)syncData);
            }
            else // We have sync data, must update our version in GUI
            {
                Widget modPnl = Document.GetWidget("pick-modifiers");
                RunOnAllModifiers((id, val) => (modPnl.GetWidget(id).Children[0] as CheckboxWidget).Checked = val);
            }

            // Update text under button
            int cCount = 0, cuCount = 0;
            cCount += mods.NoLives ? 1 : 0;
            cCount += mods.OneHealth ? 1 : 0;
            cCount += mods.SharedHpPool ? 1 : 0;
            cCount += mods.NoHpPickups ? 1 : 0;
            cCount += mods.NoManaRegen ? 1 : 0;
            cCount += mods.ReverseHpRegen ? 1 : 0;
            cuCount += mods.InfiniteLives ? 1 : 0;
            cuCount += mods.HpRegen ? 1 : 0;
            cuCount += mods.DoubleDamage ? 1 : 0;

            StringBuilder str = new StringBuilder();
            if (cCount == 0 && cuCount == 0)
                str.Append("No modifiers");
            else
            {
                if (cCount > 0)
                {
                    str.Append(cCount);
                    str.Append(cCount == 1 ? " challenge" : " challenges");
                    if (cuCount > 0)
                        str.Append(", ");
                }
                if (cuCount > 0)
                {
                    str.Append(cuCount);
                    str.Append(cuCount == 1 ? " crutch" : " crutches");
                }
            }

            (Document.GetWidget("modifiers") as TextWidget).SetText(str.ToString());
        }

        /// <summary>
        /// Maps the action names used by the lobby layout to handlers; names not listed, and "mod"
        /// on a client, get null.
        /// </summary>
        public override Action<Widget> GetFunction(string name)
        {
            switch (name)
            {
                case "back":
                    return a => Back();
                case "levels":
                    // Cycles to the next installed campaign, wrapping at the end; if the current
                    // one is not found, IndexOf gives -1, so the first campaign is chosen.
                    return a =>
                    {
                        IList<ModificationInfo> mods = game.modList.GetModifications();
                        if (mods.Count > 0)
                        {
                            int i = mods.IndexOf(game.modList.GetModification(modification));
                            ModificationInfo next = mods[(i + 1) % mods.Count];
                            SetLevel(next.ID, Path.GetFileName(next.Path));
                        }
                        else
                        {
                            SetLevel("", "");
                        }
                    };
                case "difficulty":
                    // Cycles through the first three difficulty values, sending the choice to the
                    // others before applying it locally.
                    return a =>
                    {
                        var next = (Difficulty)(((int)diff + 1) % 3);
                        Network.SendToAll("SetDifficulty", (int)next);
                        SetDifficulty(next);
                    };
                case "modifiers":
                    return a => Document.GetWidget("pick-modifiers").Visible = true;
                case "add-plr":
                    // Fills the first empty slot from index 1 upward with a ready knight named
                    // after its 1-based position; only local games react.
                    return a =>
                    {
                        if (!local)
                            return;
                        int skot = 1;
                        for (; skot < slotWidgets.Length; skot++)
                            if (slots.Length >= skot && slots[skot] == null)
                                break;
                        slots[skot] = new PlayerSlot();
                        slots[skot].Name = "Player " + (skot + 1);
                        slots[skot].PlayerClass = PlayerClass.KNIGHT;
                        AssignClassVariation(skot); // Class Skins
                        slots[skot].Ready = true;
                        RefreshSlots();
                    };
                case "name-change":
                    // Only restarts the name countdown; Update sends the name when it runs out.
                    return a => nameRefresh = 1000;
                case "ready":
                    // Before this client owns a slot the box is forced back to unchecked;
                    // otherwise the new state is stored locally and sent to the others.
                    return delegate(Widget w)
                    {
                        if (myPeerId == -1)
                        {
                            (w as CheckboxWidget).Checked = false;
                            return;
                        }

                        bool ready = (w as CheckboxWidget).Checked;
                        slots[myPeerId].Ready = ready;
                        Network.SendToAll("ChangeReady", ready);
                        RefreshSlots();
                    };
                case "costume":
                    // Clients ask the host for a new skin, and the host's SetClassVariation then
                    // updates them. Otherwise the next free skin is picked; in local games the
                    // slot comes from the widget two levels up, whose id "slotN" yields N after
                    // the first four characters, so "slot2" gives 2.
                    return delegate(Widget w)
                    {
                        if (Network.IsClient)
                        {
                            Network.SendToHost("ChangeClassVariation");
                            return;
                        }
                        else
                        {
                            int sl = myPeerId;
                            if (local)
                                sl = Int32.Parse(w.Parent.Parent.Id.Substring(4));
                            AssignClassVariation(sl, true);
                        }
                        RefreshSlots();
                    };
                case "class":
                    // In local games the slot index comes from the "slotN" widget three levels up.
                    // The class cycles through the first four values and is applied locally before
                    // being sent.
                    return delegate(Widget w)
                    {
                        int slot = myPeerId;
                        if (local)
                            slot = Int32.Parse(w.Parent.Parent.Parent.Id.Substring(4));
                        int newClassId = (((int)slots[slot].PlayerClass) + 1) % 4;
                        ChangeClass(slot, newClassId);
                        Network.SendToAll("ChangeClass", newClassId);
                        RefreshSlots();
                    };
                case "kick":
                    return delegate(Widget w)
                    {
                        // The slot index doubles as the peer id that gets disconnected, since
                        // peers and slots share numbering.
                        int slot = Int32.Parse(w.Parent.Parent.Parent.Id.Substring(4));
                        Network.DisconnectPlater(slot);
                    };
                case "start":
                    // Tells every client to start, then starts this side the same way.
                    return a =>
                    {
                        Network.SendToAll("StartGame"); //Make GUI handle it
                        StartGame(); //"host" for everyone
                    };
                case "mod":
                    return Network.IsClient ? null : (Action<Widget>)(a => UpdateModifiers(null));
            }
            return null;
        }
    }
}
