// Stands in for FarseerPhysics.Factories.FixtureFactory: the three Attach calls the engine makes.
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using OpenTK;

namespace FarseerPhysics.Factories
{
    public static class FixtureFactory
    {
        public static Fixture AttachCircle(float radius, float density, Body body)
        {
            return AttachCircle(radius, density, body, Vector2.Zero);
        }

        public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset)
        {
            // This stub does not check the radius, whereas Farseer's AttachCircle throws
            // ArgumentOutOfRangeException when the radius is not above zero.
            return body.CreateFixture(new Disc(radius, offset, density));
        }

        /// <summary>
        /// A width x height box centred on offset.
        /// </summary>
        public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body)
        {
            var half = new Vector2(width / 2f, height / 2f);
            var box = new Vertices(new[] { offset - half, offset + new Vector2(half.X, -half.Y), offset + half, offset + new Vector2(-half.X, half.Y) });
            return body.CreateFixture(new PolygonShape(box, density));
        }

        /// <summary>
        /// One fixture per convex polygon.
        /// </summary>
        public static List<Fixture> AttachCompoundPolygon(List<Vertices> list, float density, Body body)
        {
            var fixtures = new List<Fixture>();
            foreach (var vertices in list)
                fixtures.Add(body.CreateFixture(new PolygonShape(vertices, density)));
            return fixtures;
        }
    }
}
