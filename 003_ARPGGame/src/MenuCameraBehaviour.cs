/*
 * Holds the camera on a fixed point given at construction, re-applying it on every update; the
 * sound listener is not moved here.
 */
using OpenTK;
using TiltedEngine;
using ARPGGame.WorldItemBehaviors;
using TiltedEngine.Audio;

namespace ARPGGame
{
    public class MenuCameraBehaviour : ICameraBehaviour
    {
        Vector2 pos;
        float t;

        public MenuCameraBehaviour(float x, float y)
        {
            pos = new Vector2(x, y);
            t = 0;
        }

        public void Update(int ms, Camera camera)
        {
            camera.LookAt(pos.X, pos.Y);
        }
    }
}
