/*
 * Builds a ScrollWidget from a "scroll" element's width, height and objects attributes, each 0
 * when absent, and from the menu function named by its "scroll" attribute.
 */
using System;
using TiltedEngine;
using System.Xml.Linq;
using OpenTK;

namespace ARPGGame.GUI
{
    public class ScrollWidgetProducer : WidgetProducer
    {
        #region unpack XML, header stuff

        public override String Name { get { return "scroll"; } }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            int width = this.GetAttributeInt(c, ele, "width", 0);
            int height = this.GetAttributeInt(c, ele, "height", 0);
            int numObj = this.GetAttributeInt(c, ele, "objects", 0);
            Action<Widget> onScroll = c.GUILoader.Menu.GetFunction(this.GetAttributeString(c, ele, "scroll", null));

            // The objects count sets both the visible item count and the initial total, so the
            // list cannot scroll until NumItems is raised.
            ScrollWidget widget = new ScrollWidget(width, height, numObj, onScroll);
            Finalize(c, widget, ele);
            return widget;
        }
        #endregion
    }
}
