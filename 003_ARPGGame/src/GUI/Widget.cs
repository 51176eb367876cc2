using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using TiltedEngine;
using TiltedEngine.BitmapText;

namespace ARPGGame.GUI
{
    /// <summary>
    /// Base class for the GUI tree. Position is relative to the parent and is resolved by
    /// MenuDrawer at draw time.
    /// </summary>
    public abstract class Widget
    {
        public string Id { get; internal set; }
        private Vector2 _anchor;
        private Point _offset;
        public int Width { get; protected set; }
        public int Height { get; protected set; }

        /// <summary>
        /// Whether the element is being hovered over by the mouse
        /// </summary>
        public bool MouseFocus;
        /// <summary>
        /// Whether the element has keyboard focus
        /// </summary>
        public bool KeyboardFocus;

        /// <summary>
        /// Whether the label has either mouse or keyboard focus.
        /// </summary>
        public bool HasFocus { get { return MouseFocus || KeyboardFocus; } }

        /// <summary>
        /// Stays false until a producer's Finalize sets it, so a widget built without Finalize is
        /// never drawn as a child.
        /// </summary>
        public bool Visible { get; internal set; }

        public bool Enabled { get; internal set; }

        /// <summary>
        /// Whether this widget can be dragged around
        /// </summary>
        public virtual bool Dragable { get { return false; } }

        /// <summary>
        /// Whether this widget should change coloring with mouse focus
        /// </summary>
        public virtual bool Clickable { get { return false; } }

        /// <summary>
        /// Ratio of parent size to use as the anchor point for this widget
        /// </summary>
        public Vector2 Anchor { get { return _anchor; } private set { _anchor = value; } }

        /// <summary>
        /// Offset in pixels to offset this widget from its anchor point
        /// </summary>
        public Point Offset { get { return _offset; } set { _offset = value; } }

        public List<Widget> Children { get; private set; }

        public Widget Parent { get; internal set; }

        public virtual Sprite Sprite { get { return null; } }
        public virtual Color SpriteColor { get { return Color.White; } }

        public virtual BitmapString Text { get { return null; } }

        protected Widget()
        {
            // Enabled defaults to true. Visible is left false until it is loaded.
            Children = new List<Widget>();
            Enabled = true;
        }

        internal void SetPosition(Vector2 anchor, Point offset)
        {
            Anchor = anchor;
            Offset = offset;
        }

        /// <summary>
        /// Sets the back-link. Adding the same widget to two parents leaves Parent pointing only at
        /// the last one.
        /// </summary>
        internal void AddChild(Widget widget)
        {
            widget.Parent = this;
            Children.Add(widget);
        }

        /// <summary>
        /// Depth-first search that returns the first match, this widget included. A null id can
        /// match widgets that have no id.
        /// </summary>
        public Widget GetWidget(string id)
        {
            if (Id == id) return this;

            foreach (Widget c in Children)
            {
                Widget found = c.GetWidget(id);
                if (found != null)
                    return found;
            }

            return null;
        }

        public virtual void Update(int ms)
        {
            // Update all children
            foreach (Widget child in Children)
                child.Update(ms);
        }

        /// <summary>
        /// Performs actions when the label is clicked
        /// </summary>
        public virtual void MouseTrigger(int x, int y) { }

        /// <summary>
        /// Called when the keyboard action changes the focus of this widget
        /// </summary>
        public virtual void KeyboardTrigger(int d) { }
    }
}
