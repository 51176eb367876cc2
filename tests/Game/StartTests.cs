/*
 * Checks that command-line arguments become start parameters, then opens real game windows to
 * check that options persist, that level state survives a round trip, and how checkpoints, the
 * console's setlevel command and save/load behave. Open gives each test a fresh temp working
 * folder and a window with a GameBase on the assets. Play starts an easy game with one knight and
 * runs frames so the first level loads. Each window test runs inside WindowDomain.Run, runs Frames
 * after every level change or load, and then asserts on the game's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ARPGGame;
using ARPGGame.Menus;
using OpenTK;
using OpenTK.Input;
using Xunit;
using Window = ARPGGame.ARPGGame;

namespace Tests.Game
{
    public class CommandLineTests
    {
        [Fact]
        public void RunGameArgumentsFillStartParameters()
        {
            // Arguments come as key/value pairs: "l" is the level path, kept whole with its space
            // because it is one array element; "sp" is the spawn position written as XxY, so
            // "12x-3" gives (12, -3); "m" is the modification.
            StartParameters start = Program.ParseArgs(new[] { "l", "/maps/a b/level.xml", "sp", "12x-3", "m", "mymod" });
            Assert.Equal("/maps/a b/level.xml", start.Level);
            Assert.Equal(new Vector2(12, -3), start.SpawnPos);
            Assert.Equal("mymod", start.Modficiation);
            // Without an "l" pair the result is null, even when a modification is given.
            Assert.Null(Program.ParseArgs(new[] { "m", "mymod" }));
        }
    }

    /// <summary>
    /// These open the game window (they need a display) and start the game on the shipped assets,
    /// in a folder of their own: config.xml lands one level above it and saves/ inside it.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Goes two folders up from the test assembly's folder: an assembly in /x/tests/bin gives
        /// /x/tests/bin/../../assets, which resolves to /x/assets.
        /// </summary>
        internal static readonly string Assets = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "..", "..", "assets"));

        internal static Window Open()
        {
            // A new GUID folder per call keeps config.xml and saves/ from one test out of the
            // next, and it must be the current directory before the window is built.
            string dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"), "bin");
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            Window window = new Window(Assets, null);
            window.game = new GameBase(window, Assets, null);
            return window;
        }

        static PlayerInfo Play(GameBase game)
        {
            // Lives is set to 2 before StartGame, and SaveThenLoadRestoresMoneyLivesAndLevel
            // expects exactly that value back after loading.
            var player = new PlayerInfo("Tester", new SharedPlayerInfo(), PlayerClass.KNIGHT, 0, new PlayerTweakData(PlayerClass.KNIGHT), 0, 0, true);
            player.Lives = 2;
            game.StartGame(Difficulty.EASY, new List<PlayerInfo> { player }, game.modList.DefaultMod.ID);
            player.Rejuvenate();
            Frames(game);
            return player;
        }

        // A level change loads after the loading screen has been drawn once.
        static void Frames(GameBase game)
        {
            // One Update alone would not load a new level, because the loading screen must be
            // drawn first; three Update/Draw pairs of 16 each cover that Draw and a later Update.
            for (int i = 0; i < 3; i++)
            {
                game.Update(16);
                game.Draw(16);
            }
        }

        [Fact]
        public void OptionsAreSavedAndReadBack()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = Open())
                {
                    window.Username = "Tester";
                    window.HideCursor = true;
                    window.game.WorldDrawer.MinimapOpacity = 0.25f;
                    ((PlayerKeyboardControlBinding)window.ControlBindings[0]).SetBinding(ControllerAction.Potion, Key.Q);
                    ((PlayerJoystickControlBinding)window.ControlBindings[1]).SetBinding(ControllerAction.Back, 5);
                    // SaveOptions is static and saves the values set on this window.
                    OptionsMenu.SaveOptions();
                }
                // The second window is built without Open, so the current directory stays the same
                // and the config.xml just written is the one read.
                using (Window window = new Window(Assets, null))
                {
                    Assert.Equal("Tester", window.Username);
                    Assert.True(window.HideCursor);
                    // The minimap opacity is read back through its option path; the default 1f
                    // would show here if it had not been saved.
                    Assert.Equal(0.25f, window.GetOption("Game/MinimapOpacity", 1f));
                    Assert.Equal(Key.Q, ((PlayerKeyboardControlBinding)window.ControlBindings[0]).ActionToKey(ControllerAction.Potion));
                    Assert.Equal(5, ((PlayerJoystickControlBinding)window.ControlBindings[1]).ActionToButton(ControllerAction.Back));
                }
            });
        }

        [Fact]
        public void LevelStateIsKeptOnReturn()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = Open())
                {
                    GameBase game = window.game;
                    Play(game);
                    string first = game.lvlList.LevelID;
                    // The whole map is marked as seen here; the next level's grid has unseen
                    // cells, and finding none on return shows the first level's state was kept.
                    game.mapObs.ShowAll();
                    // Takes the first level id that differs from the current one, so the assets
                    // need at least two levels.
                    game.ChangeLevel(game.lvlList.Levels.Keys.First(id => id != first));
                    Frames(game);
                    Assert.NotEqual(first, game.lvlList.LevelID);
                    Assert.Contains(false, game.mapObs.worldGrid.Cast<bool>());

                    game.ChangeLevel(first);
                    Frames(game);
                    Assert.Equal(first, game.lvlList.LevelID);
                    Assert.DoesNotContain(false, game.mapObs.worldGrid.Cast<bool>());
                    Assert.NotNull(game.Players[0].Actor);
                }
            });
        }

        [Fact]
        public void CheckpointCountsOnlyInItsOwnLevel()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = Open())
                {
                    GameBase game = window.game;
                    Play(game);
                    string first = game.lvlList.LevelID;
                    // The checkpoint is 3 units right of the actor, and it is saved in the first
                    // level only.
                    Vector2 checkpoint = game.Players[0].Actor.Position + new Vector2(3, 0);
                    game.spawnPos = checkpoint;
                    game.SaveGame("checkpoint");

                    game.ChangeLevel(game.lvlList.Levels.Keys.First(id => id != first));
                    Frames(game);
                    // In the other level the actor starts at that level's start point, within 0.5,
                    // and not at the checkpoint.
                    Assert.True((game.Players[0].Actor.Position - game.lvlList.StartPoint.Item1).Length < 0.5f);

                    game.LoadGame("checkpoint");
                    Frames(game);
                    Assert.True((game.Players[0].Actor.Position - checkpoint).Length < 0.5f);
                }
            });
        }

        [Fact]
        public void ConsoleSetlevelWithAWrongNameKeepsTheLevel()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = Open())
                {
                    GameBase game = window.game;
                    Play(game);
                    LevelEntry first = game.lvlList.CurrentLevel;
                    // Both the one-word form and the two-word form are tried with an unknown name;
                    // Assert.Same then checks that the level entry object is unchanged.
                    InGameConsole.Instance.ConsumeCommand("setlevel nolevel");
                    InGameConsole.Instance.ConsumeCommand("setlevel x nolevel");
                    Frames(game);
                    Assert.Same(first, game.lvlList.CurrentLevel);

                    // The two-word form with a real id does switch the level.
                    InGameConsole.Instance.ConsumeCommand("setlevel x " + game.lvlList.Levels.Keys.First(id => id != first.Id));
                    Frames(game);
                    Assert.NotSame(first, game.lvlList.CurrentLevel);
                }
            });
        }

        [Fact]
        public void SaveThenLoadRestoresMoneyLivesAndLevel()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = Open())
                {
                    GameBase game = window.game;
                    PlayerInfo player = Play(game);
                    string first = game.lvlList.LevelID;
                    player.Money = 123;
                    game.SaveGame("test");

                    // Money and lives are zeroed and the level is changed, so the asserts can pass
                    // only if LoadGame restores all three.
                    player.Money = 0;
                    player.Lives = 0;
                    game.ChangeLevel(game.lvlList.Levels.Keys.First(id => id != first));
                    Frames(game);
                    game.LoadGame("test");
                    Frames(game);

                    Assert.Equal(123, game.Players[0].Money);
                    Assert.Equal(2, game.Players[0].Lives);
                    Assert.Equal(first, game.lvlList.LevelID);
                    Assert.Equal(Difficulty.EASY, game.tweakData.Difficulty);
                    Assert.NotNull(game.Players[0].Actor);
                }
            });
        }
    }
}
