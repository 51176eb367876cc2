using System;
using ARPGGame.GUI;
using TiltedEngine;
using TiltedEngine.Drawing;

namespace ARPGGame.Menus
{
    /// <summary>
    /// The first menu, at the bottom of the stack: it leads to the lobbies, the server list, the
    /// load and options menus, and out of the game.
    /// </summary>
    public class MainMenu : GameMenu
    {
        /// <summary>
        /// Null until the master server is asked, once, when the game opens.
        /// </summary>
        private static bool? otherVersion;

        public MainMenu(GameBase gameBase, ResourceBank resBank)
            : base(gameBase, resBank)
        {
            if (otherVersion != null)
                return;
            otherVersion = false;
            MasterServerCommunicator.CheckVersion(v =>
            {
                otherVersion = v != ResourceContext.NetVersion;
                ShowVersion();
            });
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/main.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            ShowVersion();
        }

        private void ShowVersion()
        {
            ((TextWidget)Document.GetWidget("version")).SetText(otherVersion == true ? LanguageManager.Get("mm.otherversion", "version", ResourceContext.Version) : ResourceContext.Version);
        }

        /// <summary>
        /// Nothing lies below the main menu, so it stays open.
        /// </summary>
        public override void Back()
        {
        }

        public override Action<Widget> GetFunction(string name)
        {
            // The lobby arguments are host, local and the number of players.
            switch (name)
            {
                case "single":
                    return a => game.SetMenu(MenuType.LOBBY, true, true, 1);
                case "local":
                    return a => game.SetMenu(MenuType.LOBBY, true, true, 4);
                case "host":
                    return a => game.SetMenu(MenuType.LOBBY, true, false, 4);
                case "join":
                    // Joins the address the console's setjoin gave.
                    return a => game.SetMenu(MenuType.LOBBY, false, false, 4);
                case "servers":
                    return a => game.SetMenu(MenuType.SERVER_LIST);
                case "load":
                    return a => game.SetMenu(MenuType.LOAD);
                case "options":
                    return a => game.SetMenu(MenuType.OPTIONS);
                case "quit":
                    return a => ARPGGame.Instance.Exit();
            }
            return null;
        }
    }
}
