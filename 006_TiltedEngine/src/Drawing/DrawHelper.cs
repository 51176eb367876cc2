/*
 * Draws a camera's parallax layers as a repeating grid of the layer sprite, tinted by the layer's
 * alpha and shifted by the layer's offset for the camera position.
 */
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine.Drawing
{
    public static class DrawHelper
    {
        /// <summary>
        /// Draws layers in the range minLayer to maxLayer as returned by the camera; a null list
        /// draws nothing.
        /// </summary>
        public static void DrawParallaxLayers(Drawer drawer, Camera cam, int minLayer, int maxLayer = int.MaxValue)
        {
            List<ParallaxLayer> layers = cam.GetParallaxLayers(minLayer, maxLayer);
            if(layers == null)
            {
                return;
            }
            foreach (ParallaxLayer layer in layers)
            {
                Sprite spr = layer.Sprite;
                Color color = Color.FromArgb((byte)(255.0f * layer.Alpha), Color.White);
                float w = spr.Frame.Width * spr.Scale;
                float h = spr.Frame.Height * spr.Scale;
                Vector2 offset = layer.GetOffset(new Vector2(cam.X, cam.Y));

                // The sprite origin as a fraction of the frame aligns the tiling, so origin 0.5
                // centres one tile in the view through (cam.W - w) * 0.5.
                Vector2 origPos = new Vector2((float)spr.Origin.X / spr.Frame.Width, ((float)spr.Origin.Y / spr.Frame.Height));
                offset.X += (cam.W - w) * origPos.X;
                offset.Y += (cam.H - h) * origPos.Y;

                // Reduces the offset to within one tile, for example w = 100 and offset 250 give
                // 50. Because C# % keeps the sign, the loops start and end one tile beyond the
                // view so negative offsets still cover it.
                offset.X %= w;
                offset.Y %= h;

                for (float x = cam.X - w; x <= cam.X + cam.W + w; x += w)
                {
                    for (float y = cam.Y - h; y <= cam.Y + cam.H + h; y += h)
                    {
                        drawer.DrawSprite(spr.Texture, new RectangleF(x + offset.X, y + offset.Y, w, h), spr.Frame, color);
                    }
                }
            }        
        }
    }
}
