using System;
using System.Collections.Generic;
using OpenTK;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine
{
    /// <summary>
    /// The view into the world. X and Y are its top-left corner and W and H its size, all in world
    /// units; ScaleFact is pixels per world unit. It also keeps the parallax layers, sorted by
    /// layer.
    /// </summary>
    public class Camera
    {
        public float X, Y, W, H, ScaleFact;
        public ICameraBehaviour Behaviour;
        private List<ParallaxLayer> parallaxLayers = new List<ParallaxLayer>();

        public Camera(int pixelW, int pixelH, float scaleFact, ICameraBehaviour behaviour)
        {
            ScaleFact = scaleFact;
            Behaviour = behaviour;
            SetSize(pixelW, pixelH);
        }

        /// <summary>
        /// Takes the view size in pixels.
        /// </summary>
        public void SetSize(float pixelW, float pixelH)
        {
            W = pixelW / ScaleFact;
            H = pixelH / ScaleFact;
        }

        /// <summary>
        /// Centres the view on the point.
        /// </summary>
        public void LookAt(float x, float y)
        {
            X = x - W / 2;
            Y = y - H / 2;
        }

        /// <summary>
        /// Runs the behaviour, then the parallax layers, dropping those that have faded out.
        /// </summary>
        public void Update(int ms)
        {
            if (Behaviour != null)
            {
                Behaviour.Update(ms, this);
            }
            parallaxLayers.RemoveAll(layer => !layer.Update(ms));
        }

        public void Reset(ICameraBehaviour behaviour, bool keepParallaxLayers)
        {
            Behaviour = behaviour;
            if (!keepParallaxLayers)
            {
                parallaxLayers.Clear();
            }
        }

        /// <summary>
        /// Rounds a world position to the pixel grid of the given scale.
        /// </summary>
        public static Vector2 Snap(float x, float y, float scale)
        {
            return new Vector2((float)Math.Round(x * scale) / scale, (float)Math.Round(y * scale) / scale);
        }

        /// <summary>
        /// A layer goes after the ones with the same layer number.
        /// </summary>
        public void AddParallaxLayer(ParallaxLayer layer)
        {
            int i = parallaxLayers.FindLastIndex(l => l.Layer <= layer.Layer);
            parallaxLayers.Insert(i + 1, layer);
        }

        /// <summary>
        /// The first layer with this layer number, or null.
        /// </summary>
        public ParallaxLayer GetParallaxLayer(int layer)
        {
            return parallaxLayers.Find(l => l.Layer == layer);
        }

        /// <summary>
        /// Layers from minLayer up to but not including maxLayer, so consecutive ranges never
        /// draw a layer twice.
        /// </summary>
        public List<ParallaxLayer> GetParallaxLayers(int minLayer, int maxLayer)
        {
            return parallaxLayers.FindAll(l => l.Layer >= minLayer && l.Layer < maxLayer);
        }
    }
}
