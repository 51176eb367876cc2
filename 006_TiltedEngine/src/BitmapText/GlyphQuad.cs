using System.Drawing;

namespace TiltedEngine.BitmapText
{
    /// <summary>
    /// One laid-out character: where it goes in text pixels and where it comes from on its page.
    /// </summary>
    public class GlyphQuad
    {
        public readonly Rectangle Position;
        public readonly Rectangle Source;

        public GlyphQuad(Rectangle position, Rectangle source)
        {
            Position = position;
            Source = source;
        }
    }
}
