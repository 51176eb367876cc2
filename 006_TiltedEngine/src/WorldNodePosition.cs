/*
 * Nine positions of a three-by-three grid, row by row; NumPositions equals 9.
 */
namespace TiltedEngine
{
    public enum WorldNodePosition
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,
        NumPositions
    }
}
