using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using ARPGGame.Menus;
using TiltedEngine;
using OpenTK;

namespace ARPGGame.GUI
{
    public class WidgetLoadingContext
    {
        //this class will be passed down recursively into sub children.
        public GUILoader GUILoader { get; private set; }
        
        //"context switch" is true when the context is switching from one loader to another, such as
        //when we've reached a "reusable" object
        public bool ContextSwitch { get; private set; }
        //switch depth stores how deep we are in a reusable widget, since those switches are explicit. a ==0 means normal processing
        //of code, a >0 means we are inside a reusable widget. When this number drops to zero, we must stop processing, as otherwise we
        //will create infinite recursion during children loading
        public int SwitchDepth;



        //"other context" represents the current xml element that is passed down the query. for reusable objects
        //it would be the element tags that are children of the reusable itself. for expanded tags, it would
        //be any tag that is responsible for something we could not read, we thus go ahead and load them in-place
        //inside the widget, and get a bit of viral recursion. example is "TextWidget"'s text displayed in game.
        public XElement OtherContext { get; private set; }

        public WidgetLoadingContext(GUILoader loader, bool cSwitch, int switchDepth, XElement otherContext)
        {
            this.GUILoader = loader;
            this.ContextSwitch = cSwitch;
            this.SwitchDepth = switchDepth;
            this.OtherContext = otherContext;
        }

    }

    public class GUILoader
    {
        private List<WidgetProducer> producers;
        private ResourceBank res;

        /// <summary>
        /// Matches the exact runtime type; a subclass of the given type does not count.
        /// </summary>
        public bool HasProducer(Type type)
        {
            foreach (WidgetProducer p in producers)
                if (p.GetType() == type)
                    return true;
            return false;
        }

        public GameMenu Menu
        {
            get;
            private set;
        }

        public GUILoader(ResourceBank res, GameMenu menu)
        {
            this.res = res;
            this.Menu = menu;
            producers = new List<WidgetProducer>();
            producers.Add(new ButtonWidgetProducer());
            producers.Add(new GroupWidgetProducer());
            producers.Add(new TextWidgetProducer());
            producers.Add(new SpriteWidgetProducer());
            producers.Add(new CheckboxWidgetProducer());
            producers.Add(new ProgressWidgetProducer());
            producers.Add(new InputWidgetProducer());
            producers.Add(new SliderWidgetProducer());
            producers.Add(new ScrollWidgetProducer());
            producers.Add(new ChatWidgetProducer());
        }

        public void AddWidgetProducer(WidgetProducer prod)
        {
            producers.Add(prod);
        }

        /// <summary>
        /// Recurses through nested includes, so an included file's own includes are registered
        /// before its reusables.
        /// </summary>
        private void IncludeGUI(XDocument doc)
        {
            ErrorLogger log = new ErrorLogger();
            foreach(XElement incl in doc.Root.Elements("include"))
            {
                IncludeGUI(res.Context.LoadXML(incl.Value, log));
            }

            XElement reusables = doc.Root.Element("reusable");
            if (reusables != null)
            {
                foreach (var resitem in reusables.Elements())
                {
                    // Each child of <reusable> becomes a producer named after its tag, added after
                    // the built-in ones. LoadElement takes the first producer whose name matches,
                    // so a reusable named like a built-in widget is never used.
                    producers.Add(new ReusableWidgetProducer(resitem.Name.LocalName, this, resitem));
                }
            }
        }

        /// <summary>
        /// Includes and reusables are registered before &lt;base&gt; is read, so base elements may
        /// use any of them. The root must have a &lt;base&gt; element, or gui.Elements() throws.
        /// </summary>
        public GroupWidget LoadGUI(XDocument doc, int docWidth, int docHeight)
        {
            ErrorLogger log = new ErrorLogger();
            foreach (XElement incl in doc.Root.Elements("include"))
            {
                IncludeGUI(res.Context.LoadXML(incl.Value, log));
            }

            XElement reusables = doc.Root.Element("reusable");
            if (reusables!=null)
            {
                foreach (var resitem in reusables.Elements())
                {
                    producers.Add(new ReusableWidgetProducer(resitem.Name.LocalName, this, resitem));
                }
            }

            // A single context object, starting at depth 0 with no other context, is shared by
            // reference across the whole tree.
            WidgetLoadingContext context = new WidgetLoadingContext(this, false, 0, null);

            var gui = doc.Root.Element("base");
            // The root group covers the whole docWidth by docHeight area, placed at the origin.
            GroupWidget bas = new GroupWidget(docWidth, docHeight);
            bas.SetPosition(new Vector2(0, 0), new Point(0,0));
            foreach (var child in gui.Elements())
            {
                Widget newWidget = LoadElement(context, child, bas);
                if (newWidget!=null)
                    bas.AddChild(newWidget);
            }

            return bas;
        }

        /// <summary>
        /// The first producer whose Name equals the tag wins. An unknown tag returns null, and its
        /// whole subtree is skipped.
        /// </summary>
        internal Widget LoadElement(WidgetLoadingContext context, XElement child, Widget parent)
        {
            Widget newWidget = null;
            foreach (WidgetProducer p in producers)
            {
                if (p.Name == child.Name.LocalName)
                {
                    newWidget = p.Produce(context, res, child);
                    break;
                }
            }
            if (newWidget == null)
                return null; //unknown element in xml doc.

            context.SwitchDepth++;
            foreach (var children in child.Elements())
            {
                Widget wid = LoadElement(context, children, newWidget);
                if (wid != null)
                    newWidget.AddChild(wid);
            }
            return newWidget;
        }
    }
}
