/*
 * Shows one of a list of sprites, chosen by a value clamped to 0..1. When given a callback it
 * becomes clickable and draggable, sets the value from the mouse position or from keyboard steps
 * of 0.1, and reports every set.
 */
using System;
using OpenTK.Input;
using TiltedEngine;

namespace ARPGGame.GUI
{
    public class ProgressWidget : Widget
    {
        #region constructor and management

        private int _iVal;
        private float _value;
        private Action<Widget> valueChanged;
        private Sprite[] images;

        public override Boolean Clickable { get { return valueChanged != null; } }
        public override Boolean Dragable { get { return valueChanged != null; } }
        public override Sprite Sprite { get { return images[this._iVal]; } }

        public float Value
        {
            get { return this._value; }
            set
            {
                this._value = Math.Max(0, Math.Min(1, value));
                // Rounds to the nearest image: with 5 images, 0.6 gives 0.6*4+0.5 = 2.9, which is
                // index 2.
                this._iVal = (int)(this._value * (images.Length - 1) + 0.5f);

                if (valueChanged != null) valueChanged(this);
            }
        }

        public ProgressWidget(Sprite[] images, Action<Widget> valueChanged)
        {
            this.images = images;
            this.valueChanged = valueChanged;
            this.Width = (int)(images[0].Frame.Width * images[0].Scale);
            this.Height = (int)(images[0].Frame.Height * images[0].Scale);
        }
        #endregion

        #region header stuff

        public override void Update(Int32 ms)
        {
            base.Update(ms);
            this.Sprite.Update(ms);
        }

        public override void MouseTrigger(int x, int y)
        {
            // Leaves a 3-pixel margin on each side: x = 3 gives 0 and x = Width - 3 gives 1.
            Value = (float)(x - 3) / (Width - 6);
        }

        public override void KeyboardTrigger(int d)
        {
            if (d == 0)
            {
                // A zero step cycles: a full value wraps to empty, otherwise it adds 0.1.
                if (this.Value == 1f) Value = 0;
                else Value += 0.1f;
            }
            else Value += (float)d / 10f;
        }
        #endregion
    }
}
