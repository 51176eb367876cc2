/*
 * Asks for a player name. LoadGUI fills the input with any stored name and focuses it. Back, also
 * reached through the close action, saves a non-blank name and closes the menu, or else shows a
 * prompt and keeps the focus.
 */
using System;
using TiltedEngine;
using ARPGGame.GUI;

namespace ARPGGame.Menus
{
    public class UsernameMenu : GameMenu
    {
        public UsernameMenu(GameBase gameBase, ResourceBank resBank)
            : base(gameBase, resBank)
        {
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            // The layout size is the game size divided by MenuScale.
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/username.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            InputWidget widget = (InputWidget) Document.GetWidget("username");
            if (ARPGGame.Instance.Username != null)
                widget.SetText(ARPGGame.Instance.Username);
            SetKeyboardFocus(widget);
        }

        public override void Back()
        {
            InputWidget widget = (InputWidget) Document.GetWidget("username");
            // The entered text is stored even when blank. Only a name with visible characters is
            // saved and lets the menu close.
            ARPGGame.Instance.Username = widget.GetText();
            if (!string.IsNullOrWhiteSpace(ARPGGame.Instance.Username))
            {
                OptionsMenu.SaveOptions();
                game.CloseMenu(MenuType.USERNAME);
            }
            else
            {
                Document.GetWidget("needname").Visible = true;
                SetKeyboardFocus(widget);
            }
        }

        public override Action<Widget> GetFunction(string name)
        {
            if (name == "close")
                return a => Back();
            // Unknown action names get null.
            return null;
        }
    }
}
