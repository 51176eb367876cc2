/*
 * Builds a ProgressWidget from a "progress" element with img_num sprites named img_0, img_1 and so
 * on, plus the menu function named by the "value" attribute.
 */
using System;
using System.Xml.Linq;
using TiltedEngine;

namespace ARPGGame.GUI
{
    public class ProgressWidgetProducer : WidgetProducer
    {
        #region unpack XML, header stuff

        public override String Name { get { return "progress"; } }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            int numImages = this.GetAttributeInt(c, ele, "img_num", 0);
            // A missing or non-positive count, or any missing image, yields no widget at all.
            if (numImages <= 0) return null;

            Sprite[] images = new Sprite[numImages];
            for (int i = 0; i < numImages; i++)
            {
                images[i] = this.GetAttributeSprite(c, res, ele, "img_" + i, null);
                if (images[i] == null) return null;
            }

            // A null action leaves the widget neither clickable nor draggable.
            System.Action<Widget> action = c.GUILoader.Menu.GetFunction(this.GetAttributeString(c, ele, "value", null));

            ProgressWidget widget = new ProgressWidget(images, action);
            Finalize(c, widget, ele);
            return widget;
        }
        #endregion
    }
}
