/*
 * Builds a widget from a stored XML template. Produce loads each child element of the template
 * through a fresh loading context into a new GroupWidget, then finalizes that group with the
 * caller's context and element.
 */
using System;
using System.Linq;
using TiltedEngine;
using System.Xml.Linq;

namespace ARPGGame.GUI
{
    class ReusableWidgetProducer : WidgetProducer
    {
        private string name;
        private GUILoader loader;
        private XElement widget;

        public override string Name
        {
            get { return name; }
        }

        public ReusableWidgetProducer(string name, GUILoader loader, XElement widget)
        {
            this.name = name;
            this.loader = loader;
            this.widget = widget;
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement child)
        {
            WidgetLoadingContext mockup = new WidgetLoadingContext(c.GUILoader, true, 1, child);

            GroupWidget trashGroup = new GroupWidget(0, 0);
            foreach (var xmlnode in widget.Elements())
            {
                Widget w = loader.LoadElement(mockup, xmlnode, trashGroup);
                if (w != null)
                {
                    // The group grows to the largest child width and height, not their sum;
                    // children of 100x20 and 50x40 give 100x40.
                    trashGroup.SetBounds(Math.Max(trashGroup.Width, w.Width), Math.Max(trashGroup.Height, w.Height));
                    trashGroup.AddChild(w);
                }
            }

            Finalize(c, trashGroup, child);
            return trashGroup;
        }
    }
}
