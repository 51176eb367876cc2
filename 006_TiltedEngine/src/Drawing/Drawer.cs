/*
 * Collects 2D sprites, render-target quads, shadow triangles, lines and bitmap text into
 * fixed-size client-side vertex arrays and sends them to OpenGL in batches. Begin sets the blend
 * function and binds an optional shader, the Draw methods append geometry, and End flushes what is
 * left and unbinds the shader. Each Draw call first goes through ConfigurePipe, which flushes the
 * batch when the primitive kind, texture or line width changes or the arrays are nearly full.
 * FlushPipe picks which arrays to hand to GL by primitive kind, and SetGLStates keeps static
 * records of which client arrays and pointers are active so that only changes reach GL. Texture
 * changes between batches are counted in a static table that Report walks and then clears.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using TiltedEngine.BitmapText;
#endregion

namespace TiltedEngine.Drawing
{
    /// <summary>
    /// One batch is open at a time. Vertices for pCount primitives sit at indices pCount*4 for
    /// quads, pCount*3 for triangles and pCount*2 for lines, across whichever arrays the current
    /// primitive kind uses.
    /// </summary>
    public class Drawer
    {
        #region Fields

        /// <summary>
        /// Length of every vertex array, counted in vertices, not in primitives.
        /// </summary>
        private const int pipeSz = 10000;
        /// <summary>
        /// Added to or subtracted from source-rectangle edges before they are turned into texture
        /// coordinates; at 0 it has no effect.
        /// </summary>
        private const float nudge = 0;

        /// <summary>
        /// v2_1 holds positions for every primitive kind and v2_2 holds texture coordinates for the
        /// quad kinds.
        /// </summary>
        private Vector2[] v2_1;
        private Vector2[] v2_2;

        /// <summary>
        /// Per-vertex three-component data for the three-color quad kind, and in v3_1 the extra
        /// data of the data quad kind, which FlushPipe sends as the normal array.
        /// </summary>
        private Vector3[] v3_1;
        private Vector3[] v3_2;
        private Vector3[] v3_3;

        /// <summary>
        /// Per-vertex RGBA color in the 0–1 range, used by every kind except the three-color quads.
        /// </summary>
        private Vector4[] v4_1;

        /// <summary>
        /// Number of primitives in the open batch, not vertices; FlushPipe resets it to 0.
        /// </summary>
        private int pCount;
        /// <summary>
        /// Primitive kind of the open batch; FlushPipe chooses the arrays and GL draw mode from it.
        /// </summary>
        private PrimitiveType pType;
        /// <summary>
        /// Texture bound at flush time; null flushes with texture id 0.
        /// </summary>
        private Texture2D currTex;
        /// <summary>
        /// Line width for line batches; -1 means the batch is not a line batch, so a width change
        /// is not checked.
        /// </summary>
        private float lineWidth;

        /// <summary>
        /// Counts how often the batch moved from one texture to another, keyed by the texture pair.
        /// It is static, so every Drawer instance adds to the same table, and only Report clears
        /// it.
        /// </summary>
        private static Dictionary<TextureSwitchEntry, int> textureSwitchData;

        /// <summary>
        /// Kept so End knows whether to unbind a shader.
        /// </summary>
        private Shader currentShader;

        #endregion

        #region Constructor
        /// <summary>
        /// Allocates all vertex arrays once so drawing does not allocate; the first instance also
        /// creates the shared switch-count table.
        /// </summary>
        public Drawer()
        {
            v2_1 = new Vector2[pipeSz];
            v2_2 = new Vector2[pipeSz];

            v3_1 = new Vector3[pipeSz];
            v3_2 = new Vector3[pipeSz];
            v3_3 = new Vector3[pipeSz];

            v4_1 = new Vector4[pipeSz];

            pCount = 0;
            // The starting kind only matters while pCount is 0, and then ConfigurePipe does not
            // flush.
            pType = PrimitiveType.PositionColorLines;

            if(textureSwitchData == null)
            {
                textureSwitchData = new Dictionary<TextureSwitchEntry, int>();
            }
        }
        #endregion

        #region Starting/Stopping Drawer

        /// <summary>
        /// Sets the GL blend function and binds the shader, if one is given, for everything drawn
        /// until End. For example, with Additive each source pixel is scaled by its alpha and added
        /// to the destination without darkening it.
        /// </summary>
        public void Begin(Shader shader = null, BlendMode blendMode = BlendMode.AlphaBlend)
        {
            switch(blendMode)
            {
                case BlendMode.AlphaBlend:
                    GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                    break;
                case BlendMode.PreMultiplied:
                    GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
                    break;
                case BlendMode.Additive:
                    GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
                    break;
                case BlendMode.Multiply:
                    GL.BlendFunc(BlendingFactorSrc.Zero, BlendingFactorDest.SrcColor);
                    break;
            }

            // Kept even when null, so End skips the unbind after a shaderless Begin.
            currentShader = shader;
            if(shader != null)
            {
                shader.Bind();
            }
        }

        /// <summary>
        /// Must be called to draw the final batch; geometry queued after the last flush is never
        /// drawn without it.
        /// </summary>
        public void End()
        {
            // Flushing before the unbind lets the last batch still use the shader bound in Begin.
            FlushPipe();

            if (currentShader != null)
            {
                Shader.Unbind();
            }
        }

        /// <summary>
        /// Pushes both matrices and sets a projection of 0–100 on each axis, which is the space the
        /// DrawRenderTarget quads are built in. Call StopDrawingRTs afterwards so the pushes are
        /// undone.
        /// </summary>
        public void StartDrawingRTs()
        {
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();

            // A 100 by 100 quad at the origin fills the viewport under this projection.
            GL.Ortho(0, 100, 0, 100, -1, 100);

            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
        }

        /// <summary>
        /// The mode is still Modelview from StartDrawingRTs, so the first pop restores the
        /// modelview matrix, then the projection is popped, and the mode returns to Modelview.
        /// </summary>
        public void StopDrawingRTs()
        {
            GL.PopMatrix();

            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();

            GL.MatrixMode(MatrixMode.Modelview);
        }
        #endregion

        #region Pipe Management

        /// <summary>
        /// Sends the open batch to GL and then empties it. It runs even when pCount is 0, which
        /// still sets states and issues a draw of zero vertices.
        /// </summary>
        private void FlushPipe()
        {
            // Texture id 0 unbinds any 2D texture for batches that have no texture.
            uint texId = currTex == null ? 0 : currTex.GLId;

            switch (pType)
            {
                case PrimitiveType.PositionTexCoordColorQuads:
                    SetGLStates(true, v2_1, v2_2, v4_1);
                    GL.BindTexture(TextureTarget.Texture2D, texId);
                    // Vertex count is four per quad, for example 10 queued sprites draw 40
                    // vertices.
                    GL.DrawArrays(BeginMode.Quads, 0, pCount * 4);
                    break;
                case PrimitiveType.PositionTexCoordColorColorColorQuads:
                    // The second SetGLStates overload receives v3_1 as the primary color array,
                    // v3_2 as the secondary color array and v3_3 as the normal array.
                    SetGLStates(true, v2_1, v2_2, v3_1, v3_2, v3_3);
                    GL.BindTexture(TextureTarget.Texture2D, texId);
                    GL.DrawArrays(BeginMode.Quads, 0, pCount * 4);
                    break;
                case PrimitiveType.PositionTexCoordColorDataQuads:
                    // First overload: v4_1 is the RGBA color and v3_1 goes to the normal array as
                    // per-vertex data.
                    SetGLStates(true, v2_1, v2_2, v4_1, v3_1);
                    GL.BindTexture(TextureTarget.Texture2D, texId);
                    GL.DrawArrays(BeginMode.Quads, 0, pCount * 4);
                    break;
                case PrimitiveType.PositionColorTriangles:
                    // No texture coordinates are passed, so the texture coordinate array is
                    // switched off and texturing is disabled.
                    SetGLStates(false, v2_1, color: v4_1);
                    GL.DrawArrays(BeginMode.Triangles, 0, pCount * 3);
                    break;
                case PrimitiveType.PositionColorLines:
                    SetGLStates(false, v2_1, color: v4_1);

                    // Only line batches set the GL line width, from the width stored by the last
                    // ConfigurePipe call.
                    GL.LineWidth(lineWidth);
                    GL.DrawArrays(BeginMode.Lines, 0, pCount * 2);
                    break;
            }

            // The arrays are not cleared; the next calls overwrite entries from index 0.
            pCount = 0;
        }

        /// <summary>
        /// Copies the switch counts into a list, sorts it from highest count to lowest, and walks
        /// it calling Combine on each texture pair. It then clears the table so counting starts
        /// again.
        /// </summary>
        public static void Report()
        {
            var list = new List<Tuple<TextureSwitchEntry, int>>();
            foreach(TextureSwitchEntry tse in textureSwitchData.Keys)
            {
                list.Add(Tuple.Create(tse, textureSwitchData[tse]));
            }

            // Comparing b to a gives descending order, so the most frequent pairs come first.
            list.Sort((a, b) => b.Item2.CompareTo(a.Item2));

            for (int i = 0; i < list.Count; i++)
            {
                Tuple<TextureSwitchEntry, int> curr = list[i];
                // The walk stops at the first pair counted 5 times or fewer, since every later
                // pair has a count no larger, or at the first pair for which Combine returns true.
                if(curr.Item2 <= 5 || curr.Item1.Texture1.Combine(curr.Item1.Texture2))
                {
                    break;
                }
            }

            // Clears the table shared by all Drawer instances.
            textureSwitchData.Clear();
        }

        /// <summary>
        /// Must run before each primitive is written: it flushes the open batch when the new
        /// primitive cannot join it, then records the new kind, texture and line width. Nothing is
        /// flushed while pCount is 0.
        /// </summary>
        private void ConfigurePipe(PrimitiveType type, Texture2D texture, float lineW = -1.0f)
        {
            if (pCount > 0)
            {
                // Moving between textured and untextured drawing needs a flush because the texture
                // enable and binding apply to a whole batch.
                if((texture == null && currTex != null) || (currTex == null && texture != null))
                {
                    FlushPipe();
                }
                else if(currTex != null && texture != null && currTex.GLId != texture.GLId)
                {
                    // Two textures count as different when their GL ids differ, and each such
                    // change adds one to that pair's count before the flush.
                    TextureSwitchEntry tse = new TextureSwitchEntry(currTex, texture);
                    int count;
                    if(!textureSwitchData.TryGetValue(tse, out count))
                    {
                        count = 0;
                    }
                    textureSwitchData[tse] = count + 1;

                    FlushPipe();
                }
                else if(((lineWidth != lineW && lineWidth > 0) || (pType != type)) || (pCount * 4 >= pipeSz - 500))
                {
                    // Flushes for a new line width (only when the old one was positive), a new
                    // kind, or a nearly full batch. With pipeSz 10000 the last check holds once
                    // pCount*4 reaches 9500, so a quad batch flushes at 2375 quads and keeps 500
                    // vertices spare. The check runs once per call, so all the vertices one call
                    // adds must fit in what remains.
                    FlushPipe();
                }
            }

            // Set even after a flush so the next call compares against the primitive just
            // configured.
            lineWidth = lineW;
            pType = type;
            currTex = texture;
        }
        #endregion

        #region Shape Drawing

        /// <summary>
        /// Queues one textured quad tinted by a single color. pos is the screen rectangle and
        /// source is in texel units of tex.
        /// </summary>
        public void DrawSprite(Texture2D tex, RectangleF pos, Rectangle source, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, tex);

            // Corners go right-bottom, right-top, left-top, left-bottom, and the texture
            // coordinates below follow the same order so each corner samples its matching source
            // corner.
            v2_1[pCount * 4    ] = new Vector2(pos.Right, pos.Bottom);
            v2_1[pCount * 4 + 1] = new Vector2(pos.Right, pos.Top);
            v2_1[pCount * 4 + 2] = new Vector2(pos.Left, pos.Top);
            v2_1[pCount * 4 + 3] = new Vector2(pos.Left, pos.Bottom);

            // Texels become 0–1 coordinates by adding the texture offset and dividing by the
            // texture size. For example, Right 32 with offset 0 on a 64-wide texture gives 0.5.
            v2_2[pCount * 4    ] = new Vector2((source.Right + nudge + tex.Offset.X)/tex.Width, (source.Bottom + nudge + tex.Offset.Y)/tex.Height);
            v2_2[pCount * 4 + 1] = new Vector2((source.Right + nudge + tex.Offset.X)/tex.Width, (source.Top + -nudge + tex.Offset.Y)/tex.Height);
            v2_2[pCount * 4 + 2] = new Vector2((source.Left + -nudge + tex.Offset.X)/tex.Width, (source.Top + -nudge + tex.Offset.Y)/tex.Height);
            v2_2[pCount * 4 + 3] = new Vector2((source.Left + -nudge + tex.Offset.X)/tex.Width, (source.Bottom + nudge + tex.Offset.Y)/tex.Height);

            // Color bytes 0–255 are scaled to 0–1 for GL, for example R 128 becomes about 0.502.
            Vector4 c = new Vector4(color.R, color.G, color.B, color.A)/255f;
            v4_1[pCount * 4] = c;
            v4_1[pCount * 4 + 1] = c;
            v4_1[pCount * 4 + 2] = c;
            v4_1[pCount * 4 + 3] = c;

            pCount++;
        }

        /// <summary>
        /// Same quad layout as the single-color overload, but every vertex carries three separate
        /// color vectors instead of one RGBA color.
        /// </summary>
        public void DrawSprite(Texture2D tex, RectangleF pos, Rectangle source, Vector3 color1, Vector3 color2, Vector3 color3)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorColorColorQuads, tex);

            v2_1[pCount * 4] = new Vector2(pos.Right, pos.Bottom);
            v2_1[pCount * 4 + 1] = new Vector2(pos.Right, pos.Top);
            v2_1[pCount * 4 + 2] = new Vector2(pos.Left, pos.Top);
            v2_1[pCount * 4 + 3] = new Vector2(pos.Left, pos.Bottom);

            v2_2[pCount * 4] = new Vector2((source.Right + nudge + tex.Offset.X) / tex.Width, (source.Bottom + nudge + tex.Offset.Y) / tex.Height);
            v2_2[pCount * 4 + 1] = new Vector2((source.Right + nudge + tex.Offset.X) / tex.Width, (source.Top + -nudge + tex.Offset.Y) / tex.Height);
            v2_2[pCount * 4 + 2] = new Vector2((source.Left + -nudge + tex.Offset.X) / tex.Width, (source.Top + -nudge + tex.Offset.Y) / tex.Height);
            v2_2[pCount * 4 + 3] = new Vector2((source.Left + -nudge + tex.Offset.X) / tex.Width, (source.Bottom + nudge + tex.Offset.Y) / tex.Height);

            // The chained assignment puts the same value on all four corners of the quad.
            v3_1[pCount * 4] = v3_1[pCount * 4 + 1] = v3_1[pCount * 4 + 2] = v3_1[pCount * 4 + 3] = color1;
            v3_2[pCount * 4] = v3_2[pCount * 4 + 1] = v3_2[pCount * 4 + 2] = v3_2[pCount * 4 + 3] = color2;
            v3_3[pCount * 4] = v3_3[pCount * 4 + 1] = v3_3[pCount * 4 + 2] = v3_3[pCount * 4 + 3] = color3;

            pCount++;
        }

        /// <summary>
        /// Adds a per-vertex data vector to the single-color quad; FlushPipe sends it to GL as the
        /// normal array.
        /// </summary>
        public void DrawSprite(Texture2D tex, RectangleF pos, Rectangle source, Color color, Vector3 data)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorDataQuads, tex);

            v2_1[pCount * 4    ] = new Vector2(pos.Right, pos.Bottom);
            v2_1[pCount * 4 + 1] = new Vector2(pos.Right, pos.Top);
            v2_1[pCount * 4 + 2] = new Vector2(pos.Left, pos.Top);
            v2_1[pCount * 4 + 3] = new Vector2(pos.Left, pos.Bottom);

            v2_2[pCount * 4    ] = new Vector2((source.Right + nudge + tex.Offset.X)/tex.Width, (source.Bottom + nudge + tex.Offset.Y)/tex.Height);
            v2_2[pCount * 4 + 1] = new Vector2((source.Right + nudge + tex.Offset.X)/tex.Width, (source.Top + -nudge + tex.Offset.Y)/tex.Height);
            v2_2[pCount * 4 + 2] = new Vector2((source.Left + -nudge + tex.Offset.X)/tex.Width, (source.Top + -nudge + tex.Offset.Y)/tex.Height);
            v2_2[pCount * 4 + 3] = new Vector2((source.Left + -nudge + tex.Offset.X)/tex.Width, (source.Bottom + nudge + tex.Offset.Y)/tex.Height);

            Vector4 c = new Vector4(color.R, color.G, color.B, color.A) / 255f;
            v4_1[pCount * 4] = c;
            v4_1[pCount * 4 + 1] = c;
            v4_1[pCount * 4 + 2] = c;
            v4_1[pCount * 4 + 3] = c;

            // The data is the same on all four corners, so it stays constant across the quad.
            v3_1[pCount * 4] = v3_1[pCount * 4 + 1] = v3_1[pCount * 4 + 2] = v3_1[pCount * 4 + 3] = data;

            pCount++;
        }

        /// <summary>
        /// Queues two triangles for each edge between consecutive points of the shadow shape,
        /// forming a strip swept from the shape at origin along dir. The base corners get color c1
        /// and the swept corners get c2.
        /// </summary>
        public void DrawShadow(Vector2 origin, ShadowShape shadow, Vector2 dir)
        {
            ConfigurePipe(PrimitiveType.PositionColorTriangles, null);

            Vector4 c1 = new Vector4(1, 0, 0, 1);
            Vector4 c2 = new Vector4(1, 1, 0, 1);

            // Length-1 iterations, one per edge: a shape with 4 points gives 3 edges and 6
            // triangles. A shape with fewer than 2 points adds nothing.
            for(int a = 0; a < shadow.Positions.Length-1; a++)
            {
                // First triangle: point a, point a moved by dir, and point a+1 moved by dir.
                v2_1[pCount * 3] = shadow.Positions[a] + origin;
                v2_1[pCount * 3 + 1] = shadow.Positions[a] + origin + dir;
                v2_1[pCount * 3 + 2] = shadow.Positions[a + 1] + origin + dir;

                v4_1[pCount * 3] = c1;
                v4_1[pCount * 3 + 1] = c2;
                v4_1[pCount * 3 + 2] = c2;

                pCount++;

                // Second triangle: point a, point a+1, and point a+1 moved by dir, which closes
                // the quad between the two edges.
                v2_1[pCount * 3] = shadow.Positions[a] + origin;
                v2_1[pCount * 3 + 1] = shadow.Positions[a + 1] + origin;
                v2_1[pCount * 3 + 2] = shadow.Positions[a + 1] + origin + dir;

                v4_1[pCount * 3] = c1;
                v4_1[pCount * 3 + 1] = c1;
                v4_1[pCount * 3 + 2] = c2;

                pCount++;
            }
        }

        /// <summary>
        /// Draws one texture of a render target, chosen by target, as a full 0–100 quad. It fits
        /// the projection set by StartDrawingRTs.
        /// </summary>
        public void DrawRenderTarget(RenderTarget rt, Color color, int target = 0)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, rt.GetTexture(target));

            // Corner order matches DrawSprite so the texture coordinates below line up.
            v2_1[pCount * 4] = new Vector2(100, 100);
            v2_1[pCount * 4 + 1] = new Vector2(100, 0);
            v2_1[pCount * 4 + 2] = new Vector2(0, 0);
            v2_1[pCount * 4 + 3] = new Vector2(0, 100);

            // The full 0–1 texture range, so the whole render target texture is shown.
            v2_2[pCount * 4] = new Vector2(1, 1);
            v2_2[pCount * 4 + 1] = new Vector2(1, 0);
            v2_2[pCount * 4 + 2] = new Vector2(0, 0);
            v2_2[pCount * 4 + 3] = new Vector2(0, 1);

            Vector4 c = new Vector4(color.R, color.G, color.B, color.A) / 255f;
            v4_1[pCount * 4] = c;
            v4_1[pCount * 4 + 1] = c;
            v4_1[pCount * 4 + 2] = c;
            v4_1[pCount * 4 + 3] = c;

            pCount++;
        }

        /// <summary>
        /// Same full-screen quad as the other overload, for a texture given directly.
        /// </summary>
        public void DrawRenderTarget(Texture2D rt, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, rt);

            v2_1[pCount * 4] = new Vector2(100, 100);
            v2_1[pCount * 4 + 1] = new Vector2(100, 0);
            v2_1[pCount * 4 + 2] = new Vector2(0, 0);
            v2_1[pCount * 4 + 3] = new Vector2(0, 100);

            v2_2[pCount * 4] = new Vector2(1, 1);
            v2_2[pCount * 4 + 1] = new Vector2(1, 0);
            v2_2[pCount * 4 + 2] = new Vector2(0, 0);
            v2_2[pCount * 4 + 3] = new Vector2(0, 1);

            Vector4 c = new Vector4(color.R, color.G, color.B, color.A) / 255f;
            v4_1[pCount * 4] = c;
            v4_1[pCount * 4 + 1] = c;
            v4_1[pCount * 4 + 2] = c;
            v4_1[pCount * 4 + 3] = c;

            pCount++;
        }

        #region Vector Graphics

        /// <summary>
        /// Queues four line segments forming the outline of a width by height rectangle whose
        /// corner is at pos. thickness sets the GL line width for the batch.
        /// </summary>
        public void DrawRectangle(Vector2 pos, float width, float height, float thickness, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);

            Vector4 c = new Vector4(color.R, color.G, color.B, color.A) / 255f;

            // Each line uses two vertices at pCount*2 and pCount*2+1, and pCount is advanced after
            // each segment.
            v4_1[pCount * 2] = v4_1[pCount*2 + 1] = c;
            v2_1[pCount * 2] = new Vector2(pos.X, pos.Y);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X + width, pos.Y);

            pCount++;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
            v2_1[pCount * 2] = new Vector2(pos.X + width, pos.Y);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X + width, pos.Y + height);

            pCount++;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
            v2_1[pCount * 2] = new Vector2(pos.X, pos.Y);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X, pos.Y + height);

            pCount++;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
            v2_1[pCount * 2] = new Vector2(pos.X, pos.Y + height);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X + width, pos.Y + height);

            pCount++;
        }

        /// <summary>
        /// Queues one segment from p1 to p2; calls with different thickness end up in separate
        /// batches.
        /// </summary>
        public void DrawLine(Vector2 p1, Vector2 p2, float thickness, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);

            Vector4 c = new Vector4(color.R, color.G, color.B, color.A) / 255f;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
            v2_1[pCount * 2] = p1;
            v2_1[pCount * 2 + 1] = p2;

            pCount++;
        }

        /// <summary>
        /// Approximates a circle outline with segments line pieces from points on the circle. For
        /// example, 4 segments gives a square with corners on the circle.
        /// </summary>
        public void DrawCircle(Vector2 pos, float radius, float thickness, int segments, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);

            Vector4 c = new Vector4(color.R, color.G, color.B, color.A) / 255f;

            // 6.28 radians is close to one full turn. A segments value of 0 makes this a division
            // by zero and the loop then adds nothing.
            float div = 6.28f / segments;

            for(int i = 0; i < segments; i++)
            {
                float angle = div * i;

                // Each piece runs from angle to angle+div, so consecutive pieces share an
                // endpoint.
                Vector2 p1 = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius + pos;
                Vector2 p2 = new Vector2((float)Math.Cos(angle + div), (float)Math.Sin(angle + div)) * radius + pos;

                v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
                v2_1[pCount * 2] = p1;
                v2_1[pCount * 2 + 1] = p2;

                pCount++;
            }
        }

        /// <summary>
        /// Queues the shaft from p1 to p2 plus two head lines of length headSz that end at p2.
        /// </summary>
        public void DrawArrow(Vector2 p1, Vector2 p2, float thickness, float headSz, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);

            Vector4 c = new Vector4(color.R, color.G, color.B, color.A) / 255f;

            // Direction of the shaft in radians, from p1 toward p2.
            float angle = (float)Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);

            // The two head points use the shaft angle plus and minus 10 radians, scaled by headSz
            // and placed around p2.
            Vector2 headL = p2 + new Vector2((float)Math.Cos(angle + 10), (float)Math.Sin(angle + 10)) * headSz;
            Vector2 headR = p2 + new Vector2((float)Math.Cos(angle - 10), (float)Math.Sin(angle - 10)) * headSz;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
            v2_1[pCount * 2] = p1;
            v2_1[pCount * 2 + 1] = p2;

            pCount++;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
            v2_1[pCount * 2] = headL;
            v2_1[pCount * 2 + 1] = p2;

            pCount++;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = c;
            v2_1[pCount * 2] = headR;
            v2_1[pCount * 2 + 1] = p2;

            pCount++;
        }

        /// <summary>
        /// Draws the arrow twice: a solid black pass and then a stippled pass in the given color on
        /// top of it.
        /// </summary>
        public void DrawDashedArrow(Vector2 p1, Vector2 p2, int dashLen, float thickness, float headSz, Color color)
        {
            // The flush after each pass is needed because the stipple state applies at draw time
            // and the two passes must use different states.
            DrawArrow(p1, p2, thickness, headSz, Color.Black);
            FlushPipe();

            // dashLen is the stipple repeat factor for the pattern; it is switched off again right
            // after the second flush, so later lines stay solid.
            GL.Enable(EnableCap.LineStipple);
            GL.LineStipple(dashLen, 0x5555);
            DrawArrow(p1, p2, thickness, headSz, color);
            FlushPipe();
            GL.Disable(EnableCap.LineStipple);
        }
        #endregion

        #region Text

        /// <summary>
        /// Lays out the text with the font and queues one quad per glyph, grouped by the texture
        /// each glyph set uses. Glyph positions are relative to pos.
        /// </summary>
        public void DrawString(BitmapFont font, string text, Vector2 pos, Color color)
        {
            Vector4 color2 = new Vector4(color.R, color.G, color.B, color.A) / 255f;
            // A new BitmapString is built on every call.
            BitmapString s = font.MakeText(int.MaxValue, text);

            foreach (Tuple<Texture2D, GlyphQuad[]> bitmask in s.Data)
            {
                var t = bitmask.Item1;

                foreach (GlyphQuad f in bitmask.Item2)
                {
                    // Called per glyph so a texture change between glyph groups flushes the batch.
                    // -1 marks the batch as not being a line batch.
                    ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, t, -1);
                    RectangleF r = new RectangleF(pos.X + f.Position.X, pos.Y + f.Position.Y, f.Position.Width, f.Position.Height);

                    v2_1[pCount * 4    ] = new Vector2(r.Right , r.Bottom);
                    v2_1[pCount * 4 + 1] = new Vector2(r.Right , r.Top);
                    v2_1[pCount * 4 + 2] = new Vector2(r.Left  , r.Top);
                    v2_1[pCount * 4 + 3] = new Vector2(r.Left  , r.Bottom);

                    // Glyph source texels are divided by the texture size with no offset or nudge,
                    // unlike DrawSprite.
                    v2_2[pCount * 4    ] = new Vector2((f.Source.Right + 0) / (float)t.Width, (f.Source.Bottom + 0) / (float)t.Height);
                    v2_2[pCount * 4 + 1] = new Vector2((f.Source.Right + 0) / (float)t.Width, (f.Source.Top + 0) / (float)t.Height);
                    v2_2[pCount * 4 + 2] = new Vector2((f.Source.Left + 0) / (float)t.Width, (f.Source.Top + 0) / (float)t.Height);
                    v2_2[pCount * 4 + 3] = new Vector2((f.Source.Left + 0) / (float)t.Width, (f.Source.Bottom + 0) / (float)t.Height);

                    v4_1[pCount * 4    ] = color2;
                    v4_1[pCount * 4 + 1] = color2;
                    v4_1[pCount * 4 + 2] = color2;
                    v4_1[pCount * 4 + 3] = color2;

                    pCount++;
                }
            }
        }

        /// <summary>
        /// Draws already laid-out text in its own color, scaling glyph positions and sizes around
        /// pos by scale.
        /// </summary>
        public void DrawString(BitmapString text, Vector2 pos, float scale = 1)
        {
            Vector4 color = new Vector4(text.StringColor.R, text.StringColor.G, text.StringColor.B, text.StringColor.A) / 255f;

            foreach (Tuple<Texture2D, GlyphQuad[]> bitmask in text.Data)
            {
                var tex = bitmask.Item1;

                foreach (GlyphQuad f in bitmask.Item2)
                {
                    ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, tex, -1);
                    // Scale multiplies both the offset from pos and the glyph size, so at scale 2
                    // a glyph at offset 10 moves to 20 and doubles in size.
                    RectangleF r = new RectangleF(pos.X + f.Position.X * scale, pos.Y + f.Position.Y * scale, f.Position.Width * scale, f.Position.Height * scale);

                    v2_1[pCount * 4] = new Vector2(r.Right, r.Bottom);
                    v2_1[pCount * 4 + 1] = new Vector2(r.Right, r.Top);
                    v2_1[pCount * 4 + 2] = new Vector2(r.Left, r.Top);
                    v2_1[pCount * 4 + 3] = new Vector2(r.Left, r.Bottom);

                    v2_2[pCount * 4] = new Vector2((f.Source.Right + 0) / (float)tex.Width, (f.Source.Bottom + 0) / (float)tex.Height);
                    v2_2[pCount * 4 + 1] = new Vector2((f.Source.Right + 0) / (float)tex.Width, (f.Source.Top + 0) / (float)tex.Height);
                    v2_2[pCount * 4 + 2] = new Vector2((f.Source.Left + 0) / (float)tex.Width, (f.Source.Top + 0) / (float)tex.Height);
                    v2_2[pCount * 4 + 3] = new Vector2((f.Source.Left + 0) / (float)tex.Width, (f.Source.Bottom + 0) / (float)tex.Height);

                    v4_1[pCount * 4] = v4_1[pCount * 4 + 1] = v4_1[pCount * 4 + 2] = v4_1[pCount * 4 + 3] = color;

                    pCount++;
                }
            }
        }
        #endregion 

        #endregion

        #region Internal Helpers

        /// <summary>
        /// Static records of the GL state last set by either SetGLStates overload, shared by all
        /// Drawer instances. They are compared with requested arrays by reference so GL is called
        /// only on changes.
        /// </summary>
        private static bool currUseTex;
        private static Vector2[] currVerts;
        private static Vector2[] currTexC;
        private static Vector3[] currNormal;
        private static Vector4[] currColor;
        private static Vector3[] currColor1;
        private static Vector3[] currColor2;

        /// <summary>
        /// Sets texturing and the client arrays for a batch with an RGBA color. A null argument
        /// switches that array off, and an array already bound to a pointer is not rebound.
        /// </summary>
        private static void SetGLStates(bool useTex = false, Vector2[] vertices = null, Vector2[] texC = null, Vector4[] color = null, Vector3[] normal = null)
        {
            //Handle Enabling/Disabling of Textures
            if (currUseTex != useTex)
            {
                if (useTex)
                {
                    GL.Enable(EnableCap.Texture2D);
                }
                else
                {
                    GL.Disable(EnableCap.Texture2D);
                }
            }
            // Stored on every call, even when it did not change.
            currUseTex = useTex;


            //Handle Setting Vertex Pointer
            if (vertices != currVerts)
            {
                // Enabled only when nothing was bound before; going from one array to another just
                // resets the pointer.
                if (currVerts == null)
                {
                    GL.EnableClientState(ArrayCap.VertexArray);
                }
                else if (vertices == null)
                {
                    GL.DisableClientState(ArrayCap.VertexArray);
                }

                // Stored by reference, so later writes to the same array are seen by GL at the
                // next draw without rebinding.
                currVerts = vertices;

                if (currVerts != null)
                {
                    GL.VertexPointer(2, VertexPointerType.Float, 0, currVerts);
                }
            }

            //Handle Setting TexCoord Pointer
            if (texC != currTexC)
            {
                if (currTexC == null)
                {
                    GL.EnableClientState(ArrayCap.TextureCoordArray);
                }
                else if (texC == null)
                {
                    GL.DisableClientState(ArrayCap.TextureCoordArray);
                }

                currTexC = texC;

                if (currTexC != null)
                {
                    GL.TexCoordPointer(2, TexCoordPointerType.Float, 0, currTexC);
                }
            }

            //Handle Setting Normal Pointer
            if (normal != currNormal)
            {
                if (currNormal == null)
                {
                    GL.EnableClientState(ArrayCap.NormalArray);
                }
                else if (normal == null)
                {
                    GL.DisableClientState(ArrayCap.NormalArray);
                }

                currNormal = normal;

                if (currNormal != null)
                {
                    GL.NormalPointer(NormalPointerType.Float, 0, currNormal);
                }
            }

            //Handle Secondary Color!
            if (currColor2 != null)
            {
                // This overload always switches the secondary color array off if the other
                // overload left it on.
                GL.DisableClientState(ArrayCap.SecondaryColorArray);
                currColor2 = null;
            }

            //Handle Setting Color Pointer
            if (color != currColor)
            {
                // The color array is shared between four-component color here and three-component
                // color in the other overload, so it is enabled only when neither was bound.
                if (currColor == null && currColor1 == null)
                {
                    GL.EnableClientState(ArrayCap.ColorArray);
                }
                else if (color == null)
                {
                    GL.DisableClientState(ArrayCap.ColorArray);
                }

                currColor = color;
                // Clearing the three-component record means a later call to the other overload
                // sees a change and sets its pointer again.
                currColor1 = null;

                if (currColor != null)
                {
                    GL.ColorPointer(4, ColorPointerType.Float, 0, currColor);
                }
            }
        }

        /// <summary>
        /// Same role as the first overload, but with three-component primary color plus a secondary
        /// color array in place of the RGBA color.
        /// </summary>
        private static void SetGLStates(bool useTex = false, Vector2[] vertices = null, Vector2[] texC = null, Vector3[] color1 = null, Vector3[] color2 = null, Vector3[] normal = null)
        {
            //Handle Enabling/Disabling of Textures
            if (currUseTex != useTex)
            {
                if (useTex)
                {
                    GL.Enable(EnableCap.Texture2D);
                }
                else
                {
                    GL.Disable(EnableCap.Texture2D);
                }
            }
            currUseTex = useTex;


            //Handle Setting Vertex Pointer
            if (vertices != currVerts)
            {
                if (currVerts == null)
                {
                    GL.EnableClientState(ArrayCap.VertexArray);
                }
                else if (vertices == null)
                {
                    GL.DisableClientState(ArrayCap.VertexArray);
                }

                currVerts = vertices;

                if (currVerts != null)
                {
                    GL.VertexPointer(2, VertexPointerType.Float, 0, currVerts);
                }
            }

            //Handle Setting TexCoord Pointer
            if (texC != currTexC)
            {
                if (currTexC == null)
                {
                    GL.EnableClientState(ArrayCap.TextureCoordArray);
                }
                else if (texC == null)
                {
                    GL.DisableClientState(ArrayCap.TextureCoordArray);
                }

                currTexC = texC;

                if (currTexC != null)
                {
                    GL.TexCoordPointer(2, TexCoordPointerType.Float, 0, currTexC);
                }
            }

            //Handle Setting Normal Pointer
            if (normal != currNormal)
            {
                if (currNormal == null)
                {
                    GL.EnableClientState(ArrayCap.NormalArray);
                }
                else if (normal == null)
                {
                    GL.DisableClientState(ArrayCap.NormalArray);
                }

                currNormal = normal;

                if (currNormal != null)
                {
                    GL.NormalPointer(NormalPointerType.Float, 0, currNormal);
                }
            }

            //Handle Setting Secondary Color Pointer
            if (color2 != currColor2)
            {
                if (currColor2 == null)
                {
                    GL.EnableClientState(ArrayCap.SecondaryColorArray);
                }
                else if (color2 == null)
                {
                    GL.DisableClientState(ArrayCap.SecondaryColorArray);
                }

                // FlushPipe passes v3_2 here, so it stays bound across calls that use the same
                // array.
                currColor2 = color2;

                if (currColor2 != null)
                {
                    GL.SecondaryColorPointer(3, ColorPointerType.Float, 0, currColor2);
                }
            }

            //Handle Setting Color Pointer
            if (color1 != currColor1)
            {
                // Same sharing rule as the first overload: enable only when neither color record
                // is set.
                if (currColor == null && currColor1 == null)
                {
                    GL.EnableClientState(ArrayCap.ColorArray);
                }
                else if (color1 == null)
                {
                    GL.DisableClientState(ArrayCap.ColorArray);
                }

                currColor1 = color1;
                // Clearing the four-component record makes the first overload set its own color
                // pointer next time it is used.
                currColor = null;

                if (currColor1 != null)
                {
                    // Three floats per vertex, matching the Vector3 arrays.
                    GL.ColorPointer(3, ColorPointerType.Float, 0, currColor1);
                }
            }
        }
        #endregion
    }
}
