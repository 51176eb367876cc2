// Stands in for FarseerPhysics' common types (Vertices, Mat22, Transform, FixedArray2, GiftWrap,
// BayazitDecomposer, DebugViewFlags): only what the engine, game and editor call.
using System;
using System.Collections.Generic;
using OpenTK;

namespace FarseerPhysics
{
    [Flags]
    public enum DebugViewFlags
    {
        Shape = 1,
        Joint = 2,
        AABB = 4,
        ContactPoints = 16,
        ContactNormals = 32,
        Controllers = 256,
        CenterOfMass = 512
    }
}

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices() { }
        public Vertices(IEnumerable<Vector2> vertices) : base(vertices) { }

        internal static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }

        /// <summary>
        /// Positive when the points run counter-clockwise in a y-up frame.
        /// </summary>
        internal float SignedArea()
        {
            float area = 0f;
            for (int i = 0; i < Count; i++)
                area += Cross(this[i], this[(i + 1) % Count]);
            return area / 2f;
        }
    }

    /// <summary>
    /// A 2x2 matrix given row by row.
    /// </summary>
    public struct Mat22
    {
        internal float A11, A12, A21, A22;
        internal static readonly Mat22 Identity = new Mat22(1f, 0f, 0f, 1f);

        public Mat22(float a11, float a12, float a21, float a22)
        {
            A11 = a11; A12 = a12; A21 = a21; A22 = a22;
        }

        internal Vector2 Mul(Vector2 v)
        {
            return new Vector2(A11 * v.X + A12 * v.Y, A21 * v.X + A22 * v.Y);
        }
    }

    public struct Transform
    {
        internal Vector2 Position;
        internal Mat22 Rotation;

        public Transform(ref Vector2 position, ref Mat22 rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }

    public struct FixedArray2<T>
    {
        T value0, value1;

        public T this[int index]
        {
            // Any index other than 0 reads or writes the second slot in this stub, while Farseer's
            // FixedArray2 throws IndexOutOfRangeException for an index other than 0 or 1.
            get { return index == 0 ? value0 : value1; }
            set { if (index == 0) value0 = value; else value1 = value; }
        }
    }
}

namespace FarseerPhysics.Common.ConvexHull
{
    public static class GiftWrap
    {
        /// <summary>
        /// Jarvis march: from the leftmost point, each step takes the point with no other point
        /// on its right (the farthest one when several are in line).
        /// </summary>
        public static Vertices GetConvexHull(Vertices vertices)
        {
            if (vertices.Count <= 3)
                return new Vertices(vertices);

            int start = 0;
            for (int i = 1; i < vertices.Count; i++)
            {
                if (vertices[i].X < vertices[start].X || (vertices[i].X == vertices[start].X && vertices[i].Y < vertices[start].Y))
                    start = i;
            }

            var hull = new Vertices();
            int current = start;
            do
            {
                hull.Add(vertices[current]);
                int next = current == 0 ? 1 : 0;
                for (int i = 0; i < vertices.Count; i++)
                {
                    Vector2 toNext = vertices[next] - vertices[current], toI = vertices[i] - vertices[current];
                    float cross = Vertices.Cross(toNext, toI);
                    if (cross < 0f || (cross == 0f && toI.LengthSquared > toNext.LengthSquared))
                        next = i;
                }
                current = next;
            } while (vertices[current] != vertices[start] && hull.Count < vertices.Count);
            return hull;
        }
    }
}

namespace FarseerPhysics.Common.Decomposition
{
    public static class BayazitDecomposer
    {
        /// <summary>
        /// A convex polygon comes back whole; a concave one is cut into triangles by ear clipping.
        /// </summary>
        public static List<Vertices> ConvexPartition(Vertices vertices)
        {
            var poly = new Vertices(vertices);
            if (poly.SignedArea() < 0f)
                poly.Reverse();
            var result = new List<Vertices>();
            // Farseer's Bayazit decomposer cuts a concave polygon along diagonals into convex
            // pieces that need not be triangles. This stub instead clips one ear triangle at a
            // time until the rest is convex, and keeps that rest whole.
            while (poly.Count > 3 && !IsConvex(poly))
            {
                int ear = -1;
                for (int i = 0; i < poly.Count && ear < 0; i++)
                {
                    Vector2 a = poly[(i + poly.Count - 1) % poly.Count], b = poly[i], c = poly[(i + 1) % poly.Count];
                    if (Vertices.Cross(b - a, c - b) <= 0f)
                        continue;
                    ear = i;
                    foreach (var p in poly)
                    {
                        if (p != a && p != b && p != c && Vertices.Cross(b - a, p - a) >= 0f
                            && Vertices.Cross(c - b, p - b) >= 0f && Vertices.Cross(a - c, p - c) >= 0f)
                        {
                            ear = -1;
                            break;
                        }
                    }
                }
                if (ear < 0)
                    break;
                result.Add(new Vertices(new[] { poly[(ear + poly.Count - 1) % poly.Count], poly[ear], poly[(ear + 1) % poly.Count] }));
                poly.RemoveAt(ear);
            }
            result.Add(poly);
            return result;
        }

        static bool IsConvex(Vertices poly)
        {
            for (int i = 0; i < poly.Count; i++)
            {
                Vector2 a = poly[i], b = poly[(i + 1) % poly.Count], c = poly[(i + 2) % poly.Count];
                if (Vertices.Cross(b - a, c - b) < 0f)
                    return false;
            }
            return true;
        }
    }
}
