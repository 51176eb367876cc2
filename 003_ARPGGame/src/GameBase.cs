/*
 * Runs the game from start-up to shutdown: the constructor sets up the engine services, resources
 * and an empty world, and then either opens the main menu or starts the level given in the start
 * parameters. Each frame, Update pumps the services, passes the controls to the menu stack and,
 * unless paused, steps the world; Draw then renders the world and the menus. A level change has
 * two steps: ChangeLevel shows the loading menu and stores a pendingLoad closure, Draw marks it as
 * shown, and the next Update runs it. On the host, CheckFinishedLoading waits until no connected
 * player is still loading, then spawns everyone and tells the peers. Players, which is indexed by
 * peer id, and world are shared by the player, session, level and save methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using ARPGGame.ActorBehaviors;
using ARPGGame.ActorBehaviors.Players.Knight;
using ARPGGame.ActorBehaviors.Players.Ranger;
using ARPGGame.ActorBehaviors.Players.Warlock;
using ARPGGame.ActorBehaviors.Players.Wizard;
using ARPGGame.GUI;
using ARPGGame.Menus;
using ARPGGame.Networking;
using ARPGGame.ScriptNodes;
using ARPGGame.WorldItemBehaviors;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.BitmapText;
using TiltedEngine.Drawing;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame
{
    /// <summary>
    /// The game: resources, the world of the current level, the players, and the menu stack. All
    /// menus update each frame, and only the top one gets the controls. A level change shows the
    /// loading screen for a frame before the level loads; the host starts the level once every
    /// player has loaded it.
    /// </summary>
    public class GameBase
    {
        /// <summary>
        /// Set first in the constructor, before any subsystem is built.
        /// </summary>
        public static GameBase Instance;

        public ResourceBank resources;
        public Camera cam;
        public PhysicsSystem physics;
        /// <summary>
        /// Root of the current level's node tree. ClearWorld replaces it and points
        /// EnemyHiveMind.Instance.BaseWorld at the same node; LoadLevel and Update climb Parent so
        /// it stays the top node.
        /// </summary>
        public WorldNode world;
        /// <summary>
        /// Returned by lvlList.LoadLevel, then updated, drawn and saved along with the level; it
        /// stays at its default until the first level loads.
        /// </summary>
        public MinimapObscurer mapObs;
        public LevelList lvlList;
        public ModificationList modList;
        public DifficultyTweakData tweakData;
        public GameModifiers GameModifiers;
        public WorldDrawer WorldDrawer;
        public GameControls Controls;
        /// <summary>
        /// Indexed by peer id; null while no game runs.
        /// </summary>
        public List<PlayerInfo> Players;
        public bool FreezeControls;
        /// <summary>
        /// The last checkpoint of the level, where players respawn instead of its start.
        /// </summary>
        public Vector2? spawnPos;

        private ARPGGame window;
        private StartParameters start;
        /// <summary>
        /// The menu stack, bottom first. Only the last entry gets the controls and decides
        /// HideMouse, and each entry keeps the MenuType it was opened with so that CloseMenu can
        /// find it.
        /// </summary>
        private List<Tuple<MenuType, GameMenu>> menus = new List<Tuple<MenuType, GameMenu>>();
        private MenuDrawer menuDrawer = new MenuDrawer();
        private Drawer drawer = new Drawer();
        private BitmapFont font;
        private Pathfinder pathfinder;
        private ParticleSystem particles;
        /// <summary>
        /// The deferred LoadLevel call. ChangeLevel sets it last, and Update takes it and runs it
        /// once loadingShown is set; while it is non-null, CheckFinishedLoading does nothing.
        /// </summary>
        private Action pendingLoad;
        /// <summary>
        /// Set at the end of Draw while a load is pending, so the loading menu has been drawn at
        /// least once before the load blocks a frame.
        /// </summary>
        private bool loadingShown;
        private bool paused;
        /// <summary>
        /// Game time in ms; it only advances while unpaused, and it is the clock passed to
        /// world.Ping and world.Purge.
        /// </summary>
        private long time;
        /// <summary>
        /// Host countdown in ms to the next SyncActors. It starts at 0, so the first unpaused host
        /// update syncs at once, and after that every 1000 ms.
        /// </summary>
        private int syncTimer;

        public int Width { get { return window.Width; } }
        public int Height { get { return window.Height; } }
        /// <summary>
        /// False when no menu is open; otherwise only the top menu decides.
        /// </summary>
        public bool HideMouse { get { return menus.Count > 0 && menus[menus.Count - 1].Item2.HideMouse; } }

        public GameBase(ARPGGame window, string assetPath, StartParameters start)
        {
            Instance = this;
            this.window = window;
            this.start = start;
            GameModifiers = new GameModifiers();
            // Collects the errors of the XML loads below.
            ErrorLogger log = new ErrorLogger();

            SteamManager.Initialize();
            // The master server address is read from the options before Initialize, with the
            // current value as the fallback.
            MasterServerCommunicator.masterServer = window.GetOption("Game/MasterServer", MasterServerCommunicator.masterServer);
            MasterServerCommunicator.Initialize();
            SoundEngine.Initialize(window.GetOption("Sound/GlobalVolume", 1f), window.GetOption("Sound/MusicVolume", 1f), window.GetOption("Sound/SFXVolume", 1f));

            BehaviorFactory factory = new BehaviorFactory();
            // The factory and the bank need each other, so the bank is given to the factory before
            // LoadResources builds any behaviours.
            resources = new ResourceBank(factory, new ResourceContext(assetPath));
            factory.ResourceBank = resources;
            resources.LoadResources();
            // The language XML is turned to text and parsed again as an SValue tree.
            LanguageManager.LoadLanguage(SValue.FromXMLString(resources.Context.LoadXML("language/english.xml", log).ToString()).GetObject());

            WorldDrawer = new WorldDrawer(new RenderSettings
            {
                ShadowQuality = window.GetOption("Graphics/ShadowQuality", 1),
                AmbientOcclusion = window.GetOption("Graphics/AmbientOcclusion", true),
                Glow = window.GetOption("Graphics/Glow", true),
                Lighting = window.GetOption("Graphics/Lighting", true),
                TileBorders = window.GetOption("Graphics/TileBorders", true),
                PostPhosphor = window.GetOption("Graphics/PostProcess/Phosphor", false),
                PostCurvature = window.GetOption("Graphics/PostProcess/Curvature", false),
                PostCurvatureAmount = window.GetOption("Graphics/PostProcess/CurvatureAmount", 0.5f),
                PostBloom = window.GetOption("Graphics/PostProcess/Bloom", false),
                PickupTexts = window.GetOption("Game/PickupTexts", true),
                DamageTexts = window.GetOption("Game/DamageTexts", true)
            });
            // Sized to the window here; Resize calls Initialize again with the new size.
            WorldDrawer.MinimapOpacity = window.GetOption("Game/MinimapOpacity", 0.75f);
            WorldDrawer.Initialize(resources, Width, Height);
            Controls = new GameControls(window);
            font = resources.GetFont("arial.xml");

            InGameConsole.Instance = new InGameConsole();
            InGameConsole.Instance.Initialize(window, resources);
            physics = new PhysicsSystem(InGameConsole.Instance);
            // Registers the event names that level scripts and FireEvent can use, such as the
            // LevelLoaded fired by CheckFinishedLoading.
            new EventSystem(new string[] { "LevelLoaded", "Activate Boss", "Boss 75%", "Boss 50%", "Boss 25%" });
            // Uses the menu camera until LoadLevel switches to the game camera.
            cam = new Camera(Width, Height, 16 * GameMenu.MenuScale, new MenuCameraBehaviour(0, 0));
            new EnemyHiveMind(cam);
            // An empty world, so that world and BaseWorld are never null before a level loads.
            world = new WorldNodeLeaf(null, new Point(0, 0));
            EnemyHiveMind.Instance.BaseWorld = world;
            // Message definitions come from XML, and the listed handler types receive them.
            Network.Initialize(resources.Context.LoadXML("network/messages.xml", log),
                typeof(SystemHandler), typeof(PlayerHandler), typeof(UnitHandler), typeof(WorldHandler));

            tweakData = new DifficultyTweakData(resources.Context.LoadXML("tweak/difficulty.xml", log));
            modList = new ModificationList(Path.GetFullPath(Path.Combine(assetPath, "..", "campaigns")));

            // Start parameters are set when the game is launched from the level editor.
            if (start != null)
            {
                // Plays the editor's level at once, alone, in the campaign it names or the default.
                ModificationInfo mod = start.Modficiation == null ? modList.DefaultMod : modList.Add(Path.GetFullPath(start.Modficiation));
                PlayerInfo player = new PlayerInfo(LobbyMenu.UserName, new SharedPlayerInfo(), start.PlayerClass, 0,
                    new PlayerTweakData(start.PlayerClass), 0, 0, true);
                // The player gets the campaign's starting lives on top of its default.
                player.Lives += mod.StartLives;
                StartGame(Difficulty.MEDIUM, new List<PlayerInfo> { player }, mod.ID);
                // Runs after StartGame, which has already replaced Players with this list and
                // queued the level.
                player.Rejuvenate();
                // Returns so that no main menu opens over the level.
                return;
            }

            // The main menu opens first, so a username menu opened after it sits on top and gets
            // the controls.
            SetMenu(MenuType.MAIN);
            if (window.Username == null)
                SetMenu(MenuType.USERNAME);
        }

        #region Menus

        /// <summary>
        /// Pushes a new menu over the open ones, which keep updating and drawing. args must match
        /// the type: LOBBY takes bool, bool, int; SHOP takes a PlayerInfo and a ShopArea; MESSAGE
        /// takes a title and then a text. A wrong type throws on the cast.
        /// </summary>
        public void SetMenu(MenuType type, params object[] args)
        {
            // Before the menu is made, since a menu may focus one of its widgets as it loads.
            GameMenu.ClearKeyboardFocus();
            GameMenu menu = null;
            switch (type)
            {
                case MenuType.MAIN: menu = new MainMenu(this, resources); break;
                case MenuType.HUD: menu = new GameHUD(this, resources); break;
                case MenuType.OPTIONS: menu = new OptionsMenu(this, resources); break;
                case MenuType.LOBBY: menu = new LobbyMenu(this, resources, (bool)args[0], (bool)args[1], (int)args[2]); break;
                case MenuType.SHOP: menu = new ShopMenu(this, resources, (PlayerInfo)args[0], (ShopArea)args[1]); break;
                case MenuType.ESCAPE: menu = new EscapeMenu(this, resources); break;
                case MenuType.MESSAGE: menu = new MessageMenu(this, resources, (string)args[0], (string)args[1]); break;
                case MenuType.LOADING: menu = new LoadingMenu(this, resources); break;
                case MenuType.LOAD: menu = new LoadMenu(this, resources); break;
                case MenuType.USERNAME: menu = new UsernameMenu(this, resources); break;
                case MenuType.SERVER_LIST: menu = new ServerListMenu(this, resources); break;
            }
            menus.Add(Tuple.Create(type, menu));
        }

        /// <summary>
        /// Closes the topmost menu of that type.
        /// </summary>
        public void CloseMenu(MenuType type)
        {
            // FindLastIndex picks the topmost match. When no such menu is open nothing is removed,
            // but keyboard focus is still cleared.
            int i = menus.FindLastIndex(m => m.Item1 == type);
            if (i >= 0)
                menus.RemoveAt(i);
            GameMenu.ClearKeyboardFocus();
        }

        public T GetMenu<T>() where T : GameMenu
        {
            // Searches from the top, so the newest menu of type T, or of a subclass of it, is
            // returned.
            for (int i = menus.Count - 1; i >= 0; i--)
                if (menus[i].Item2 is T)
                    return (T)menus[i].Item2;
            return null;
        }

        public int NumMenus()
        {
            return menus.Count;
        }

        /// <summary>
        /// Loads every open menu's GUI again, keeping the menus, e.g. after the window size or
        /// the controls changed.
        /// </summary>
        public void ReloadUI()
        {
            GameMenu.ClearKeyboardFocus();
            // Loops over a copy, so the loop does not throw if loading a GUI opens or closes
            // menus.
            foreach (var m in menus.ToArray())
                m.Item2.LoadGUI(new GUILoader(resources, m.Item2), resources);
        }

        public void Resize()
        {
            // The camera and the world drawer get the new size before the menus reload their
            // layouts.
            cam.SetSize(Width, Height);
            WorldDrawer.Initialize(resources, Width, Height);
            ReloadUI();
        }

        /// <summary>
        /// Ends the game and the connection; with mainMenu the main menu opens.
        /// </summary>
        public void ResetGame(bool mainMenu)
        {
            // The connection closes first, so no message arrives while the state is torn down.
            Network.ShutDown();
            SoundEngine.StopAllSounds();
            SoundEngine.StopMusic();
            menus.Clear();
            GameMenu.ClearKeyboardFocus();
            // With Players null, Update counts as paused and Draw draws no world, until StartGame
            // or LoadGame sets it again.
            Players = null;
            // Dropped so that a level queued before the reset is never loaded.
            pendingLoad = null;
            ClearWorld();
            cam.Reset(new MenuCameraBehaviour(0, 0), false);
            if (mainMenu)
                SetMenu(MenuType.MAIN);
        }

        #endregion

        #region Players

        /// <summary>
        /// The actors of the living players.
        /// </summary>
        public IEnumerable<WorldActor> GetPlayers()
        {
            // Players must be set. The sequence is lazy, so it reads the state at the time it is
            // enumerated.
            foreach (PlayerInfo info in Players)
                if (info.Actor != null && !info.Actor.IsDisposed && !info.Dead)
                    yield return info.Actor;
        }

        public Vector2 GetSpawnPos(PlayerInfo info)
        {
            // A checkpoint comes first, then the level's start point, then the origin.
            Vector2 pos = spawnPos ?? (lvlList.StartPoint == null ? Vector2.Zero : lvlList.StartPoint.Item1);
            // Players stand side by side, so they do not start inside each other.
            return pos + new Vector2(info.PeerID % 2, info.PeerID / 2);
        }

        /// <summary>
        /// Places a new actor for the player, replacing any it has. unitId is the actor id the
        /// host gave, or -1 for a new one.
        /// </summary>
        public void SpawnPlayer(PlayerInfo info, Vector2 pos, int unitId)
        {
            // Only one actor per player stays in the world.
            if (info.Actor != null && !info.Actor.IsDisposed)
                world.Remove(info.Actor);

            // The facing comes from the level's start point, or points along +Y when there is
            // none.
            Vector2 dir = lvlList.StartPoint == null ? new Vector2(0, 1) : lvlList.StartPoint.Item2;
            IActorBehaviour behaviour = null;
            // The local player gets the controlling behaviour; a remote player gets the husk
            // variant of the same class.
            switch (info.Class)
            {
                case PlayerClass.KNIGHT:
                    behaviour = info.IsLocalPlayer ? new PlayerKnightActorBehavior(info, resources, dir) : (IActorBehaviour)new PlayerKnightActorHuskBehavior(info, resources, dir);
                    break;
                case PlayerClass.WIZARD:
                    behaviour = info.IsLocalPlayer ? new PlayerWizardActorBehavior(info, resources, dir) : (IActorBehaviour)new PlayerWizardActorHuskBehavior(info, resources, dir);
                    break;
                case PlayerClass.RANGER:
                    behaviour = info.IsLocalPlayer ? new PlayerRangerActorBehavior(info, resources, dir) : (IActorBehaviour)new PlayerRangerActorHuskBehavior(info, resources, dir);
                    break;
                case PlayerClass.WARLOCK:
                    behaviour = info.IsLocalPlayer ? new PlayerWarlockActorBehavior(info, resources, dir) : (IActorBehaviour)new PlayerWarlockActorHuskBehavior(info, resources, dir);
                    break;
            }

            // No producer: the level saves leave players out.
            ActorType type = resources.GetActor(info.ActorString);
            // Every actor gets its own copies of its type's sprites, not the shared ones.
            WorldActor actor = new WorldActor(type.Sprites.ToDictionary(s => s.Key, s => s.Value.Copy()), type.CollisionModel, behaviour, type.Light) { Position = pos };
            // Clients use the id the host sent, so a NodeId names the same actor on every side.
            // With -1 the actor keeps the id it was given.
            if (unitId != -1)
                actor.NodeId = unitId;
            world.Place(pos.X, pos.Y, actor, false);

            // Spawning ends loading for this player; for the local player it also removes the
            // loading screen.
            info.LoadingLevel = false;
            if (info.IsLocalPlayer)
                CloseMenu(MenuType.LOADING);
        }

        /// <summary>
        /// A player died; after the delay the host respawns them if they have a life left.
        /// </summary>
        public void PlayerDeath(int peerId, int delayMs)
        {
            // UpdateDeaths counts the delay down; only the host acts when it runs out.
            Players[peerId].DeathDelay = delayMs;
        }

        /// <summary>
        /// Rejuvenate runs before Spawn, so the new actor starts restored, and the peers hear
        /// "Respawn" before "SpawnPlayer".
        /// </summary>
        private void Respawn(PlayerInfo info)
        {
            info.Rejuvenate();
            Network.SendToAll("Respawn", info.PeerID);
            Spawn(info);
        }

        /// <summary>
        /// Host only: the actor is made with a fresh id, and that id is sent so that the clients'
        /// copies match it.
        /// </summary>
        private void Spawn(PlayerInfo info)
        {
            Vector2 pos = GetSpawnPos(info);
            SpawnPlayer(info, pos, -1);
            Network.SendToAll("SpawnPlayer", info.PeerID, pos, info.Actor.NodeId);
        }

        /// <summary>
        /// Each frame subtracts ms from every running delay. For example, a 100 ms delay with 60 ms
        /// frames goes to 40, then -20; the host then takes a life and respawns the player. With no
        /// lives left, or on a client, the delay just stops at or below 0.
        /// </summary>
        private void UpdateDeaths(int ms)
        {
            foreach (PlayerInfo info in Players)
            {
                if (info.DeathDelay <= 0)
                    continue;
                info.DeathDelay -= ms;
                if (info.DeathDelay > 0 || Network.IsClient || info.Disconnected || info.Lives <= 0)
                    continue;
                info.Lives--;
                Respawn(info);
            }
        }

        #endregion

        #region Session

        /// <summary>
        /// Starts a game from the lobby; every player runs it, and the players follow the host
        /// into the first level.
        /// </summary>
        public void StartGame(Difficulty diff, List<PlayerInfo> players, string modId)
        {
            // The lobby is left without its Back, so the connection stays.
            menus.Clear();
            // Players, difficulty and campaign are set before the HUD is built, so the HUD sees
            // the new game.
            Players = players;
            tweakData.SetDifficulty(diff);
            SetMod(modList.GetModification(modId));
            lvlList = new LevelList(resources.Context, "levels.xml");
            spawnPos = null;
            SetMenu(MenuType.HUD);

            // A client shows the loading screen and waits for the host's StartLevel.
            if (Network.IsClient)
                StartLoadingLevel();
            else if (start != null)
            {
                // The editor's level file becomes the current level, and the no-argument
                // ChangeLevel plays it.
                lvlList.SetStart(Path.GetFullPath(start.Level));
                ChangeLevel();
                // Set after ChangeLevel, because ChangeLevel clears spawnPos. start is then
                // cleared so this path runs only once.
                spawnPos = start.SpawnPos;
                start = null;
            }
            else
                ChangeLevel(lvlList.StartLevel, 0, null);
        }

        /// <summary>
        /// Joins a running game in the level the host is playing.
        /// </summary>
        public void DropinGame(Difficulty diff, List<PlayerInfo> players, string modId, string levelId, SValue levelSave)
        {
            // On a client, StartGame only shows the loading screen. This ChangeLevel then queues
            // the host's level with the host's save and sends nothing, since it runs on a client.
            StartGame(diff, players, modId);
            ChangeLevel(levelId, 0, levelSave);
        }

        public void ClientDropin(int peerId, string name)
        {
            // The slot of the peer id is reused. LoadingLevel stays set until the player spawns.
            PlayerInfo info = Players[peerId];
            info.Name = name;
            info.Disconnected = false;
            info.DroppingIn = true;
            info.LoadingLevel = true;
            ChatWidget.AddSystemLine(LanguageManager.Get("status-conned", "name", name));
        }

        /// <summary>
        /// Host: the player who dropped in has loaded the level; they get the others' actors and
        /// their own.
        /// </summary>
        public void FinishedDroppingIn(int peerId)
        {
            // Only the new peer is sent the existing actors. Respawn then revives the new player
            // and sends its own spawn to everyone.
            Players[peerId].DroppingIn = false;
            foreach (PlayerInfo info in Players)
                if (info.Actor != null && !info.Actor.IsDisposed)
                    Network.SendToPeer(peerId, "SpawnPlayer", info.PeerID, info.Actor.Position, info.Actor.NodeId);
            Respawn(Players[peerId]);
        }

        public void ClientDisconnected(int peerId, string reason)
        {
            // A disconnect outside a game, or from a peer id with no slot, is ignored.
            if (Players == null || peerId >= Players.Count)
                return;
            PlayerInfo info = Players[peerId];
            // The entry stays in Players so that the other peer ids still index the right slots.
            info.Disconnected = true;
            if (info.Actor != null && !info.Actor.IsDisposed)
                world.Remove(info.Actor);
            ChatWidget.AddSystemLine(LanguageManager.Get("status-disced", "name", info.Name));
            // A load still waiting for players (its loading screen is up) waits for them no more.
            if (GetMenu<LoadingMenu>() != null)
                CheckFinishedLoading();
        }

        /// <summary>
        /// The connection lost a peer: the lobby handles it there; in a game the host tells the
        /// others, and a player who lost the host goes back to the main menu.
        /// </summary>
        public void OnDisconnect(int peerId, string reason)
        {
            LobbyMenu lobby = GetMenu<LobbyMenu>();
            if (lobby != null)
                lobby.OnDisconnect(peerId, reason);
            else if (Network.IsServer)
            {
                // The other players hear of it before the host removes the actor locally.
                Network.SendToAll("ClientDisconnected", peerId);
                ClientDisconnected(peerId, reason);
            }
            else if (Players != null && peerId == 0)
            {
                // Peer 0 is the host. The reason "kick" picks the kicked message; any other reason
                // shows the connection-lost one.
                ResetGame(true);
                SetMenu(MenuType.MESSAGE, LanguageManager.Get("msg.t-lost"), LanguageManager.Get(reason == "kick" ? "msg.m-kicked" : "msg.m-lost"));
            }
        }

        private void SetMod(ModificationInfo mod)
        {
            // The same campaign again skips the costly reload of resources.
            if (modList.CurrentMod == mod)
                return;
            modList.CurrentMod = mod;
            // A null campaign clears the modification path before resources reload; the drawer's
            // cached level data and every menu are then rebuilt from the new resources.
            resources.Context.SetModification(mod == null ? null : mod.Path);
            resources.LoadResources();
            WorldDrawer.FlushLevel();
            ReloadUI();
        }

        #endregion

        #region Levels

        /// <summary>
        /// Plays the current level of the level list again from its start.
        /// </summary>
        public void ChangeLevel()
        {
            // A null id keeps the current level and reloads it at its current start point id.
            ChangeLevel(null, lvlList.StartPointId, null);
        }

        public void ChangeLevel(string id)
        {
            ChangeLevel(id, 0);
        }

        public void ChangeLevel(string id, int startId)
        {
            ChangeLevel(id, startId, null);
        }

        /// <summary>
        /// Goes to a level at one of its start points. Without a save, a level played before
        /// comes back as it was left. The level loads on the next update, once the loading
        /// screen has been drawn; a wrong id throws at once.
        /// </summary>
        public void ChangeLevel(string id, int startId, SValue save)
        {
            // With a null id the selected level stays; SetLevel also gets the current world and
            // minimap for the level being left.
            if (id != null)
                lvlList.SetLevel(id, startId, world, mapObs);
            // A checkpoint only counts in its own level.
            spawnPos = null;
            // The host tells the clients to show their loading screens too.
            if (!Network.IsClient)
                Network.SendToAll("StartLoadingLevel");
            StartLoadingLevel();
            // Set last; the closure keeps save until Update runs it after the loading screen has
            // been drawn.
            pendingLoad = () => LoadLevel(save);
        }

        public void StartLoadingLevel()
        {
            // Disconnected players are never waited for.
            foreach (PlayerInfo info in Players)
                info.LoadingLevel = !info.Disconnected;
            // Guards against stacking a second loading menu during a drop-in or a repeated change.
            if (GetMenu<LoadingMenu>() == null)
                SetMenu(MenuType.LOADING);
        }

        private void ClearWorld()
        {
            physics.Reset();
            EventSystem.Instance.Clear();
            // Node ids count from 0 again in the new world.
            WorldObject.NodeCount = 0;
            world = new WorldNodeLeaf(null, new Point(0, 0));
            EnemyHiveMind.Instance.BaseWorld = world;
        }

        private void LoadLevel(SValue save)
        {
            // An explicit save wins; otherwise the level list's stored state for this level is
            // used, which may be null.
            SObject levelSave = save == null ? lvlList.GetLevelSave(lvlList.LevelID) : save.GetObject();
            // The players load what the host loads.
            if (Network.IsServer)
                Network.SendToAll("StartLevel", lvlList.LevelID, lvlList.StartPointId, levelSave == null ? new SValue() : (SValue)levelSave);

            ClearWorld();
            foreach (PlayerInfo info in Players)
                info.Actor = null;
            // Reset so that only a start point found in the new level is used.
            lvlList.StartPoint = null;
            mapObs = lvlList.LoadLevel(world, WorldDrawer, null, levelSave);
            // The tree may have grown a parent while loading, so world is moved to the top.
            while (world.Parent != null)
                world = world.Parent;
            pathfinder = new Pathfinder(world);
            particles = new ParticleSystem(world);
            cam.Reset(new GameCameraBehaviour(), false);

            // The local player is done. A client reports to the host; the host checks whether
            // everyone is ready.
            foreach (PlayerInfo info in Players)
                if (info.IsLocalPlayer)
                    info.LoadingLevel = false;
            if (Network.IsClient)
                Network.SendToHost("FinishedLoading");
            else
                CheckFinishedLoading();
        }

        /// <summary>
        /// Host: once no player is still loading, the living players enter the level.
        /// </summary>
        public void CheckFinishedLoading()
        {
            // Clients never spawn. A non-null pendingLoad means the host has not loaded yet, and
            // any connected player still loading also holds everyone back.
            if (Network.IsClient || pendingLoad != null || Players.Exists(p => p.LoadingLevel && !p.Disconnected))
                return;
            // Dead players are left out here; their death delay brings them back.
            foreach (PlayerInfo info in Players)
                if (!info.Disconnected && !info.Dead)
                    Spawn(info);
            CloseMenu(MenuType.LOADING);
            // Fired only once the players are in, so level scripts reacting to it find the actors.
            EventSystem.Instance.FireEvent("LevelLoaded");
        }

        #endregion

        #region Saves

        /// <summary>
        /// Writes saves/name.xml; a checkpoint saves with no name as "autosave".
        /// </summary>
        public void SaveGame(string name)
        {
            SObject modifiers = new SObject();
            // Every public field of GameModifiers is saved by name; each field must be a bool, or
            // the cast throws.
            foreach (FieldInfo field in typeof(GameModifiers).GetFields())
                modifiers.Set(field.Name, (bool)field.GetValue(GameModifiers));

            SObject save = new SObject();
            save.Set("version", ResourceContext.SaveVersion);
            save.Set("modification", modList.CurrentMod.ID);
            save.Set("difficulty", (int)tweakData.Difficulty);
            save.Set("modifiers", modifiers);
            save.Set("players", PlayerInfo.Save(Players));
            save.Set("level", lvlList.LevelID);
            save.Set("start-id", lvlList.StartPointId);
            // Keeps the state of the levels visited, so LoadGame can restore them through
            // lvlList.Load.
            save.Set("levels", lvlList.Save(world, mapObs));
            // Written only when a checkpoint is set; LoadGame reads a missing spawn-x as no
            // checkpoint.
            if (spawnPos != null)
            {
                save.Set("spawn-x", spawnPos.Value.X);
                save.Set("spawn-y", spawnPos.Value.Y);
            }

            // Relative to the working directory; it is created if it does not exist.
            Directory.CreateDirectory("saves");
            using (StreamWriter writer = new StreamWriter(Path.Combine("saves", (name ?? "autosave") + ".xml")))
                SValue.SaveXML(save, writer, "");
        }

        /// <summary>
        /// Plays a save alone, from where it was saved.
        /// </summary>
        public void LoadGame(string name)
        {
            SObject save;
            // The file is read before ResetGame, so a missing or broken save throws while the
            // current game still runs.
            using (StreamReader reader = new StreamReader(Path.Combine("saves", name + ".xml")))
                save = SValue.FromXMLFile(reader).GetObject();

            // false: no main menu opens, because the HUD follows.
            ResetGame(false);
            foreach (FieldInfo field in typeof(GameModifiers).GetFields())
                field.SetValue(GameModifiers, save.Get("modifiers").GetObject().Get(field.Name).GetBoolean());
            SetMod(modList.GetModification(save.Get("modification").GetString()));
            Players = PlayerInfo.Load(save.Get("players"), 0, true);
            tweakData.SetDifficulty((Difficulty)save.Get("difficulty").GetInteger());
            lvlList = new LevelList(resources.Context, "levels.xml");
            // The stored level states come back first, so ChangeLevel with a null save loads the
            // saved level as it was.
            lvlList.Load(null, save.Get("levels"));

            SetMenu(MenuType.HUD);
            ChangeLevel(save.Get("level").GetString(), save.Get("start-id").GetInteger(), null);
            // Restored after ChangeLevel, because ChangeLevel clears spawnPos.
            spawnPos = save.Get("spawn-x").IsNull() ? (Vector2?)null : new Vector2(save.Get("spawn-x").GetFloat(), save.Get("spawn-y").GetFloat());
        }

        #endregion

        #region Loop

        public void Update(int ms)
        {
            if (loadingShown)
            {
                // Cleared before load runs, because LoadLevel ends in CheckFinishedLoading, which
                // returns early while pendingLoad is set.
                loadingShown = false;
                Action load = pendingLoad;
                pendingLoad = null;
                load();
            }
            // Loading or updating may give the tree a new root, so world is moved to the top.
            while (world.Parent != null)
                world = world.Parent;

            // These services are pumped even while paused, so network messages and sound keep
            // flowing in menus.
            SteamManager.Update();
            MasterServerCommunicator.Update();
            Network.Update();
            SoundEngine.Update();

            // The open console takes the keyboard.
            bool console = InGameConsole.Instance.IsActive;
            // While the console is open, neither the controls nor any menu gets input.
            Controls.Update(!console);
            // A copy, so menus opened or closed during these updates take effect next frame; only
            // the last index gets the controls.
            var current = menus.ToArray();
            for (int i = 0; i < current.Length; i++)
                current[i].Item2.Update(ms, !console && i == current.Length - 1);
            InGameConsole.Instance.Update(ms);

            // The game pauses with no game running, with the console's pause variable set, or with
            // any open menu asking for it.
            paused = Players == null || InGameConsole.Instance.GetVar("pause") || menus.Exists(m => m.Item2.PauseGame);
            if (!paused)
            {
                time += ms;
                EventSystem.Instance.Update(ms);
                // Pathfinding steps bracket the world update, and the grid then advances by the
                // elapsed time.
                pathfinder.BeginPathfindStep();
                // Only the part of the world around the view is awake.
                world.Ping(new RectangleF(cam.X - 20, cam.Y - 20, cam.W + 40, cam.H + 40), time);
                world.Purge(time, 5000);
                world.Update(ms);
                world.UpdateFinalize();
                pathfinder.FinishPathfindStep();
                pathfinder.GridStep(ms);
                particles.Update(ms);
                mapObs.Update(ms);
                UpdateDeaths(ms);
                WorldDrawer.Update(ms);
                // syncTimer counts down only while the host is unpaused and resets to 1000 ms
                // after each sync.
                if (Network.IsServer && (syncTimer -= ms) <= 0)
                {
                    syncTimer = 1000;
                    SyncActors();
                }
            }
            // The camera moves even while paused.
            cam.Update(ms);
        }

        /// <summary>
        /// Host: tells the players where the enemies are and whom they chase.
        /// </summary>
        private void SyncActors()
        {
            // Three parallel lists, one entry per enemy, in the same order.
            List<object> ids = new List<object>(), positions = new List<object>(), targets = new List<object>();
            world.ExecuteOnAllChildLeafs(leaf =>
            {
                foreach (WorldObject obj in leaf.Items)
                {
                    WorldActor actor = obj as WorldActor;
                    BaseEnemyBehavior ai = actor == null ? null : actor.Behaviour as BaseEnemyBehavior;
                    // Only live actors with enemy AI are synced.
                    if (ai == null || actor.IsDisposed)
                        continue;
                    ids.Add(actor.NodeId);
                    positions.Add(actor.Position);
                    // The index of the chased player in Players, or -1 when the target is no
                    // player actor.
                    targets.Add(Players.FindIndex(p => p.Actor != null && p.Actor == ai.Target));
                }
            });
            // Sent even when no enemy was found.
            Network.SendToAll("SyncActors", ids.ToArray(), positions.ToArray(), targets.ToArray());
        }

        public void Draw(int ms)
        {
            if (Players != null)
            {
                // Physics steps while the world draws.
                WorldDrawer.BeginFrame();
                // While paused, 0 ms is passed, so the physics that steps during drawing stands
                // still.
                WorldDrawer.Draw(paused ? 0 : ms, cam, world, mapObs);
                WorldDrawer.EndFrame(cam);
            }
            else
                WorldDrawer.DrawNothing();

            // The console's hidegui variable hides every menu, but the console itself still draws.
            if (!InGameConsole.Instance.GetVar("hidegui"))
                foreach (var m in menus)
                    menuDrawer.DrawMenu(m.Item2);
            InGameConsole.Instance.Draw(ms);

            // ms > 0 prevents division by zero. Integer division: a 16 ms frame shows 62 fps.
            if (InGameConsole.Instance.GetVar("drawfps") && ms > 0)
            {
                Matrix4 identity = Matrix4.Identity;
                // Resets the current OpenGL matrix so the counter is not drawn through the last
                // transform.
                GL.LoadMatrix(ref identity);
                drawer.Begin();
                drawer.DrawString(font, (1000 / ms) + " fps", new Vector2(5, 5), Color.White);
                drawer.End();
            }
            // Set after the frame is drawn, so the loading menu opened by ChangeLevel is on screen
            // before the next Update runs the load.
            loadingShown = pendingLoad != null;
        }

        #endregion
    }
}
