/*
 * Builds a ButtonWidget from a "button" XML element. It reads up to four image attributes with
 * fallbacks and turns the click and focus attribute names into handlers through the loading menu.
 * Finalize then applies position, visibility and id.
 */
using System;
using System.Xml.Linq;
using TiltedEngine;

namespace ARPGGame.GUI
{
    /// <summary>
    /// Used to load button widgets from the game's GUI xml schema
    /// </summary>
    public class ButtonWidgetProducer : WidgetProducer
    {
        public override string Name { get { return "button"; } }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            // Get required attributes
            Sprite normal = GetAttributeSprite(c, res, ele, "img_normal", null);
            // Missing images fall back along a chain: focus falls back to normal, down to focus
            // (so to normal when both are absent), and disabled to normal.
            Sprite focus = GetAttributeSprite(c, res, ele, "img_focus", normal);
            Sprite down = GetAttributeSprite(c, res, ele, "img_down", focus);
            Sprite disabled = GetAttributeSprite(c, res, ele, "img_disabled", normal);
            bool enabled = GetAttributeBool(c, ele, "enabled", true);

            // Without a normal image no button is made, and Finalize is skipped as well.
            if (normal == null) return null;

            Action<Widget> click = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "click", null)), 
                focu = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "focus", null));

            // Build the widget
            ButtonWidget widget = new ButtonWidget(normal, focus, down, disabled, enabled, click, focu);

            Finalize(c, widget, ele);
            
            return widget;
        }
    }
}
