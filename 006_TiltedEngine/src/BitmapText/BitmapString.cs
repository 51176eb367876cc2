/*
 * Holds laid-out text as glyph quads grouped by texture page, with a fixed width and height and a
 * tint that starts white.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TiltedEngine.Drawing;
using System.Drawing;

namespace TiltedEngine.BitmapText
{
    public class BitmapString
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public List<Tuple<Texture2D, GlyphQuad[]>> Data;
        public Color StringColor;

        internal BitmapString(int width, int height)
        {
            Width = width;
            Height = height;
            this.StringColor = Color.White;
            this.Data = new List<Tuple<Texture2D, GlyphQuad[]>>();
        }

        internal void AddPageText(Texture2D page, List<GlyphQuad> data)
        {
            // Each call appends one page entry and copies the list into an array, so later changes
            // to the list don't reach this string.
            Data.Add(new Tuple<Texture2D, GlyphQuad[]>(page, data.ToArray()));
        }
    }
}
