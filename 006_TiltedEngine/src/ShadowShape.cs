/*
 * Wraps a polygon's vertex array, storing the passed array reference unchanged.
 */
using OpenTK;

namespace TiltedEngine
{
    public class ShadowShape
    {
        public readonly Vector2[] Positions;

        public ShadowShape(Vector2[] polygon)
        {
            Positions = polygon;
        }
    }
}
