/*
 * A chat panel that keeps its history in a static list shared by every instance, so messages
 * survive when the widget is rebuilt. The most recently constructed instance is stored statically
 * for the static Add and Clear helpers. Adding a message word-wraps it to the widget width and
 * stores each wrapped line as its own ChatLine. RefreshLines then copies the window starting at
 * the scroll position into a fixed set of name and message row widgets. Submitted input is added
 * locally and sent to the network as a "ChatMessage". ChatWidgetProducer builds the widget from
 * XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ARPGGame.Menus;
using TiltedEngine;
using TiltedEngine.BitmapText;
using TiltedEngine.Networking;

namespace ARPGGame.GUI
{
    public class ChatWidget : Widget
    {
        private static List<ChatLine> allLines;
        /// <summary>
        /// Overwritten by each new instance and never cleared, so the static helpers always target
        /// the last one built.
        /// </summary>
        private static ChatWidget chatWidget;

        private BitmapFont font;
        private ScrollWidget scrollWidget;
        private Tuple<TextWidget, TextWidget>[] lines;
        private InputWidget input;

        public Action DoHideInput;
        public Action OnNewMessage;

        public ChatWidget(int width, int lines, BitmapFont font, Sprite inputSpr)
        {
            ChatWidget.chatWidget = this;

            this.font = font;
            this.Width = width;
            // Rows plus the input sprite, e.g. 8 lines at 16 px and a 20 px sprite give 148.
            this.Height = lines * font.GetLineHeight() + inputSpr.Frame.Height;

            this.scrollWidget = new ScrollWidget(width, lines * font.GetLineHeight(), lines, OnScroll);
            this.scrollWidget.Visible = true;
            this.AddChild(scrollWidget);

            SpriteWidget inputSprWidget = new SpriteWidget(inputSpr);
            inputSprWidget.Visible = true;
            inputSprWidget.Offset = new Point(0, scrollWidget.Height + 2);
            // The input sprite sits in the scroll widget, two pixels below the rows.
            scrollWidget.AddChild(inputSprWidget);

            input = new InputWidget(font, inputSpr.Frame.Width - 10, null, 128, OnChat, OnEscape);
            input.Visible = true;
            input.SetPosition(new OpenTK.Vector2(0f, 0.5f), new Point(5, 1));
            inputSprWidget.AddChild(input);

            this.lines = new Tuple<TextWidget, TextWidget>[lines];
            for (int i = 0; i < lines; i++)
            {
                Point pos = new Point(0, i * font.GetLineHeight());
                // Name and message share a row position; RefreshLines shifts the message right by
                // the name's width.
                var nameTxt = new TextWidget(font, int.MaxValue);
                var msgTxt = new TextWidget(font, int.MaxValue);
                nameTxt.Offset = pos;
                msgTxt.Offset = pos;

                this.AddChild(nameTxt);
                this.AddChild(msgTxt);

                this.lines[i] = Tuple.Create(nameTxt, msgTxt);
            }

            // Created only once, so history from an earlier instance is kept and shown by the
            // RefreshLines below.
            if (allLines == null)
            {
                allLines = new List<ChatLine>();
            }

            RefreshLines();
        }

        private void OnChat(Widget w)
        {
            // The input is hidden even when nothing was typed.
            if (DoHideInput != null)
                DoHideInput();

            string str = input.GetText();
            if (String.IsNullOrEmpty(str))
                return;
            input.SetText("");

            // The line is added locally under LobbyMenu.UserName, then only the raw text is sent.
            AddLine(LobbyMenu.UserName, str);

            Network.SendToAll("ChatMessage", str);
        }

        private bool OnEscape(Widget w)
        {
            // A first Escape clears typed text and returns false; Escape on an empty box hides the
            // input and returns true.
            if (String.IsNullOrEmpty(input.GetText()))
            {
                if (DoHideInput != null)
                    DoHideInput();
                return true;
            }
            input.SetText("");
            return false;
        }

        private void OnScroll(Widget scrollWidget)
        {
            RefreshLines();
        }
        
        private void RefreshLines()
        {
            // Shows at most one row per row widget. It assumes ScrollPosition plus the row count
            // stays within allLines.Count. Rows beyond the history are hidden.
            int numLines = Math.Min(lines.Length, allLines.Count);

            scrollWidget.NumItems = allLines.Count;
            int i;
            for (i = 0; i < numLines; i++)
            {
                ChatLine chatLine = allLines[i + scrollWidget.ScrollPosition];
                Tuple<TextWidget, TextWidget> line = lines[i];

                line.Item1.SetText(chatLine.Name);
                line.Item2.SetText(chatLine.Message);
                // Continuation lines use a one-space name and colour lines an empty one, so their
                // text is indented by that width.
                line.Item2.Offset = new Point(chatLine.Name.Width, line.Item2.Offset.Y);
                line.Item1.Visible = chatLine.ShowName;
                line.Item2.Visible = true;
            }

            for (; i < lines.Length; i++)
            {
                Tuple<TextWidget, TextWidget> line = lines[i];
                line.Item1.Visible = false;
                line.Item2.Visible = false;
            }
        }

        public void AddLine(string name, string text)
        {
            // The "name: " prefix is measured so the first line wraps to the width that remains.
            var bmpString = font.MakeText(int.MaxValue, name + ": ");
            bmpString.StringColor = Color.BlanchedAlmond;

            // What fits on the first line?
            var result = font.FixText(Width - bmpString.Width, text, int.MaxValue);

            int brIdx = result.IndexOf('\n');
            // The first ChatLine takes the text up to the first line break in the wrapped result,
            // or all of it if there is none.
            ChatLine chatLine = new ChatLine { Name = bmpString, Message = font.MakeText(int.MaxValue, brIdx == -1 ? text : text.Substring(0, brIdx)), ShowName = true };
            allLines.Add(chatLine);

            // The rest of it (if any)
            if (brIdx != -1)
            {
                var emptyName = font.MakeText(int.MaxValue, " ");
                // Continuation lines are wrapped again to the width minus one space and shown
                // without a name.
                string[] splits = font.FixText(Width - emptyName.Width, text.Substring(brIdx), int.MaxValue).Split('\n');
                for (int i = 0; i < splits.Length; i++)
                {
                    ChatLine chatLine2 = new ChatLine { Name = emptyName, Message = font.MakeText(int.MaxValue, splits[i]), ShowName = false };
                    allLines.Add(chatLine2);
                }
            }

            scrollWidget.NumItems = allLines.Count;
            // OnScroll refreshes the rows when scrolling happens; if Scroll returns false, the
            // rows are refreshed directly.
            if (!scrollWidget.Scroll(-allLines.Count))
                RefreshLines();

            if (OnNewMessage != null)
                OnNewMessage();
        }

        public void AddLine(string text, Color color)
        {
            var bmpString = font.MakeText(int.MaxValue, "");

            // Wrapped to the full width because there is no name; every segment gets the given
            // colour.
            string[] lineSplits = font.FixText(Width, text, int.MaxValue).Split('\n');
            for (int i = 0; i < lineSplits.Length; i++)
            {
                var bmpString2 = font.MakeText(int.MaxValue, lineSplits[i]);
                bmpString2.StringColor = color;
                ChatLine chatLine2 = new ChatLine { Name = bmpString, Message = bmpString2, ShowName = false };
                allLines.Add(chatLine2);
            }

            scrollWidget.NumItems = allLines.Count;
            if (!scrollWidget.Scroll(-allLines.Count))
                RefreshLines();

            if (OnNewMessage != null)
                OnNewMessage();
        }

        public static void AddSystemLine(string text)
        {
            // Messages sent before any widget exists are dropped.
            if (chatWidget == null)
                return;
            chatWidget.AddLine(text, Color.PaleVioletRed);
        }

        public static void AddInspectLine(string text)
        {
            if (chatWidget == null)
                return;
            chatWidget.AddLine(text, Color.White);
        }

        public static void AddChatLine(string name, string text)
        {
            if (chatWidget == null)
                return;
            chatWidget.AddLine(name, text);
        }

        public static void ClearChat()
        {
            // History is cleared even when no widget exists yet.
            if (allLines != null)
                allLines.Clear();
            if (chatWidget == null)
                return;
            if (!chatWidget.scrollWidget.Scroll(-allLines.Count))
                chatWidget.RefreshLines();
        }
    }

    public class ChatWidgetProducer : WidgetProducer
    {
        public override string Name { get { return "chat"; } }
        
        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, System.Xml.Linq.XElement ele)
        {
            // width and lines default to 0; a missing font or input sprite makes the producer
            // return null.
            int width = GetAttributeInt(c, ele, "width", 0);
            int lines = GetAttributeInt(c, ele, "lines", 0);
            BitmapFont font = res.GetFont(GetAttributeString(c, ele, "font", null));
            if (font == null)
                return null;
            Sprite input = res.GetSprite(GetAttributeString(c, ele, "input", null));
            if (input == null)
                return null;

            ChatWidget w = new ChatWidget(width, lines, font, input);

            Finalize(c, w, ele);
            return w;
        }
    }
}
