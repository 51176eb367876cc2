using TiltedEngine;

namespace TiltedEditor
{
    public delegate void InfoTextFunc(WorldNode world, System.Text.StringBuilder infoText);

    /// <summary>
    /// Pass in which a layer's OnDraw is invoked; the tilemap layer draws only in PreShadows.
    /// The editor overlays (selection, range rings, script nodes, light markers) draw in PostAll,
    /// on top of the lit world and under the foreground parallaxes.
    /// </summary>
    public enum DrawState
    {
        PostAll,
        PostShadows,
        PreShadows,
        Standard = PostAll,
        BeforeParallaxes = PostAll,
        Default = PostAll,
        Self = PostAll
    }

    public enum RenderMode
    {
        Normal,
        Shadows,
        Glow,
        AmbientOcclusion
    }
}
