/*
 * Shows a GUI button whose sprite depends on its enabled and focus state, sizes itself from the
 * normal sprite, and passes clicks and focus changes to delegates given at construction. Each
 * Update advances the sprite being shown and compares focus with the previous frame to decide
 * whether to fire the focus handler.
 */
using System;
using TiltedEngine;

namespace ARPGGame.GUI
{
    public class ButtonWidget : Widget
    {
        /// <summary>
        /// A button built without a click handler reports itself as not clickable.
        /// </summary>
        public override bool Clickable { get { return onClick != null; } }
        
        private Sprite normal, focus, down, disabled;

        private Action<Widget> onClick, onFocus;

        /// <summary>
        /// HasFocus as it was at the previous Update; it starts false, so a widget already focused
        /// on its first Update fires onFocus once.
        /// </summary>
        private bool focusLastFrame;

        public override Sprite Sprite
        {
            get
            {
                if (!Enabled) return disabled;
                return HasFocus ? focus : normal;
            }
        }

        public ButtonWidget(Sprite normal, Sprite focus, Sprite down, Sprite disabled, bool enabled, Action<Widget> onClick, Action<Widget> onFocus)
        {
            Enabled = enabled;

            this.normal = normal;
            this.focus = focus;
            this.down = down;
            this.disabled = disabled;

            this.onClick = onClick;
            this.onFocus = onFocus;


            // Size is the normal sprite's frame times its scale, truncated: a 40-pixel frame at
            // scale 1.5 gives 60.
            Width = (int)(normal.Frame.Width * normal.Scale);
            Height = (int)(normal.Frame.Height * normal.Scale);
        }

        public void SetSprites(Sprite normal, Sprite focus, Sprite down, Sprite disabled)
        {
            this.normal = normal;
            this.focus = focus;
            this.down = down;
            this.disabled = disabled;

            Width = (int)(normal.Frame.Width * normal.Scale);
            Height = (int)(normal.Frame.Height * normal.Scale);
        }

        public override void Update(int ms)
        {
            base.Update(ms);
            // Only the sprite the Sprite property returns right now is advanced.
            Sprite.Update(ms);

            // Fires when focus is gained and when it is lost, whether by mouse or keyboard.
            if (focusLastFrame != HasFocus && onFocus != null)
                onFocus(this);

            focusLastFrame = HasFocus;
        }

        /// <summary>
        /// Performs actions when the button is clicked
        /// </summary>
        public override void MouseTrigger(int x, int y)
        {
            onClick(this);
        }

        /// <summary>
        /// Called when the keyboard action changes the focus of this widget
        /// </summary>
        public override void KeyboardTrigger(int d)
        {
            // The direction argument is ignored, so a keyboard trigger acts the same as a click.
            onClick(this);
        }
    }
}
