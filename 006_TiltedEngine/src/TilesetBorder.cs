/*
 * Edge and pit border kinds for tilesets; the trailing Count equals 12, the number of kinds before
 * it.
 */
namespace TiltedEngine
{
    public enum TilesetBorder
    {
        North,
        South,
        West,
        East,
        NorthEast,
        NorthWest,
        SouthEast,
        SouthWest,
        NorthPit,
        SouthPit,
        WestPit,
        EastPit,
        Count
    }
}
