/*
 * Base for the loaders that turn one GUI XML element into a widget, chosen by Name. Every typed
 * attribute helper goes through GetAttributeString, which also lets a value point at an attribute
 * on an ancestor or on a switched context. A producer calls Finalize after building its widget to
 * apply anchor, offset, visibility and id.
 */
using System;
using System.Drawing;
using System.Xml.Linq;
using OpenTK;
using TiltedEngine;

namespace ARPGGame.GUI
{
    public abstract class WidgetProducer
    {
        public abstract string Name { get; }
        public abstract Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement child);

        protected void Finalize(WidgetLoadingContext c, Widget widget, XElement ele)
        {
            string anchor = GetAttributeString(c, ele, "anchor", "0% 0%");
            string offset = GetAttributeString(c, ele, "offset", "0 0");

            string[] anchors = anchor.Split(' '), offsets = offset.Split(' ');

            // The last character, the percent sign, is dropped: "50% 100%" gives an anchor of
            // (0.5, 1.0). Values outside 0 to 100 are clamped, so 150% becomes 1.
            int xProp = int.Parse(anchors[0].Substring(0, anchors[0].Length - 1));
            int yProp = int.Parse(anchors[1].Substring(0, anchors[1].Length - 1));
            Vector2 pos = new Vector2(xProp / 100f, yProp / 100f);
            pos.X = Math.Max(Math.Min(pos.X, 1), 0);
            pos.Y = Math.Max(Math.Min(pos.Y, 1), 0);

            // Offsets are whole pixels, X then Y; a missing part or a non-number makes this throw.
            int x = int.Parse(offsets[0]);
            int y = int.Parse(offsets[1]);
            Point off = new Point(x,y);

            widget.SetPosition(pos, off);

            widget.Visible = GetAttributeBool(c, ele, "visible", true);
            widget.Id = GetAttributeString(c, ele, "id", null);
        }

        protected string GetAttributeString(WidgetLoadingContext c, XElement ele, string name, string fallback)
        {
            XAttribute a = ele.Attribute(name);

            if (a == null) return fallback;

            string value = a.Value;
            // Each leading colon moves the lookup up one element: "::img" reads attribute img on
            // the grandparent of ele, and gives the fallback if it is not there.
            int depth = 0;

            // Count number of colons
            while (depth < value.Length && value[depth] == ':') depth++;

            // If we have colons, we want to ignore them to use for other things
            if (depth > 0)
            {
                value = value.Substring(depth);

                // If we're using a custom context, switch back before applying the colon stuff
                if (c.ContextSwitch && depth >= c.SwitchDepth)
                {
                    // With a context switch, the first SwitchDepth colons are spent jumping to
                    // OtherContext; with SwitchDepth 1, "::img" reads img on the parent of
                    // OtherContext.
                    depth -= c.SwitchDepth;
                    ele = c.OtherContext;
                }

                while (depth > 0)
                {
                    ele = ele.Parent;
                    depth--;
                }

                a = ele.Attribute(value);

                // Otherwise, return the fall back
                if (a == null) return fallback;
            }

            return a.Value;
        }

        protected bool GetAttributeBool(WidgetLoadingContext c, XElement ele, string name, bool fallback)
        {
            string attrib = GetAttributeString(c, ele, name, null);

            if (attrib == null) return fallback;

            // Only the exact lowercase "true" counts as true; any other value, such as "True", is
            // false.
            return attrib == "true";
        }

        protected int GetAttributeInt(WidgetLoadingContext c, XElement ele, string name, int fallback)
        {
            string attrib = GetAttributeString(c, ele, name, null);

            if (attrib == null) return fallback;

            // A value that is present but not a number makes int.Parse throw rather than use the
            // fallback.
            return int.Parse(attrib);
        }

        protected Sprite GetAttributeSprite(WidgetLoadingContext c, ResourceBank res, XElement ele, string name, Sprite fallback)
        {
            string attrib = GetAttributeString(c, ele, name, null);

            if (attrib == null) return fallback;

            return res.GetSprite(attrib);
        }
    }
}
