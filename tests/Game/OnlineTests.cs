/*
 * Tests networking. One test uses a master server started as a separate process. The others run
 * two or three complete games, each in its own AppDomain, talking over loopback. A GameInstance
 * lives in a new domain and is driven across the boundary by reference, so each member call runs
 * against that domain's own static game, menus and network. Lobby hosts in one instance and joins
 * from another. It hands the test a wait helper that updates both, and closes both afterwards even
 * if the test fails. Waits poll up to 500 times with 10 ms sleeps, so a stalled exchange ends
 * after about five seconds and fails the following assertion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ARPGGame;
using ARPGGame.GUI;
using ARPGGame.Menus;
using TiltedEngine.Drawing;
using Xunit;
using Window = ARPGGame.ARPGGame;

namespace Tests.Game
{
    /// <summary>
    /// One game (window and GameBase) in its own AppDomain, since the game, its menus and the
    /// network are static.
    /// </summary>
    public class GameInstance : MarshalByRefObject
    {
        /// <summary>
        /// The assets folder sits two levels above the test assembly's folder.
        /// </summary>
        static readonly string Assets = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(GameInstance).Assembly.Location), "..", "..", "assets"));
        Window window;

        GameBase Game => window.game;
        LobbyMenu Lobby => Game.GetMenu<LobbyMenu>();

        public static GameInstance Create(string name, int version = 0)
        {
            // Without an entry assembly OpenTK names the X11 window after the assembly the domain's name ends with.
            var domain = AppDomain.CreateDomain(typeof(GameInstance).Assembly.ManifestModule.Name, null, AppDomain.CurrentDomain.SetupInformation);
            // CreateInstanceAndUnwrap returns a proxy, so Open and every later call run inside the
            // new domain.
            var game = (GameInstance)domain.CreateInstanceAndUnwrap(typeof(GameInstance).Assembly.FullName, typeof(GameInstance).FullName);
            game.Open(name, version);
            return game;
        }

        void Open(string name, int version)
        {
            // Statics are per AppDomain, so a nonzero version changes NetworkVersion for this game
            // only; 0 keeps the default.
            if (version != 0)
                typeof(ResourceContext).GetField("NetworkVersion").SetValue(null, version);
            // A new temp folder with a bin subfolder becomes the current directory before the
            // window opens.
            string dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"), "bin");
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            window = new Window(Assets, null) { Username = name };
            window.game = new GameBase(window, Assets, null);
        }

        /// <summary>
        /// Hosting and joining differ only in the second argument, true here and false in Join.
        /// Both pass 4, matching the four slots the lobby shows.
        /// </summary>
        public void Host() => Game.SetMenu(MenuType.LOBBY, true, false, 4);

        public void Join(string address = "127.0.0.1")
        {
            // The address is stored before the lobby menu opens.
            LobbyMenu.iHost = address;
            Game.SetMenu(MenuType.LOBBY, false, false, 4);
        }

        /// <summary>
        /// Update without drawing; Frame is used once a level has to load.
        /// </summary>
        public void Update() => Game.Update(16);

        /// <summary>
        /// Update and draw: a level loads once the loading screen has been drawn.
        /// </summary>
        public void Frame()
        {
            // Several game windows are driven from the test thread, so this window's GL context is
            // made current before drawing.
            window.MakeCurrent();
            Game.Update(16);
            Game.Draw(16);
        }

        public bool InLobby => Lobby != null;

        /// <summary>
        /// name:ready of each lobby slot, "-" for an empty one.
        /// </summary>
        public string Slots => string.Join(",", Lobby.slots.Select(s => s == null ? "-" : s.Name + ":" + s.Ready));

        public void Ready()
        {
            // The ready checkbox is the first child of the ready widget. It is checked, then
            // passed to the lobby's ready function.
            var box = (CheckboxWidget)Lobby.Document.GetWidget("ready").Children[0];
            box.Checked = true;
            Lobby.GetFunction("ready")(box);
        }

        public void Start() => Lobby.GetFunction("start")(null);

        /// <summary>
        /// Slots count from 0, so Kick(2) removes the third entry of Slots.
        /// </summary>
        public void Kick(int slot) => Lobby.GetFunction("kick")(Lobby.Document.GetWidget("slot" + slot).GetWidget("kick").Children[0]);

        /// <summary>
        /// Whether a message box shows the language string of that key.
        /// </summary>
        public bool Shows(string key)
        {
            MessageMenu box = Game.GetMenu<MessageMenu>();
            // Reads the open MessageMenu's private message field through reflection and compares
            // it to the language string for the key. With no open message box the result is false.
            return box != null && (string)typeof(MessageMenu).GetField("message", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box) == LanguageManager.Get(key);
        }

        /// <summary>
        /// name:local of each player once the game started.
        /// </summary>
        public string Players => Game.Players == null ? null : string.Join(",", Game.Players.Select(p => p.Name + ":" + p.IsLocalPlayer));

        /// <summary>
        /// The node id of each player's actor, "-" for none, "left" for a player who left.
        /// </summary>
        public string Actors => string.Join(",", Game.Players.Select(p => p.Disconnected ? "left" : p.Actor == null ? "-" : p.Actor.NodeId.ToString()));

        public void Close() => Game.ResetGame(false);
    }

    public class OnlineTests
    {
        /// <summary>
        /// Checks done before each step, for at most 500 steps with 10 ms between them.
        /// </summary>
        static void Wait(Func<bool> done, Action step)
        {
            for (int i = 0; i < 500 && !done(); i++)
            {
                step();
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void MasterServerListsTheReportedGame()
        {
            // Binding port 0 makes the system choose a free port. It is read and then released so
            // that the server process can take it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(OnlineTests).Assembly.Location), "..", "..", "bin", "MasterServer.exe");
            // Runs the server under mono with the port as its argument, and redirects output so
            // the first line can be read.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process server = Process.Start(info))
            {
                try
                {
                    server.StandardOutput.ReadLine(); // it listens once it says so
                    // The communicator is pointed at the local server before Initialize.
                    MasterServerCommunicator.masterServer = "http://127.0.0.1:" + port + "/hwms/";
                    MasterServerCommunicator.Initialize();

                    string id = null;
                    // The callback receives the address the server recorded for the lobby,
                    // expected to be loopback.
                    MasterServerCommunicator.ReportLobby(r => id = r, "Tester's Game", "Tester", 2, "main");
                    Wait(() => id != null, MasterServerCommunicator.Update);
                    Assert.Equal("127.0.0.1", id);

                    List<ServerSlot> games = null;
                    MasterServerCommunicator.FetchGames(r => games = r.ToList());
                    Wait(() => games != null, MasterServerCommunicator.Update);
                    ServerSlot game = Assert.Single(games);
                    // The single listing must carry every value passed to ReportLobby.
                    Assert.Equal(new object[] { "127.0.0.1", "Tester's Game", "Tester", 2, "main" }, new object[] { game.IP, game.Name, game.Host, game.NumPlayers, game.Map });

                    // Closed listings end their requests, so the server is still reached after them.
                    MasterServerCommunicator.CloseServerListing();
                    MasterServerCommunicator.CloseServerListing();
                    games = null;
                    MasterServerCommunicator.FetchGames(r => games = r.ToList());
                    Wait(() => games != null, MasterServerCommunicator.Update);
                    Assert.NotNull(games);
                }
                finally
                {
                    // The server is killed only if it is still running; the using block disposes
                    // the Process object either way.
                    if (!server.HasExited)
                        server.Kill();
                }
            }
        }

        /// <summary>
        /// Hosts a lobby and joins it from a second game, then plays the test with both updating.
        /// </summary>
        static void Lobby(int clientVersion, Action<GameInstance, GameInstance, Action<Func<bool>>> play)
        {
            // Only the client can be given a different network version.
            GameInstance host = GameInstance.Create("Hosting"), client = GameInstance.Create("Joining", clientVersion);
            try
            {
                host.Host();
                client.Join();
                // The wait helper updates the host and then the client on each step.
                play(host, client, done => Wait(done, () => { host.Update(); client.Update(); }));
            }
            finally
            {
                client.Close();
                host.Close();
            }
        }

        [Fact]
        public void HostAndClientLobbiesAgreeOnPlayersAndStart()
        {
            Lobby(0, (host, client, wait) =>
            {
                // Both sides must show the same four-slot view: the host ready, the joiner not
                // yet.
                wait(() => client.Slots.StartsWith("Hosting:True,Joining:False") && host.Slots == client.Slots);
                Assert.Equal("Hosting:True,Joining:False,-,-", host.Slots);
                Assert.Equal(host.Slots, client.Slots);

                client.Ready();
                // The client's ready state must reach the host before the game is started.
                wait(() => host.Slots.StartsWith("Hosting:True,Joining:True"));
                host.Start();
                wait(() => client.Players != null);
                // Each side lists both players and marks only its own as local.
                Assert.Equal("Hosting:True,Joining:False", host.Players);
                Assert.Equal("Hosting:False,Joining:True", client.Players);
            });
        }

        [Fact]
        public void PlayerWhoLeavesARunningGameLeavesTheOthersInPlace()
        {
            Lobby(0, (host, client, wait) =>
            {
                wait(() => client.Slots.StartsWith("Hosting:True,Joining:False"));
                client.Ready();
                wait(() => host.Slots.StartsWith("Hosting:True,Joining:True"));
                host.Start();
                // Frames instead of updates, because actors exist only once the level has loaded;
                // the wait ends when every player on the host has an actor.
                Wait(() => client.Players != null && !host.Actors.Contains("-"), () => { host.Frame(); client.Frame(); });
                string hostActor = host.Actors.Split(',')[0];
                Assert.NotEqual("-", hostActor);

                client.Close();
                // Only the host keeps running. It must keep its own actor id and mark the client
                // as left.
                Wait(() => host.Actors.EndsWith("left"), host.Frame);
                Assert.Equal(hostActor + ",left", host.Actors);
            });
        }

        [Fact]
        public void LobbyThatCannotHostOrJoinShowsWhyAndCloses()
        {
            Lobby(0, (host, client, wait) =>
            {
                // A third game tries to host while the first host's lobby is open, and must show
                // err.h-inuse and no lobby.
                GameInstance other = GameInstance.Create("Other");
                other.Host();
                Wait(() => other.Shows("err.h-inuse"), other.Update);
                Assert.True(other.Shows("err.h-inuse"));
                Assert.False(other.InLobby);

                // The reserved .invalid domain never resolves, so the join must show
                // err.j-noaddress and leave no lobby.
                other.Join("nohost.invalid");
                Wait(() => other.Shows("err.j-noaddress"), other.Update);
                Assert.True(other.Shows("err.j-noaddress"));
                Assert.False(other.InLobby);
            });
        }

        [Fact]
        public void KickedPlayerIsToldAndLeavesEveryLobby()
        {
            Lobby(0, (host, client, wait) =>
            {
                GameInstance other = GameInstance.Create("Other");
                other.Join();
                // All three games update on each step, so messages reach every lobby.
                Action all = () => { host.Update(); client.Update(); other.Update(); };
                Wait(() => client.Slots.StartsWith("Hosting:True,Joining:False,Other"), all);
                host.Kick(2);
                // The kicked game must show msg.m-kicked, and the two remaining lobbies must agree
                // again with the third slot empty.
                Wait(() => other.Shows("msg.m-kicked") && client.Slots == host.Slots, all);
                Assert.True(other.Shows("msg.m-kicked"));
                Assert.Equal("Hosting:True,Joining:False,-,-", client.Slots);
                Assert.Equal(host.Slots, client.Slots);
            });
        }

        [Fact]
        public void JoinerOfAnotherVersionIsToldSo()
        {
            // The client's version is one higher than the host's. It is told err.j-version, and
            // the host's lobby keeps only the host.
            Lobby(ResourceContext.NetworkVersion + 1, (host, client, wait) =>
            {
                wait(() => client.Shows("err.j-version"));
                Assert.True(client.Shows("err.j-version"));
                Assert.Equal("Hosting:True,-,-,-", host.Slots);
            });
        }
    }
}
