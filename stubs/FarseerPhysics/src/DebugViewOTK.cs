// Stands in for FarseerPhysics' OpenTK debug view: draws fixture outlines, bounding boxes and
// contact normals of one world with immediate-mode GL lines.
using System;
using FarseerPhysics.Collision;
using FarseerPhysics.Dynamics;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace FarseerPhysics.DebugView
{
    // The engine imports this namespace; the view itself lives in FarseerPhysics.DebugViews.
    internal static class DebugViewNamespace { }
}

namespace FarseerPhysics.DebugViews
{
    public class DebugViewOTK
    {
        readonly World world;
        DebugViewFlags flags;

        public DebugViewOTK(World world)
        {
            this.world = world;
        }

        /// <summary>
        /// Lines need no fonts or textures, so there is nothing to load.
        /// </summary>
        public void LoadContent()
        {
        }

        public void AppendFlags(DebugViewFlags flags)
        {
            this.flags |= flags;
        }

        /// <summary>
        /// projection maps the screen, view maps world units onto it; both are restored after.
        /// </summary>
        public void RenderDebugData(ref Matrix4 projection, ref Matrix4 view)
        {
            GL.PushAttrib(AttribMask.EnableBit | AttribMask.CurrentBit);
            GL.Disable(EnableCap.Texture2D);
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadMatrix(ref projection);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadMatrix(ref view);
            // Only the Shape, AABB and ContactNormals flags draw anything in this stub. Joint,
            // ContactPoints, Controllers and CenterOfMass can be appended but show nothing,
            // whereas Farseer's debug views draw contact points, joints and centres of mass.
            GL.Begin(PrimitiveType.Lines);
            foreach (var f in world.ActiveFixtures())
            {
                var shape = f.Shape.ToWorld(f.Body.Position, Common.Mat22.Identity);
                if ((flags & DebugViewFlags.Shape) != 0)
                {
                    if (f.Body.IsSensor)
                        GL.Color3(0.4f, 0.6f, 1f);
                    else if (f.Body.IsStatic)
                        GL.Color3(0.5f, 0.9f, 0.5f);
                    else
                        GL.Color3(0.9f, 0.7f, 0.7f);
                    if (shape.V.Length == 1)
                    {
                        // A circle is outlined with 16 segments and no radius line, whereas
                        // Farseer's debug view also draws an axis line showing the body's
                        // rotation.
                        for (int i = 0; i < 16; i++)
                        {
                            Line(shape.V[0] + Around(i) * shape.R, shape.V[0] + Around(i + 1) * shape.R);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < shape.V.Length; i++)
                            Line(shape.V[i], shape.V[(i + 1) % shape.V.Length]);
                    }
                }
                if ((flags & DebugViewFlags.AABB) != 0)
                {
                    GL.Color3(0.6f, 0.6f, 0.6f);
                    var box = new AABB(shape.Min, shape.Max).Vertices;
                    for (int i = 0; i < 4; i++)
                        Line(box[i], box[(i + 1) % 4]);
                }
            }
            if ((flags & DebugViewFlags.ContactNormals) != 0)
            {
                GL.Color3(1f, 0.3f, 0.3f);
                foreach (var c in world.Contacts.Values)
                {
                    Vector2 normal;
                    Common.FixedArray2<Vector2> points;
                    c.GetWorldManifold(out normal, out points);
                    Line(points[0], points[0] + normal * 0.3f);
                }
            }
            GL.End();
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PopAttrib();
        }

        static Vector2 Around(int i)
        {
            double angle = i * Math.PI / 8;
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        static void Line(Vector2 from, Vector2 to)
        {
            GL.Vertex2(from);
            GL.Vertex2(to);
        }
    }
}
