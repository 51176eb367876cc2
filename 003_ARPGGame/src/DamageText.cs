/*
 * Pairs a world position with a bitmap string and an elapsed-time counter that the constructor
 * starts at zero.
 */
using OpenTK;
using TiltedEngine.BitmapText;

namespace ARPGGame
{
    public class DamageText
    {
        public Vector2 Position;
        public BitmapString BitmapString;
        public int Time;

        public DamageText(Vector2 pos, BitmapString bmpString)
        {
            Position = pos;
            BitmapString = bmpString;

            Time = 0;
        }
    }
}
