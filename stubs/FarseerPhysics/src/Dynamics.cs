// Stands in for FarseerPhysics' World, Body, Fixture and Contact: bodies move by their velocity,
// overlapping fixtures raise OnCollision/OnSeparation and solid pairs are pushed apart. No
// rotation, no impulses between bodies. Step may run on another thread while the game reads
// positions: the body list is locked, contacts are swapped in whole, events run unlocked.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using OpenTK;

namespace FarseerPhysics.Dynamics
{
    [Flags]
    public enum Category
    {
        None = 0,
        Cat1 = 1,
        Cat5 = 16,
        Cat6 = 32,
        All = int.MaxValue
    }

    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);
    public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);
    /// <summary>
    /// Return -1 to ignore the fixture, 0 to stop, a fraction to clip the ray there, 1 to go on.
    /// </summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public class World
    {
        /// <summary>
        /// Shapes closer than this still touch, so a body pushed flat against a wall keeps its
        /// contact instead of separating and colliding again every step.
        /// </summary>
        const float Slop = 0.01f;
        const int MaxSubSteps = 16;

        internal readonly object Sync = new object();
        readonly List<Body> bodies = new List<Body>();
        readonly Vector2 gravity;
        internal Dictionary<long, Contact> Contacts = new Dictionary<long, Contact>();
        int fixtureCount;

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        internal void Add(Body body)
        {
            lock (Sync) bodies.Add(body);
        }

        internal void Remove(Body body)
        {
            lock (Sync) bodies.Remove(body);
        }

        internal Fixture AddFixture(Body body, Shape shape)
        {
            lock (Sync)
            {
                var fixture = new Fixture(body, shape, fixtureCount++);
                body.FixtureList.Add(fixture);
                return fixture;
            }
        }

        internal List<Fixture> ActiveFixtures()
        {
            var list = new List<Fixture>();
            lock (Sync)
            {
                foreach (var body in bodies)
                {
                    if (body.Enabled)
                        list.AddRange(body.FixtureList);
                }
            }
            return list;
        }

        public void Clear()
        {
            lock (Sync)
            {
                bodies.Clear();
                Contacts = new Dictionary<long, Contact>();
            }
        }

        /// <summary>
        /// Moves every enabled, non-static body by its velocity over dt (the caller's time unit),
        /// in sub-steps short enough that no body skips past a thin obstacle.
        /// </summary>
        public void Step(float dt)
        {
            var fixtures = ActiveFixtures().ToArray();
            var moving = new List<Body>();
            int steps = 1;
            foreach (var f in fixtures)
            {
                var body = f.Body;
                if (body.IsStatic)
                    continue;
                if (!moving.Contains(body))
                    moving.Add(body);
                float reach = (body.LinearVelocity + gravity * dt).Length * dt;
                steps = Math.Max(steps, (int)Math.Min(MaxSubSteps, Math.Ceiling(reach / Math.Max(f.Shape.Extent, Slop))));
            }

            float h = dt / steps;
            for (int s = 0; s < steps; s++)
            {
                foreach (var body in moving)
                {
                    if (body.IsStatic)
                        continue;
                    body.LinearVelocity = (body.LinearVelocity + gravity * h) * (1f / (1f + h * body.LinearDamping));
                    body.Position += body.LinearVelocity * h;
                }
                Collide(fixtures);
            }
        }

        void Collide(Fixture[] fixtures)
        {
            foreach (var f in fixtures)
                f.Place();

            var found = new Dictionary<long, Contact>();
            var begun = new List<Contact>();
            for (int i = 0; i < fixtures.Length; i++)
            {
                var a = fixtures[i];
                if (a.Body.IsStatic)
                    continue;
                for (int j = 0; j < fixtures.Length; j++)
                {
                    var b = fixtures[j];
                    if (b.Body == a.Body || (!b.Body.IsStatic && j <= i) || !ShouldCollide(a, b))
                        continue;
                    if (a.World.Min.X > b.World.Max.X + Slop || b.World.Min.X > a.World.Max.X + Slop
                        || a.World.Min.Y > b.World.Max.Y + Slop || b.World.Min.Y > a.World.Max.Y + Slop)
                        continue;
                    var fa = a.Id < b.Id ? a : b;
                    var fb = fa == a ? b : a;
                    Vector2 normal, point;
                    float depth;
                    if (!Convex.Overlap(fa.World, fb.World, Slop, out normal, out depth, out point))
                        continue;
                    long key = ((long)fa.Id << 32) | (uint)fb.Id;
                    Contact contact;
                    if (!Contacts.TryGetValue(key, out contact))
                    {
                        contact = new Contact(fa, fb);
                        begun.Add(contact);
                    }
                    contact.Normal = normal;
                    contact.Point = point;
                    found[key] = contact;
                }
            }

            Dictionary<long, Contact> old;
            lock (Sync)
            {
                old = Contacts;
                Contacts = found;
            }
            foreach (var pair in old)
            {
                if (found.ContainsKey(pair.Key))
                    continue;
                var c = pair.Value;
                c.Touching = false;
                c.FixtureA.Body.RaiseSeparation(c.FixtureA, c.FixtureB);
                c.FixtureB.Body.RaiseSeparation(c.FixtureB, c.FixtureA);
            }
            foreach (var c in begun)
            {
                bool enabledA = c.FixtureA.Body.RaiseCollision(c.FixtureA, c.FixtureB, c);
                bool enabledB = c.FixtureB.Body.RaiseCollision(c.FixtureB, c.FixtureA, c);
                c.Enabled = enabledA && enabledB;
            }

            // Push-out: a few passes, each on fresh positions, so a body in a corner settles.
            for (int pass = 0; pass < 4; pass++)
            {
                foreach (var c in found.Values)
                {
                    Body a = c.FixtureA.Body, b = c.FixtureB.Body;
                    if (!c.Enabled || a.IsSensor || b.IsSensor || (a.IsStatic && b.IsStatic) || a.IsDisposed || b.IsDisposed)
                        continue;
                    c.FixtureA.Place();
                    c.FixtureB.Place();
                    Vector2 normal, point;
                    float depth;
                    if (!Convex.Overlap(c.FixtureA.World, c.FixtureB.World, 0f, out normal, out depth, out point) || depth <= 0f)
                        continue;
                    float shareA = a.IsStatic ? 0f : b.IsStatic ? 1f : 0.5f;
                    a.Position -= normal * depth * shareA;
                    b.Position += normal * depth * (1f - shareA);
                }
            }
        }

        static bool ShouldCollide(Fixture a, Fixture b)
        {
            return (a.Body.CollidesWith & b.Body.CollisionCategories) != 0 && (a.Body.CollisionCategories & b.Body.CollidesWith) != 0;
        }

        /// <summary>
        /// Reports every fixture the segment enters, in no set order, with the fraction along it.
        /// </summary>
        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            float maxFraction = 1f;
            foreach (var f in ActiveFixtures())
            {
                float fraction;
                Vector2 normal;
                if (!f.Shape.ToWorld(f.Body.Position, Mat22.Identity).RayCast(point1, point2, maxFraction, out fraction, out normal))
                    continue;
                float result = callback(f, point1 + (point2 - point1) * fraction, normal, fraction);
                if (result == 0f)
                    return;
                if (result > 0f && result < maxFraction)
                    maxFraction = result;
            }
        }

        /// <summary>
        /// Reports the fixtures whose bounding boxes overlap aabb until the callback returns false.
        /// </summary>
        public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb)
        {
            foreach (var f in ActiveFixtures())
            {
                if (aabb.Overlaps(f.Shape.ToWorld(f.Body.Position, Mat22.Identity)) && !callback(f))
                    return;
            }
        }

        public List<Fixture> TestPointAll(Vector2 point)
        {
            return ActiveFixtures().FindAll(f => f.Shape.ToWorld(f.Body.Position, Mat22.Identity).Contains(point));
        }
    }

    /// <summary>
    /// A new body is static, at the origin, in category Cat1 and colliding with everything.
    /// Category, mask and sensor settings hold for all of the body's fixtures.
    /// </summary>
    public class Body
    {
        readonly World world;

        public Body(World world)
        {
            this.world = world;
            FixtureList = new List<Fixture>();
            Enabled = true;
            IsStatic = true;
            CollisionCategories = Category.Cat1;
            CollidesWith = Category.All;
            world.Add(this);
        }

        public event OnCollisionEventHandler OnCollision;
        public event OnSeparationEventHandler OnSeparation;

        public object UserData { get; set; }
        public bool Enabled { get; set; }
        public bool IsStatic { get; set; }
        public bool IsSensor { get; set; }
        public bool IsBullet { get; set; }
        public bool FixedRotation { get; set; }
        public bool SleepingAllowed { get; set; }
        public bool IsDisposed { get; private set; }
        public float LinearDamping { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 LinearVelocity { get; set; }
        public Category CollisionCategories { get; set; }
        public Category CollidesWith { get; set; }
        public List<Fixture> FixtureList { get; private set; }

        /// <summary>
        /// Density times area, summed over the fixtures.
        /// </summary>
        public float Mass
        {
            get
            {
                float mass = 0f;
                foreach (var f in FixtureList)
                    mass += f.Shape.Density * f.Shape.Area;
                return mass;
            }
        }

        /// <summary>
        /// The touching contacts with enabled bodies, built afresh on each read.
        /// </summary>
        public ContactEdge ContactList
        {
            get
            {
                ContactEdge first = null;
                foreach (var c in world.Contacts.Values)
                {
                    var other = c.FixtureA.Body == this ? c.FixtureB.Body : c.FixtureB.Body == this ? c.FixtureA.Body : null;
                    if (other != null && other.Enabled && !other.IsDisposed)
                        first = new ContactEdge { Contact = c, Other = other, Next = first };
                }
                return first;
            }
        }

        internal Fixture CreateFixture(Shape shape)
        {
            return world.AddFixture(this, shape);
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            if (!IsStatic)
                LinearVelocity += impulse / (Mass > 0f ? Mass : 1f);
        }

        public void GetTransform(out Transform transform)
        {
            var position = Position;
            var rotation = Mat22.Identity;
            transform = new Transform(ref position, ref rotation);
        }

        /// <summary>
        /// Leaves the world; its contacts end (with OnSeparation) at the next step.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            world.Remove(this);
        }

        /// <summary>
        /// Every handler runs; the contact stays enabled only if none returned false.
        /// </summary>
        internal bool RaiseCollision(Fixture own, Fixture other, Contact contact)
        {
            var handlers = OnCollision;
            bool enabled = true;
            if (handlers != null)
            {
                foreach (OnCollisionEventHandler handler in handlers.GetInvocationList())
                    enabled &= handler(own, other, contact);
            }
            return enabled;
        }

        internal void RaiseSeparation(Fixture own, Fixture other)
        {
            var handlers = OnSeparation;
            if (handlers != null)
                handlers(own, other);
        }
    }

    public class Fixture
    {
        internal readonly int Id;
        /// <summary>
        /// The shape where the body stood when last placed.
        /// </summary>
        internal Convex World;

        internal Fixture(Body body, Shape shape, int id)
        {
            Body = body;
            Shape = shape;
            Id = id;
        }

        public Body Body { get; private set; }
        public Shape Shape { get; private set; }
        public Category CollidesWith { get { return Body.CollidesWith; } }

        internal void Place()
        {
            World = Shape.ToWorld(Body.Position, Mat22.Identity);
        }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        internal readonly Fixture FixtureA, FixtureB;
        internal bool Touching = true, Enabled = true;
        internal Vector2 Normal, Point;

        internal Contact(Fixture fixtureA, Fixture fixtureB)
        {
            FixtureA = fixtureA;
            FixtureB = fixtureB;
        }

        public bool IsTouching()
        {
            return Touching;
        }

        /// <summary>
        /// The normal points from FixtureA's body towards FixtureB's; both points are the same
        /// point between the shapes.
        /// </summary>
        public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points)
        {
            normal = Normal;
            points = new FixedArray2<Vector2>();
            points[0] = Point;
            points[1] = Point;
        }
    }

    public class ContactEdge
    {
        public Contact Contact;
        public Body Other;
        public ContactEdge Next;
    }
}

namespace FarseerPhysics.Dynamics.Joints
{
    // The engine imports this namespace; it uses no joint.
    internal static class JointsNamespace { }
}
