/*
 * Pause menu loaded from escape.xml. Its buttons get their actions by name through GetFunction:
 * options opens the options menu, close shuts this menu, and quit resets the game.
 */
using System;
using System.Xml.Linq;
using ARPGGame.GUI;
using TiltedEngine;

namespace ARPGGame.Menus
{
    public class EscapeMenu : GameMenu
    {
        public EscapeMenu(GameBase gameBase, ResourceBank resBank)
            : base(gameBase, resBank)
        { }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            XDocument document = resBank.Context.LoadXML("menus/gui/escape.xml", new ErrorLogger());
            // The layout size is the window size divided by MenuScale, matching the scaled matrix
            // the menu is drawn with.
            Document = loader.LoadGUI(document, game.Width / MenuScale, game.Height / MenuScale);
        }

        public override void Back()
        {
            game.CloseMenu(MenuType.ESCAPE);
        }

        public override Action<Widget> GetFunction(string name)
        {
            switch (name)
            {
                case "options":
                    return a => game.SetMenu(MenuType.OPTIONS);
                case "close":
                    return a => Back();
                case "quit":
                    return a => game.ResetGame(true);
            }
            // An unknown or null name gives no handler.
            return null;
        }
    }
}
