/*
 * Holds one bitmap-font character: its source rectangle (X1..Y2) on a texture Page, its size, draw
 * offsets, the pen advance and a kerning table keyed by character.
 */
using System;
using System.Collections.Generic;

namespace TiltedEngine.BitmapText
{
    class Glyph
    {
        public readonly char Char;
        public readonly int X1, Y1, X2, Y2;
        public readonly int Width, Height;
        public readonly int XOffset, YOffset;
        public readonly int Advance;
        public readonly int Page;
        /// <summary>
        /// Starts empty for each glyph and is mutable even though the metric fields are readonly.
        /// </summary>
        public Dictionary<char, int> Kerning;

        public Glyph(char c, int x1, int y1, int x2, int y2, int w, int h, int xoff, int yoff, int advance, int page)
        {
            Char = c;
            X1 = x1;
            Y1 = y1;
            X2 = x2;
            Y2 = y2;
            Width = w;
            Height = h;
            XOffset = xoff;
            YOffset = yoff;
            Advance = advance;
            Page = page;
            Kerning = new Dictionary<char, int>();
        }
    }
}
