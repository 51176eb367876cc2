/*
 * Internal struct that pairs a chat name and a message as bitmap strings, with a flag for showing
 * the name.
 */
using TiltedEngine;
using TiltedEngine.BitmapText;
using OpenTK.Graphics;

namespace ARPGGame.GUI
{
    struct ChatLine
    {
        public BitmapString Name;
        public BitmapString Message;
        public bool ShowName;
    }
}
