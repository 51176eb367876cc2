/*
 * A focusable single-line text entry that reads each frame's typed characters and keeps the full
 * text in a buffer. It displays only the tail that fits its width, followed by a blinking caret.
 * RefreshText rebuilds both rendered strings after every change, and the Text getter chooses
 * between them using the blink timer.
 */
using System;
using TiltedEngine.BitmapText;
using System.Text;

namespace ARPGGame.GUI
{
    public class InputWidget : Widget
    {
        /// <summary>
        /// Length of one full caret cycle in ms; the caret shows during the first half.
        /// </summary>
        const int BlinkDelay = 450;

        private BitmapFont font;
        private int maxWidth, timer, maxChars;
        private BitmapString textRegular, textWithCaret;
        private StringBuilder typing;
        private Action<Widget> onTextChange;
        public readonly Action<Widget> OnChat;
        public readonly Func<Widget, bool> OnEscape;

        public override bool Clickable { get { return true; } }
        public override BitmapString Text
        {
            get
            {
                if (HasFocus)
                {
                    if (timer <= BlinkDelay / 2)
                    {
                        return textWithCaret;
                    }
                    else
                    {
                        return textRegular;
                    }
                }
                return textRegular;
            }
        }

        public InputWidget(BitmapFont font, int maxWidth, Action<Widget> onTextChange, int maxChars = int.MaxValue,
            Action<Widget> onChat = null, Func<Widget, bool> onEscape = null)
        {
            // No-op defaults let callers invoke OnChat and OnEscape without null checks; the
            // escape default returns false.
            OnChat = onChat ?? NullFunc1;
            OnEscape = onEscape ?? NullFunc2;
            this.font = font;
            this.maxWidth = maxWidth;
            this.maxChars = maxChars;
            this.typing = new StringBuilder();
            this.timer = 0;
            this.onTextChange = onTextChange;
            RefreshText();
        }

        void NullFunc1(Widget w) { }
        bool NullFunc2(Widget w) { return false; }

        public void SetText(string text)
        {
            typing.Clear();
            typing.Append(text);
            RefreshText();
            if (onTextChange != null)
            {
                onTextChange(this);
            }
        }

        private void RefreshText()
        {
            string text = typing.ToString();
            if (text.Length > 0)
            {
                int carWidth = font.GetWidth('|');
                int i = text.Length - 1;
                // Walks the start index back from the last character until the caret plus
                // font.GetWidth(text, i) is wider than maxWidth or index 0 is reached. The buffer
                // itself is never trimmed, so GetText still returns everything.
                for (; i > 0; i--)
                {
                    if (carWidth + font.GetWidth(text, i) > maxWidth)
                    {
                        break;
                    }
                }
                text = text.Substring(i);
            }

            textRegular = font.MakeText(int.MaxValue, text);
            textWithCaret = font.MakeText(int.MaxValue, text + "|");
            // Width stays at maxWidth whatever the text, and height follows the caret version.
            Width = maxWidth;
            Height = textWithCaret.Height;
        }

        public override void Update(int ms)
        {
            base.Update(ms);
            if (!HasFocus)
            {
                return;
            }

            timer += ms;
            // Wraps the timer into 0 to 450; for example, 440 plus 20 becomes 10, which shows the
            // caret again.
            if (timer > BlinkDelay)
            {
                timer -= BlinkDelay;
            }

            foreach (var c in GameBase.Instance.Controls.TypedChars)
            {
                // Character 0 stands for backspace; characters the font cannot draw, and any
                // beyond maxChars, are dropped.
                if (c == 0 && typing.Length > 0) // backspace
                {
                    typing.Remove(typing.Length - 1, 1);
                }
                else if (font.ContainsCharacter(c) && typing.Length < maxChars)
                {
                    typing.Append(c);
                }
            }
            // Fires the change callback whenever anything was typed, even if every character was
            // rejected.
            if (GameBase.Instance.Controls.TypedChars.Count > 0)
            {
                RefreshText();
                if (onTextChange != null)
                {
                    onTextChange(this);
                }
            }

            // Clearing the shared list consumes the input, so no other widget reads the same keys.
            GameBase.Instance.Controls.TypedChars.Clear();
        }

        public string GetText()
        {
            return typing.ToString();
        }
    }
}
