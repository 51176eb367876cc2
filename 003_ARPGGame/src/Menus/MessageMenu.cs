/*
 * Shows a message with a title and text, laid out from menus/gui/message.xml, and closes itself
 * through the game when its "close" function fires.
 */
using ARPGGame.GUI;
using TiltedEngine;

namespace ARPGGame.Menus
{
    public class MessageMenu : GameMenu
    {
        private string title;
        private string message;

        public MessageMenu(GameBase gameBase, ResourceBank resBank, string title, string message)
            : base(gameBase)
        {
            this.title = title;
            this.message = message;
            LoadGUI(new GUILoader(resBank, this), resBank);
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            // The layout is sized in menu units, the window size divided by MenuScale. The title
            // and message widgets must be TextWidgets or the casts throw.
            this.Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/message.xml", new ErrorLogger()), this.game.Width / GameMenu.MenuScale, this.game.Height / GameMenu.MenuScale);
            ((TextWidget)this.Document.GetWidget("title")).SetText(this.title);
            ((TextWidget)this.Document.GetWidget("message")).SetText(this.message);
        }

        public override void Back()
        {
            this.game.CloseMenu(MenuType.MESSAGE);
        }

        public override System.Action<Widget> GetFunction(string name)
        {
            // Any other name yields null.
            if (name == "close")
                return new System.Action<Widget>(a => this.Back());
            else
                return null;
        }
    }
}
