/*
 * Plain value pair of a short tile index and a Color tint.
 */
using System.Drawing;

namespace TiltedEngine
{
    public struct TilemapTile
    {
        public short Tile;
        public Color Tint;
    }
}
