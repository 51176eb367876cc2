/*
 * Displays bitmap text whose widget size follows the rendered string, with a producer that builds
 * it from a "text" XML element. Setting the text rebuilds the string within the width limit and
 * resizes the widget to match. The producer resolves the font, optionally translates the text
 * through the language manager, then runs the shared finalization.
 */
using TiltedEngine.BitmapText;
using System.Xml.Linq;

namespace ARPGGame.GUI
{
	public class TextWidget : Widget
	{
		BitmapFont font;
		int maxWidth;

		BitmapString text;
		public override BitmapString Text
		{
			get
			{
				return text;
			}
		}

		public TextWidget(BitmapFont font, int maxWidth)
		{
			this.font = font;
			this.maxWidth = maxWidth;
		}

		public void SetText(string text)
		{
			// Width and Height come from the rendered string, so layout depends on calling SetText
			// before the widget is measured.
			var str = font.MakeText(maxWidth, text);
			this.text = str;
			this.Width = str.Width;
			this.Height = str.Height;
		}

		public void SetText(BitmapString text)
		{
			this.text = text;
			this.Width = text.Width;
			this.Height = text.Height;
		}
	}

	/// <summary>
	/// WidgetProducer which creates TextWidgets
	/// Loads in from XML
	/// </summary>
	public class TextWidgetProducer : WidgetProducer
	{
		public override string Name
		{
			get { return "text"; }
		}


		public override Widget Produce(WidgetLoadingContext c, TiltedEngine.ResourceBank res, XElement child)
		{
			var font = res.GetFont(GetAttributeString(c, child, "font", null));
			// A missing or unknown font yields no widget at all.
			if (font == null)
				return null;

			string untranslatedText = GetAttributeString(c, child, "text", "");
			// Without a width attribute the limit is int.MaxValue, so the text has no practical
			// width limit.
			int maxWidth = GetAttributeInt(c, child, "width", int.MaxValue);

			var widget = new TextWidget(font, maxWidth);
			// Empty text skips SetText, leaving the text null and the size at its defaults.
			if (!string.IsNullOrEmpty(untranslatedText))
			{
				if (GetAttributeBool(c, child, "ignore-lang", false))
					widget.SetText(untranslatedText);
				else
					widget.SetText(LanguageManager.Get(untranslatedText));
			}

			Finalize(c, widget, child);

			return widget;
		}
	}
}
