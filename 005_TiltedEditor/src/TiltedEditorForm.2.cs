using TiltedEngine;

namespace TiltedEditor
{
    public delegate void InfoTextFunc(WorldNode world, System.Text.StringBuilder infoText);

    /// <summary>
    /// Pass in which a layer's OnDraw is invoked; the tilemap layer draws only in PreShadows.
    /// </summary>
    public enum DrawState
    {
        PostAll,
        PostShadows,
        PreShadows
    }

    public enum RenderMode
    {
        Normal,
        Shadows,
        Glow,
        AmbientOcclusion
    }
}
