using OpenTK;

namespace TiltedEngine
{
    /// <summary>
    /// Implement to track raycasts if you wish to draw them.
    /// </summary>
    public interface IPhysicsDebugDrawer
    {
        /// <summary>
        /// hit tells whether the ray struck something. The quick variant is reported separately.
        /// </summary>
        void DrawRaycast(Vector2 p1, Vector2 p2, bool hit);
        void DrawQuickRaycast(Vector2 p1, Vector2 p2, bool hit);
    }
}
