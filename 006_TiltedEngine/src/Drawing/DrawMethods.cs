/*
 * Two enumerations: the public blend mode choices and the internal primitive kinds, named by
 * vertex contents and by shape (quads, triangles, lines).
 */
namespace TiltedEngine.Drawing
{
    public enum BlendMode
    {
        AlphaBlend,
        Additive,
        PreMultiplied,
        Multiply
    }

    internal enum PrimitiveType
    {
        PositionTexCoordColorQuads,
        PositionTexCoordColorColorColorQuads,
        PositionTexCoordColorDataQuads,
        PositionColorTriangles,
        PositionColorLines
    }
}
