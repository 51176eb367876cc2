/*
 * Shows a full-screen black loading screen that lists the players who are still loading the level.
 * LoadGUI registers the background producer if needed, loads the layout scaled by MenuScale, sizes
 * and colors the background, and keeps a reference to the "wait" text widget. Every Update
 * rebuilds that text, so it changes as players finish loading or disconnect.
 */
using System.Drawing;
using System.Linq;
using System.Text;
using ARPGGame.GUI;
using OpenTK;
using TiltedEngine;
using TiltedEngine.BitmapText;
using System.Xml.Linq;

namespace ARPGGame.Menus
{
	/// <summary>
	/// LoadingMenu
	/// Handles background of loading a level/waiting for server
	/// </summary>
	public class LoadingMenu : GameMenu
	{
		GUI.TextWidget waiting;

		public override bool HideMouse
		{
			get { return true; }
		}

		public override bool PauseGame
		{
			get { return true; }
		}

		public LoadingMenu(GameBase gameBase, TiltedEngine.ResourceBank resBank)
			: base(gameBase, resBank)
		{
		}

		public override void LoadGUI(GUI.GUILoader loader, TiltedEngine.ResourceBank resBank)
		{
			// The check avoids registering a second producer for "bg" when this menu's GUI is
			// loaded more than once.
			if(!loader.HasProducer(typeof(BGSpriteWidgetProducer)))
				loader.AddWidgetProducer(new BGSpriteWidgetProducer());

			Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/loading.xml", new TiltedEngine.ErrorLogger()),
				game.Width / MenuScale, game.Height / MenuScale);
			var bgWidget = (BGSpriteWidget)this.Document.GetWidget("bg");
			// The extra MenuScale on each side covers any gap left by the integer division used
			// for the layout size.
			bgWidget.SetDimensions(game.Width + MenuScale, Document.Height + MenuScale);
			bgWidget.SetColor(Color.Black);

			waiting = (GUI.TextWidget)Document.GetWidget("wait");
			UpdateWaitingText();
		}

		public override void Update(int ms, bool updateControls)
		{
			base.Update(ms, updateControls);

			UpdateWaitingText();
		}

		private void UpdateWaitingText()
		{
			// do we need to wait on anybody?
			string str = "";

			// Names are joined with ", " and inserted into the "waiting-for" string under the
			// "names" key; with no one pending, the text becomes empty.
			if (game.Players != null)
			{
				StringBuilder sb = new StringBuilder();
				foreach (var curPlr in game.Players)
				{
					// Disconnected players are left out so the screen does not wait on someone who
					// will never finish.
					if (curPlr.LoadingLevel && !curPlr.Disconnected)
					{
						if (sb.Length > 0)
							sb.Append(", ");
						sb.Append(curPlr.Name);
					}
				}

				if (sb.Length > 0)
					str = LanguageManager.Get("waiting-for", new[] { "names", sb.ToString() });
			}
			waiting.SetText(str);
		}



		public override void Back()
		{
			// don't
		}
	}

	/// <summary>
	/// Sprite widget whose tint can be changed at runtime and whose size can be set directly; the
	/// tint starts as white.
	/// </summary>
	public class BGSpriteWidget : GUI.SpriteWidget
	{
		Color color;
		public override System.Drawing.Color SpriteColor
		{
			get { return color; }
		}

		public BGSpriteWidget(Sprite sprite)
			: base(sprite)
		{
			color = Color.White;
		}

		public void SetDimensions(int w, int h)
		{
			this.Width = w;
			this.Height = h;
		}

		public void SetColor(Color c)
		{
			this.color = c;
		}

	}

	/// <summary>
	/// Builds BGSpriteWidgets for "bg" elements and returns null when the image attribute does not
	/// resolve to a sprite.
	/// </summary>
	public class BGSpriteWidgetProducer : GUI.WidgetProducer
	{
		public override string Name
		{
			get { return "bg"; }
		}

		public override GUI.Widget Produce(GUI.WidgetLoadingContext c, TiltedEngine.ResourceBank res, System.Xml.Linq.XElement ele)
		{
			var sprite = base.GetAttributeSprite(c, res, ele, "image", null);
			if (sprite == null)
				return null;

			var spriteEle = new BGSpriteWidget(sprite);
			base.Finalize(c, spriteEle, ele);

			return spriteEle;
		}
	}
}
