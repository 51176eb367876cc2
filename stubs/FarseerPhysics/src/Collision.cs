// Stands in for FarseerPhysics' collision types (AABB, Shape, PolygonShape and the circle shape
// made by FixtureFactory.AttachCircle), with separating-axis overlap tests and ray casts.
using System;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using OpenTK;

namespace FarseerPhysics.Collision
{
    public struct AABB
    {
        internal Vector2 LowerBound, UpperBound;

        /// <summary>
        /// Unlike Farseer's AABB, whose bounds are public fields, this stub keeps LowerBound and
        /// UpperBound internal.
        /// </summary>
        public AABB(Vector2 min, Vector2 max)
        {
            LowerBound = min;
            UpperBound = max;
        }

        public Vertices Vertices
        {
            get
            {
                return new Vertices(new[] { LowerBound, new Vector2(UpperBound.X, LowerBound.Y), UpperBound, new Vector2(LowerBound.X, UpperBound.Y) });
            }
        }

        /// <summary>
        /// True when the two shapes, placed by their transforms, overlap or touch.
        /// </summary>
        public static bool TestOverlap(Shape shapeA, int indexA, Shape shapeB, int indexB, ref Transform xfA, ref Transform xfB)
        {
            Vector2 normal, point;
            float depth;
            // Farseer answers this with a GJK distance query and ignores no arguments; this stub
            // runs a separating-axis test with zero slop and ignores indexA and indexB, which
            // Farseer uses to select a child of a chain shape.
            return Convex.Overlap(shapeA.ToWorld(xfA.Position, xfA.Rotation), shapeB.ToWorld(xfB.Position, xfB.Rotation), 0f, out normal, out depth, out point);
        }

        internal bool Overlaps(Convex c)
        {
            return c.Min.X <= UpperBound.X && c.Max.X >= LowerBound.X && c.Min.Y <= UpperBound.Y && c.Max.Y >= LowerBound.Y;
        }
    }

    /// <summary>
    /// A shape placed in the world: a convex polygon (R = 0) or a circle (one point, radius R).
    /// Polygon points run counter-clockwise (y-up), so edge i's outward normal is its right
    /// perpendicular.
    /// </summary>
    internal sealed class Convex
    {
        public readonly Vector2[] V;
        public readonly float R;
        public readonly Vector2 Min, Max;

        public Convex(Vector2[] v, float r)
        {
            V = v;
            R = r;
            Min = new Vector2(float.MaxValue);
            Max = new Vector2(float.MinValue);
            foreach (var p in v)
            {
                Min = Vector2.ComponentMin(Min, p);
                Max = Vector2.ComponentMax(Max, p);
            }
            Min -= new Vector2(r);
            Max += new Vector2(r);
        }

        Vector2 Normal(int i)
        {
            return (V[(i + 1) % V.Length] - V[i]).PerpendicularRight.Normalized();
        }

        void Project(Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (var p in V)
            {
                float d = Vector2.Dot(p, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
            min -= R;
            max += R;
        }

        Vector2 Support(Vector2 dir)
        {
            Vector2 best = V[0];
            foreach (var p in V)
            {
                if (Vector2.Dot(p, dir) > Vector2.Dot(best, dir))
                    best = p;
            }
            return best + dir * R;
        }

        /// <summary>
        /// Separating-axis test. Overlap (or a gap of at most slop) gives true, the normal from a
        /// towards b, the depth (negative for a gap) and a point between the two.
        /// </summary>
        public static bool Overlap(Convex a, Convex b, float slop, out Vector2 normal, out float depth, out Vector2 point)
        {
            normal = Vector2.UnitX;
            depth = float.MaxValue;
            point = Vector2.Zero;
            if (!TestAxes(a, b, a, slop, ref normal, ref depth) || !TestAxes(a, b, b, slop, ref normal, ref depth))
                return false;
            if (depth == float.MaxValue && !TestAxis(a, b, Vector2.UnitX, slop, ref normal, ref depth))
                return false;
            point = b.Support(-normal) + normal * (depth / 2f);
            return true;
        }

        static bool TestAxes(Convex a, Convex b, Convex source, float slop, ref Vector2 normal, ref float depth)
        {
            if (source.V.Length == 1)
            {
                // A circle's axis runs from its centre to the other shape's nearest point.
                var other = source == a ? b : a;
                var c = source.V[0];
                var nearest = other.V[0];
                foreach (var p in other.V)
                {
                    if ((p - c).LengthSquared < (nearest - c).LengthSquared)
                        nearest = p;
                }
                var axis = nearest - c;
                return axis.LengthSquared < 1e-12f || TestAxis(a, b, axis.Normalized(), slop, ref normal, ref depth);
            }
            for (int i = 0; i < source.V.Length; i++)
            {
                var axis = source.Normal(i);
                if (!float.IsNaN(axis.X) && !TestAxis(a, b, axis, slop, ref normal, ref depth))
                    return false;
            }
            return true;
        }

        static bool TestAxis(Convex a, Convex b, Vector2 axis, float slop, ref Vector2 normal, ref float depth)
        {
            float minA, maxA, minB, maxB;
            a.Project(axis, out minA, out maxA);
            b.Project(axis, out minB, out maxB);
            float aBelow = maxA - minB, bBelow = maxB - minA;
            float overlap = Math.Min(aBelow, bBelow);
            if (overlap < -slop)
                return false;
            if (overlap < depth)
            {
                depth = overlap;
                normal = aBelow <= bBelow ? axis : -axis;
            }
            return true;
        }

        /// <summary>
        /// Where the segment p1-p2 enters the shape, as a fraction of the segment (up to
        /// maxFraction). A segment that starts inside does not hit.
        /// </summary>
        public bool RayCast(Vector2 p1, Vector2 p2, float maxFraction, out float fraction, out Vector2 normal)
        {
            fraction = 0f;
            normal = Vector2.Zero;
            var d = p2 - p1;
            if (V.Length == 1)
            {
                var s = p1 - V[0];
                float b = Vector2.Dot(s, d), c = s.LengthSquared - R * R, rr = d.LengthSquared;
                float sigma = b * b - rr * c;
                if (c < 0f || sigma < 0f || rr < 1e-12f)
                    return false;
                float t = -(b + (float)Math.Sqrt(sigma));
                if (t < 0f || t > maxFraction * rr)
                    return false;
                fraction = t / rr;
                normal = (s + d * fraction).Normalized();
                return true;
            }
            float lower = 0f, upper = maxFraction;
            int index = -1;
            for (int i = 0; i < V.Length; i++)
            {
                var n = Normal(i);
                float numerator = Vector2.Dot(n, V[i] - p1), denominator = Vector2.Dot(n, d);
                if (denominator == 0f)
                {
                    if (numerator < 0f)
                        return false;
                }
                else if (denominator < 0f && numerator < lower * denominator)
                {
                    lower = numerator / denominator;
                    index = i;
                }
                else if (denominator > 0f && numerator < upper * denominator)
                {
                    upper = numerator / denominator;
                }
                if (upper < lower)
                    return false;
            }
            if (index < 0)
                return false;
            fraction = lower;
            normal = Normal(index);
            return true;
        }

        public bool Contains(Vector2 p)
        {
            if (V.Length == 1)
                return (p - V[0]).LengthSquared <= R * R;
            for (int i = 0; i < V.Length; i++)
            {
                if (Vector2.Dot(Normal(i), p - V[i]) > 0f)
                    return false;
            }
            return true;
        }
    }
}

namespace FarseerPhysics.Collision.Shapes
{
    public abstract class Shape
    {
        internal float Density;
        internal abstract float Area { get; }
        /// <summary>
        /// Half the shape's smallest width: how far it may move in one sub-step.
        /// </summary>
        internal abstract float Extent { get; }
        internal abstract Convex ToWorld(Vector2 position, Mat22 rotation);
    }

    public class PolygonShape : Shape
    {
        internal readonly Vertices Vertices;

        public PolygonShape(Vertices vertices, float density)
        {
            Vertices = new Vertices(vertices);
            if (Vertices.SignedArea() < 0f)
                Vertices.Reverse();
            Density = density;
        }

        internal override float Area { get { return Vertices.SignedArea(); } }

        internal override float Extent
        {
            get
            {
                var box = ToWorld(Vector2.Zero, Mat22.Identity);
                return Math.Min(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y) / 2f;
            }
        }

        internal override Convex ToWorld(Vector2 position, Mat22 rotation)
        {
            var v = new Vector2[Vertices.Count];
            for (int i = 0; i < v.Length; i++)
                v[i] = rotation.Mul(Vertices[i]) + position;
            return new Convex(v, 0f);
        }
    }

    /// <summary>
    /// The circle fixture shape (not named CircleShape: the engine has a script node of that name).
    /// </summary>
    internal sealed class Disc : Shape
    {
        readonly float radius;
        readonly Vector2 offset;

        public Disc(float radius, Vector2 offset, float density)
        {
            this.radius = radius;
            this.offset = offset;
            Density = density;
        }

        internal override float Area { get { return (float)Math.PI * radius * radius; } }
        internal override float Extent { get { return radius; } }

        internal override Convex ToWorld(Vector2 position, Mat22 rotation)
        {
            return new Convex(new[] { rotation.Mul(offset) + position }, radius);
        }
    }
}
