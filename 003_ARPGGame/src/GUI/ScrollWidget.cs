/*
 * Tracks a scroll offset over a list that shows ItemsInView of its NumItems entries, and tells
 * whether a widget sits inside the first or last visible child.
 */
using System;
using TiltedEngine;
using OpenTK;

namespace ARPGGame.GUI
{
    public class ScrollWidget : Widget
    {
        #region member variables and constructor

        public int NumItems;
        public int ScrollPosition;
        public readonly int ItemsInView;
        private Action<Widget> onScroll;

        public ScrollWidget(int width, int height, int numObjects, Action<Widget> onScroll)
        {
            this.Width = width;
            this.Height = height;
            this.onScroll = onScroll;
            this.ItemsInView = numObjects;
            this.NumItems = numObjects;
            this.ScrollPosition = 0;
        }

        public Boolean Scroll(int delta)
        {
            int old = this.ScrollPosition;
            this.ScrollPosition -= delta;
            // Clamps to 0..NumItems-ItemsInView, and a positive delta moves toward 0. With 20
            // items and 13 in view the range is 0..7; with fewer items than the view it stays 0.
            this.ScrollPosition = Math.Max(0, Math.Min(this.NumItems - this.ItemsInView, this.ScrollPosition));

            // onScroll runs only when the position actually changed.
            if (old == this.ScrollPosition) return false;
            this.onScroll(this);
            return true;
        }

        public Boolean IsLastItem(Widget widget) { return IsWidget(widget, this.Children[ItemsInView - 1]); }
        public Boolean IsFirstItem(Widget widget) { return IsWidget(widget, this.Children[0]); }
        /// <summary>
        /// Walks up the parent chain from a to see whether b is a or one of its ancestors.
        /// </summary>
        private static Boolean IsWidget(Widget a, Widget b)
        {
            if (a == null) return false;
            if (a == b) return true;
            return IsWidget(a.Parent, b);
        }
        #endregion

    }
}
