/*
 * Opens the game window on the shipped assets inside WindowDomain.Run and checks two things. The
 * first is that resource loading collects no errors and every listed menu opens, since a menu
 * throws when its file lacks a widget it looks up. The second is that a PlayMusic script node
 * starts the single shipped music track, and the stopmusic console command then clears it. Each
 * test opens its own window through StartTests.Open and disposes it at the end of its using block.
 */
using System.Linq;
using System.Reflection;
using ARPGGame;
using ARPGGame.Menus;
using ARPGGame.ScriptNodes;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects.ScriptNodes;
using Xunit;
using Window = ARPGGame.ARPGGame;

namespace Tests.Assets
{
    /// <summary>
    /// Opens the game window (it needs a display) on the shipped assets.
    /// </summary>
    public class AssetsTests
    {
        [Fact]
        public void EveryFileLoadsAndEveryMenuFindsItsWidgets()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = Tests.Game.StartTests.Open())
                {
                    GameBase game = window.game;
                    Assert.Empty(game.resources.GetAllErrors());

                    // A menu looks its widgets up as it opens and throws on one its file lacks.
                    foreach (MenuType type in new[] { MenuType.OPTIONS, MenuType.ESCAPE, MenuType.LOAD, MenuType.SERVER_LIST, MenuType.LOADING })
                        game.SetMenu(type);
                    // These menus take arguments, so they are opened one by one outside the loop.
                    game.SetMenu(MenuType.MESSAGE, "title", "text");
                    game.SetMenu(MenuType.LOBBY, true, true, 4);
                    var player = new PlayerInfo("Tester", new SharedPlayerInfo(), PlayerClass.WIZARD, 0, new PlayerTweakData(PlayerClass.WIZARD), 0, 0, true);
                    player.Money = 1000;
                    // The player has 1000 money; the shop must then show its widget slot6.
                    game.SetMenu(MenuType.SHOP, player, null);
                    Assert.True(game.GetMenu<ShopMenu>().Document.GetWidget("slot6").Visible);
                }
            });
        }

        [Fact]
        public void PlayMusicNodePlaysTheShippedMusicUntilStopmusic()
        {
            WindowDomain.Run(() =>
            {
                using (Window window = Tests.Game.StartTests.Open())
                {
                    var res = window.game.resources;
                    // Single() fails unless exactly one music name ships; that name is the node's
                    // only parameter.
                    var node = (PlayMusic)new ARPGScriptNodeTypeCollection(null, res).GetType("PlayMusic").DoProduceWithParams(res.GetAllMusicNames().Single(), null);
                    node.Initialize(null);
                    node.OnExecute();
                    // SoundEngine keeps the playing MusicInstance in this private static field, so
                    // the test reads it by reflection.
                    FieldInfo current = typeof(SoundEngine).GetField("currMusic", BindingFlags.NonPublic | BindingFlags.Static);
                    Assert.True(((MusicInstance)current.GetValue(null)).Playing);

                    InGameConsole.Instance.ConsumeCommand("stopmusic");
                    // After stopmusic the field must be back to null.
                    Assert.Null(current.GetValue(null));
                }
            });
        }
    }
}
