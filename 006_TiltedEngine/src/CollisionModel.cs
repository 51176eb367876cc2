/*
 * Collects collision shapes and physics settings, then applies them to a Farseer body. Polygons
 * are turned into convex pieces as they are added, and circles are stored with their offset.
 * AttachCollisionModel adds every stored shape as fixtures using the shared density, then copies
 * the flags onto the body.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using FarseerPhysics.Common.ConvexHull;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.DebugView;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using OpenTK;

namespace TiltedEngine
{
    public class CollisionModel
    {
        private List<Vertices> vertices;
        private List<Tuple<Vector2, float>> circles;
        private bool collisionResponse;
        private bool isStatic;
        private bool shootThrough;
        private float linearDamping;
        private float density;


        public bool IsStatic
        {
            get { return isStatic; }
        }

        public CollisionModel(bool collisionResponse, bool isStatic, bool shootThrough, float linearDamping, float density)
        {
            vertices = new List<Vertices>();
            circles = new List<Tuple<Vector2, float>>();
            this.collisionResponse = collisionResponse;
            this.isStatic = isStatic;
            this.linearDamping = linearDamping;
            this.density = density;
            this.shootThrough = shootThrough;
        }

        /// <summary>
        /// Density is left unchanged here, and none of these values reach a body until a later
        /// AttachCollisionModel call.
        /// </summary>
        public void SetPhysicsProperties(bool collisionResponse, bool isStatic, bool shootThrough, float linearDamping)
        {
            this.collisionResponse = collisionResponse;
            this.isStatic = isStatic;
            this.linearDamping = linearDamping;
            this.shootThrough = shootThrough;
        }

        public void AddPolygon(Vector2[] vectors)
        {
            Vertices temp = new Vertices(vectors);
            // Any concave outline is replaced by its convex hull, so indentations are lost. The
            // hull is then partitioned into polygons that Farseer can attach.
            temp = GiftWrap.GetConvexHull(temp);
            this.vertices.AddRange(BayazitDecomposer.ConvexPartition(temp));
        }

        public void AddCircle(Vector2 offset, float radius)
        {
            circles.Add(Tuple.Create<Vector2, float>(offset, radius));
        }

        public void AttachCollisionModel(FarseerPhysics.Dynamics.Body body)
        {
            FixtureFactory.AttachCompoundPolygon(vertices, density, body);
            foreach (Tuple<Vector2, float> circ in circles)
            {
                FixtureFactory.AttachCircle(circ.Item2, density, body, circ.Item1);
            }
            AttachPhysicsProperties(body);
        }

        private void AttachPhysicsProperties(FarseerPhysics.Dynamics.Body body)
        {
            // A body without collision response becomes a sensor.
            body.IsSensor = !collisionResponse;
            body.IsStatic = isStatic;
            body.LinearDamping = linearDamping;
            if (shootThrough)
            {
                // The mask keeps every category bit except the one with value 16 and the sign bit,
                // so this body ignores fixtures in that category.
                body.CollidesWith = (Category)(int.MaxValue - 16);
            }
        }
    }

}
