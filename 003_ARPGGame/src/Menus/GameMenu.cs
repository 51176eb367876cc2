/*
 * Base for menus built on a widget tree in Document, laid out in units of MenuScale screen pixels.
 * Each Update first advances the tree. When controls are live, it routes the mouse through
 * ControlWidget, which works out each widget's origin from anchor and offset as it recurses. It
 * then handles wheel scrolling, Enter, arrow keys and back through a single keyboard focus. The
 * focus and the last-clicked widget are static, so every menu instance shares them.
 * SetKeyboardFocus and ClearKeyboardFocus change focus from outside. Arrow navigation picks the
 * next widget in Control by a direction-weighted distance.
 */
namespace ARPGGame.Menus
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using global::ARPGGame.GUI;
    using OpenTK;
    using TiltedEngine;

    public abstract class GameMenu
    {
        /// <summary>
        /// Mouse pixels are divided by this to get menu units: with scale 2, the mouse at (300,
        /// 100) becomes (150, 50).
        /// </summary>
        public static int MenuScale = 2;

        protected GameBase game;

        /// <summary>
        /// Remembers which widget took the press, so dragging only keeps feeding that same widget;
        /// Update clears it when the button is released.
        /// </summary>
        private static Widget lastClickedWidget = null;
        private static Widget focusedWidget = null;

        public Widget Document { get; protected set; }

        public abstract void LoadGUI(GUILoader loader, TiltedEngine.ResourceBank resBank);
        public abstract void Back();

        public virtual bool PauseGame { get { return false; } }
        public virtual bool HideMouse { get { return false; } }

        protected GameMenu(GameBase game)
        {
            this.game = game;
        }

        /// <summary>
        /// LoadGUI runs from this base constructor, before the derived constructor body, so an
        /// override cannot rely on fields that body sets.
        /// </summary>
        protected GameMenu(GameBase game, ResourceBank resBank)
        {
            this.game = game;
            LoadGUI(new GUILoader(resBank, this), resBank);
        }

        public virtual void Update(int ms, bool updateControls)
        {
            // Document must already be assigned, normally by LoadGUI, or this dereference fails.
            Document.Update(ms);
            if (updateControls)
            {
                Point mousePos = game.Controls.MousePos;
                Point rescaledMousePos = new Point(mousePos.X / MenuScale, game.Controls.MousePos.Y / MenuScale);
                ControlWidget((Widget)Document, 0, 0, rescaledMousePos);

                if (!game.Controls.MouseBtn)
                    lastClickedWidget = null;

                if (game.Controls.MouseWheelDelta != 0)
                {
                    // The wheel scrolls the focused widget if it is a scroll widget, or else its
                    // nearest scroll-widget ancestor. With no focus, the wheel does nothing.
                    ScrollWidget scrBox = GetParentScrollBox(focusedWidget);
                    if (scrBox != null)
                        scrBox.Scroll(game.Controls.MouseWheelDelta);
                }

                // If the focused widget, or any ancestor below Document, is disabled or hidden,
                // focus is dropped and the rest of this frame's input is skipped.
                if ((focusedWidget != null) && !IsEnabled(focusedWidget))
                {
                    focusedWidget.KeyboardFocus = false;
                    focusedWidget = null;
                    return;
                }

                if ((focusedWidget != null) && focusedWidget is InputWidget)
                {
                    InputWidget inp = focusedWidget as InputWidget;
                    // Back only releases an input widget when its OnEscape returns true. There is
                    // no return here, so the chat check below still runs on the same frame.
                    if (game.Controls.BackPress && inp.OnEscape(inp))
                    {
                        focusedWidget.KeyboardFocus = false;
                        focusedWidget = null;
                    }
                    if (game.Controls.ChatPress)
                    {
                        inp.OnChat(inp);
                        return;
                    }
                }
                else
                {
                    if ((focusedWidget != null) && game.Controls.EnterPress)
                    {
                        // For a non-input widget, Enter triggers with 0. A draggable widget takes
                        // Left/Right as triggers of -1/+1 instead of moving focus.
                        focusedWidget.KeyboardTrigger(0);
                        return;
                    }
                    else if (focusedWidget != null && focusedWidget.Dragable && game.Controls.LeftPress)
                    {
                        focusedWidget.KeyboardTrigger(-1);
                        return;
                    }
                    else if (focusedWidget != null && focusedWidget.Dragable && game.Controls.RightPress)
                    {
                        focusedWidget.KeyboardTrigger(1);
                        return;
                    }
                    else
                    {
                        // Only one arrow is acted on per frame, in the order down, up, left,
                        // right. Back reaches Back() only when no arrow was pressed.
                        if (game.Controls.DownPress)
                        {
                            this.Control(new Vector2(0, 1));
                            return;
                        }
                        else if (game.Controls.UpPress)
                        {
                            this.Control(new Vector2(0, -1));
                            return;
                        }
                        else if (game.Controls.LeftPress)
                        {
                            this.Control(new Vector2(-1, 0));
                            return;
                        }
                        else if (game.Controls.RightPress)
                        {
                            this.Control(new Vector2(1, 0));
                            return;
                        }
                        else if (game.Controls.BackPress)
                            this.Back();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the widget itself if it is a ScrollWidget, else the nearest such ancestor.
        /// Returns null for a null widget or when no ancestor is one.
        /// </summary>
        private ScrollWidget GetParentScrollBox(Widget widget)
        {
            if (widget == null)
                return null;
            if (widget is ScrollWidget)
                return (ScrollWidget)widget;
            return GetParentScrollBox(widget.Parent);
        }

        /// <summary>
        /// True only when the widget and every ancestor below Document are both enabled and
        /// visible; Document's own flags are never checked.
        /// </summary>
        private bool IsEnabled(Widget widget)
        {
            if (widget == Document)
                return true;
            if (!widget.Enabled || !widget.Visible)
                return false;
            return IsEnabled(widget.Parent);
        }

        private void Control(Vector2 dir)
        {
            if (focusedWidget != null)
            {
                ScrollWidget scr = GetParentScrollBox(focusedWidget);
                if (scr != null)
                {
                    // At the edge of a scroll list, a vertical step scrolls the list first. Down
                    // on the last item scrolls by -1, and up on the first item scrolls by +1.
                    // Focus stays put only if Scroll reports that it moved; otherwise the
                    // geometric search below runs.
                    if (dir.Y == 1)
                    {
                        if (scr.IsLastItem(focusedWidget) && scr.Scroll(-1))
                            return;
                    }
                    else if (dir.Y == -1)
                    {
                        if (scr.IsFirstItem(focusedWidget) && scr.Scroll(1))
                            return;
                    }
                }
            }

            Dictionary<Widget, Vector2> widgets = new Dictionary<Widget, Vector2>();
            // Collects the centre, in menu units, of every clickable widget in visible, enabled
            // subtrees.
            FetchWidgets(widgets, Document, 0, 0);
            Vector2 boundaryDirection;
            // With no usable focus, the search starts from the edge opposite the direction, at the
            // middle of the other axis. Example: a 200x100 document moving right starts at (0,
            // 50); moving up starts at (100, 100).
            float xBoundary = dir.X == 0 ? Document.Width / 2f : dir.X < 0 ? Document.Width : 0;
            float yBoundary = dir.Y == 0 ? Document.Height / 2f : dir.Y < 0 ? Document.Height : 0;
            if (focusedWidget == null || !widgets.TryGetValue(focusedWidget, out boundaryDirection))
            {
                boundaryDirection = new Vector2(xBoundary, yBoundary);
            }

            Widget newfocus = null;
            float score = 0;
            float dirang = (float)Math.Atan2(dir.Y, dir.X);
            foreach (var pair in widgets)
            {
                if (pair.Key == focusedWidget)
                    continue;

                // Each candidate is tested at its centre, at its centre shifted one whole document
                // width or height either way, and at its four corners. The shifted copies let a
                // widget on the far side be chosen as if the layout wrapped around.
                Vector2[] targetPoints = new Vector2[]
                {
                    new Vector2(0, 0),
                    new Vector2(-this.Document.Width, 0),
                    new Vector2(this.Document.Width, 0),
                    new Vector2(0, this.Document.Height),
                    new Vector2(0, -this.Document.Height),
                    new Vector2(-pair.Key.Width / 2f, -pair.Key.Height / 2f),
                    new Vector2(pair.Key.Width / 2f, -pair.Key.Height / 2f),
                    new Vector2(-pair.Key.Width / 2f, pair.Key.Height / 2f),
                    new Vector2(pair.Key.Width / 2f, pair.Key.Height / 2f)
                };

                float minscore = float.MaxValue;
                foreach (Vector2 p in targetPoints)
                {
                    Vector2 dir2 = (pair.Value + p - boundaryDirection);
                    float len = dir2.Length;
                    dir2.Normalize();
                    // Score is (angle difference + 0.1) times distance, and lower wins. The 0.1
                    // keeps a perfectly aligned target from scoring zero, so distance still
                    // matters. Example: aligned at distance 10 scores 1, and aligned at distance
                    // 50 scores 5.
                    float diff = (Math.Abs((float)Math.Atan2(dir2.Y, dir2.X) - dirang) + 0.1f) * len;
                    if (diff < minscore)
                        minscore = diff;
                }
                // The first candidate is always taken. After that, only a strictly lower score
                // replaces it, so ties keep the earlier widget.
                if ((minscore < score) || (newfocus == null))
                {
                    score = minscore;
                    newfocus = pair.Key;
                }
            }
            if (newfocus != null)
                SetKeyboardFocus(newfocus);
        }

        /// <summary>
        /// Clears both keyboard and mouse focus on the previous widget. The new widget is
        /// dereferenced, so it must not be null.
        /// </summary>
        public static void SetKeyboardFocus(Widget widget)
        {
            if (focusedWidget != null)
            {
                focusedWidget.KeyboardFocus = false;
                focusedWidget.MouseFocus = false;
            }
            focusedWidget = widget;
            focusedWidget.KeyboardFocus = true;
        }

        public static void ClearKeyboardFocus()
        {
            if (focusedWidget != null)
                focusedWidget.KeyboardFocus = false;
            focusedWidget = null;
        }

        /// <summary>
        /// Uses the same origin arithmetic as ControlWidget, so navigation positions match the hit
        /// boxes the mouse uses.
        /// </summary>
        private void FetchWidgets(Dictionary<Widget, Vector2> widgets, Widget widget, int originX, int originY)
        {
            if (widget.Parent != null)
            {
                // Anchor places the widget within its parent's spare space. Example: anchor 0.5,
                // parent width 200, widget width 50 gives an origin 75 to the right; Offset is
                // added afterwards.
                originX = originX + (int)(widget.Anchor.X * (widget.Parent.Width - widget.Width));
                originY = originY + (int)(widget.Anchor.Y * (widget.Parent.Height - widget.Height));
            }
            originX += widget.Offset.X;
            originY += widget.Offset.Y;

            if (widget.Clickable)
                widgets.Add(widget, new Vector2((originX + (widget.Width / 2)), (originY + (widget.Height / 2))));

            foreach (Widget w in widget.Children)
                if (w.Visible && w.Enabled)
                    this.FetchWidgets(widgets, w, originX, originY);
        }

        /// <summary>
        /// Hovering also takes keyboard focus, so mouse and keyboard share one focus. The tree is
        /// walked parent first, then children in order.
        /// </summary>
        protected void ControlWidget(Widget widget, int originX, int originY, Point mousePos)
        {
            #region Positioning
            if (widget.Parent != null)
            {
                originX = originX + (int)(widget.Anchor.X * (widget.Parent.Width - widget.Width));
                originY = originY + (int)(widget.Anchor.Y * (widget.Parent.Height - widget.Height));
            }
            originX += widget.Offset.X;
            originY += widget.Offset.Y;
            #endregion

            #region Interaction Behavior
            Rectangle hitbox = new Rectangle(originX, originY, widget.Width, widget.Height);
            if (widget.Clickable && hitbox.Contains(mousePos))
            {
                if (!widget.HasFocus)
                    SetKeyboardFocus(widget);

                widget.MouseFocus = true;
                if (game.Controls.MouseBtnPress && widget.Clickable)
                {
                    // MouseTrigger gets coordinates relative to the widget's top-left corner.
                    // Clearing MouseBtnPress uses up the click, so only the first widget in walk
                    // order that contains the mouse receives it.
                    widget.MouseTrigger(mousePos.X - originX, mousePos.Y - originY);
                    game.Controls.MouseBtnPress = false;
                    lastClickedWidget = widget;
                }
                else if (game.Controls.MouseBtn && widget.Dragable && lastClickedWidget == widget)
                    widget.MouseTrigger(mousePos.X - originX, mousePos.Y - originY);
            }
            else
                widget.MouseFocus = false;
            #endregion

            foreach (Widget w in widget.Children)
                if (w.Visible && w.Enabled)
                    this.ControlWidget(w, originX, originY, mousePos);
        }

        /// <summary>
        /// Returns null by default; subclasses override it to map a name to a widget action.
        /// </summary>
        public virtual Action<Widget> GetFunction(string name)
        {
            return null;
        }
    }
}
