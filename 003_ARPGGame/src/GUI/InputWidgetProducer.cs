/*
 * Builds an InputWidget from an "input" GUI element and returns null when the named font is
 * missing. Width and max_chars default to int.MaxValue, and text_change names the menu function
 * called on edits.
 */
using TiltedEngine;
using System.Xml.Linq;

namespace ARPGGame.GUI
{
    public class InputWidgetProducer : WidgetProducer
    {
        public override string Name { get { return "input"; } }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement child)
        {
            var font = res.GetFont(GetAttributeString(c, child, "font", null));
            if (font == null)
            {
                return null;
            }

            int width = GetAttributeInt(c, child, "width", int.MaxValue);
            int maxChars = GetAttributeInt(c, child, "max_chars", int.MaxValue);

            var wid = new InputWidget(font, width, c.GUILoader.Menu.GetFunction(GetAttributeString(c, child, "text_change", null)),
                maxChars);
            Finalize(c, wid, child);
            return wid;
        }
    }
}
