/*
 * Wraps one Farseer world, held in a static field, so every static helper below works on whichever
 * world the constructor or Reset installed last. Factory methods build bodies for game objects and
 * script sensor shapes, store the object in Body.UserData and hook OnCollision/OnSeparation
 * handlers that route contacts back to it. Filtering rests on two categories: projectiles sit in
 * Cat5 and ignore Cat6, while sensors sit in Cat6 and ignore Cat5. Query methods cast rays and
 * test areas against the same world and can draw them through an optional debug drawer. Each frame
 * calls BeginStep and then FinishStep.
 */
using System;
using System.Linq;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision.Shapes;
using OpenTK;
using System.Drawing;
using TiltedEngine.WorldObjects;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace TiltedEngine
{
    /// <summary>
    /// Instances only create and step the world; everything else is static, so constructing a
    /// second instance replaces the world the first one set.
    /// </summary>
    public class PhysicsSystem
    {
        /// <summary>
        /// Scale factor of 0.005 from a speed to a velocity in units per millisecond, so a speed of
        /// 200 gives 1.0.
        /// </summary>
        public const float SpeedMultiplier = 5.0f / 1000.0f;

        /// <summary>
        /// Shared by all static helpers and reassigned by the constructor and by Reset, so bodies
        /// made before either call belong to the replaced world.
        /// </summary>
        public static World PhysicsWorld;
        /// <summary>
        /// Optional; a null drawer skips all debug drawing. It is static so the static query
        /// methods can reach it.
        /// </summary>
        static IPhysicsDebugDrawer debugDrawer;

        public PhysicsSystem(IPhysicsDebugDrawer debugDrawer)
        {
            // Zero gravity: bodies move only through the velocities and impulses that game code
            // sets.
            PhysicsWorld = new World(Vector2.Zero);

            PhysicsSystem.debugDrawer = debugDrawer;
        }

        public void Reset()
        {
            // Clearing removes the old world's bodies before an empty, gravity-free world takes
            // its place; bodies that callers still hold are not carried over.
            PhysicsWorld.Clear();
            PhysicsWorld = new World(Vector2.Zero);
        }

        /// <summary>
        /// Matches World.Step's signature so the step can be started through the delegate's
        /// BeginInvoke.
        /// </summary>
        delegate void UpdateStep(float ms);
        IAsyncResult stepping;

        /// <summary>
        /// Runs World.Step on a thread-pool thread, with the int widened to float. The step runs
        /// alongside the caller, so FinishStep has to be called before the world is read or changed
        /// again.
        /// </summary>
        public void BeginStep(int ms)
        {
            var func = new UpdateStep(PhysicsWorld.Step);
            stepping = func.BeginInvoke(ms, null, null);
        }

        public void FinishStep()
        {
            // Blocks until the step started by BeginStep ends; calling it before any BeginStep
            // dereferences a null handle and throws.
            stepping.AsyncWaitHandle.WaitOne();
        }

        /// <summary>
        /// Tolerates null, as do DisableBody and DestroyBody, so callers can pass the body of an
        /// object that never got one.
        /// </summary>
        public static void EnableBody(Body body)
        {
            if (body != null)
            {
                body.Enabled = true;
            }
        }

        public static void DisableBody(Body body)
        {
            if (body != null)
            {
                body.Enabled = false;
            }
        }

        public static void DestroyBody(Body body)
        {
            if (body != null)
            {
                body.Dispose();
            }
        }

        /// <summary>
        /// Unlike the enable, disable and destroy helpers there is no null check, so body must be
        /// non-null; the impulse changes velocity by impulse divided by mass.
        /// </summary>
        public static void ApplyLinearImpulse(Body body, float vx, float vy)
        {
            body.ApplyLinearImpulse(new Vector2(vx, vy));
        }

        /// <summary>
        /// Overwrites the velocity outright rather than adding to it; body must be non-null.
        /// </summary>
        public static void ApplyLinearVelocity(Body body, float vx, float vy)
        {
            body.LinearVelocity = new Vector2(vx, vy);
        }

        /// <summary>
        /// A body counts as a sensor when its first fixture's mask is exactly All without Cat5, the
        /// mask ConfigureSensorBody sets. Only the first fixture is checked, and a body with no
        /// fixtures gives false.
        /// </summary>
        public static bool IsShootThrough(Body physicsBody)
        {
            if (physicsBody.FixtureList.Count == 0)
                return false;

            return physicsBody.FixtureList[0].CollidesWith == (Category.All & ~Category.Cat5);
        }

        /// <summary>
        /// collision may be null, which gives a body with no fixtures that takes part in no
        /// contacts or queries.
        /// </summary>
        public static Body CreateDoodadBody(WorldObject doodad, CollisionModel collision)
        {
            var body = new Body(PhysicsWorld);
            if (collision != null)
            {
                collision.AttachCollisionModel(body);
            }
            body.UserData = doodad;
            return body;
        }

        /// <summary>
        /// Walks the body's current contact edges and skips contacts that are not touching, meaning
        /// the bounding boxes overlap but the shapes do not, or whose other body holds no
        /// WorldObject. Each remaining object is passed with the Vector2 filled by
        /// GetWorldManifold. The callback's bool result is ignored, so every touching contact is
        /// visited.
        /// </summary>
        public static void ForeachContact(Body body, Func<WorldObject, Vector2, bool> onCollision)
        {
            for (var edge = body.ContactList; edge != null; edge = edge.Next)
            {
                var obj = edge.Other.UserData as WorldObject;
                if (obj == null)
                    continue;
                if (!edge.Contact.IsTouching())
                    continue;

                Vector2 point;
                FixedArray2<Vector2> normal;
                edge.Contact.GetWorldManifold(out point, out normal);

                onCollision(obj, point);
            }
        }

        /// <summary>
        /// Actor bodies never sleep, so their contact callbacks keep firing while they stand still,
        /// and fixed rotation stops contacts from turning them. collision must be non-null here,
        /// unlike in CreateDoodadBody.
        /// </summary>
        public static Body CreateActorBody(WorldActor worldActor, CollisionModel collision)
        {
            var body = new Body(PhysicsWorld);
            collision.AttachCollisionModel(body);
            body.SleepingAllowed = false;
            body.FixedRotation = true;
            body.UserData = worldActor;
            // Returning false from OnCollision disables the contact for this step, so the actor's
            // OnCollision result decides whether the two bodies physically push each other.
            // Contacts with bodies that hold no WorldObject always collide.
            body.OnCollision += delegate(Fixture fixtureA, Fixture fixtureB, Contact contact)
            {
                // Fixtures arrive in either order, so the body that is not this one is taken as
                // the other party; the later handlers do the same.
                var obj = fixtureA.Body == body ? fixtureB.Body.UserData : fixtureA.Body.UserData;
                var worldObj = obj as WorldObject;
                if (worldObj != null)
                {
                    Vector2 point;
                    FixedArray2<Vector2> normal;
                    contact.GetWorldManifold(out point, out normal);

                    return worldActor.OnCollision(worldObj, point);
                }

                return true;
            };
            return body;
        }

        /// <summary>
        /// Items react only to actors. OnCollision forwards an actor's contact and lets the item's
        /// result decide whether they collide, and OnSeparation reports when that contact ends; any
        /// other body always collides with an item.
        /// </summary>
        public static Body CreateItemBody(WorldItem item, CollisionModel collision)
        {
            var body = new Body(PhysicsWorld);
            collision.AttachCollisionModel(body);
            body.FixedRotation = true;
            body.UserData = item;
            body.OnCollision += delegate(Fixture fixtureA, Fixture fixtureB, Contact contact)
            {
                var obj = fixtureA.Body == body ? fixtureB.Body.UserData : fixtureA.Body.UserData;
                var actor = obj as WorldActor;
                if (actor != null)
                {
                    return item.OnCollision(actor);
                }

                return true;
            };
            body.OnSeparation += delegate(Fixture fixtureA, Fixture fixtureB)
            {
                var obj = fixtureA.Body == body ? fixtureB.Body.UserData : fixtureA.Body.UserData;
                var actor = obj as WorldActor;
                if (actor != null)
                {
                    item.OnSeparation(actor);
                }
            };
            return body;
        }

        /// <summary>
        /// Projectiles are dynamic bullets, using continuous collision so fast shots do not tunnel
        /// through thin bodies, placed in Cat5 with a mask that ignores Cat6 sensors. Every path of
        /// the collision handler returns false, so a projectile never bounces or pushes anything; a
        /// hit is recorded in projectile.Finished instead.
        /// </summary>
        public static Body CreateProjectileBody(WorldProjectile projectile, WorldObject owner, float collisionSize)
        {
            var body = new Body(PhysicsWorld);
            // A circle of radius collisionSize with density 1.
            FixtureFactory.AttachCircle(collisionSize, 1f, body);
            body.IsStatic = false;
            body.SleepingAllowed = false;
            body.FixedRotation = true;
            body.IsBullet = true;
            body.UserData = projectile;
            body.CollisionCategories = Category.Cat5;
            body.CollidesWith = Category.All & ~Category.Cat6;

            // Null when the owner is not an actor; in that case the same-category check below
            // never skips a target.
            var ownerActor = owner as WorldActor;

            body.OnCollision += delegate(Fixture fixtureA, Fixture fixtureB, Contact contact)
            {
                // The owner's own body is never hit, whichever fixture belongs to it.
                if (owner != null && (fixtureA.Body == owner.PhysicsBody || fixtureB.Body == owner.PhysicsBody))
                    return false;

                var obj = fixtureA.Body == body ? fixtureB.Body.UserData : fixtureA.Body.UserData;
                if (obj is WorldObject)
                {
                    if (obj is WorldProjectile)
                        return false; //don't collide with projectiles as well

                    // Actors in the owning actor's Category are passed through without damage and
                    // without finishing the projectile, and anything else is struck. For example,
                    // an owner in category A hitting an actor in category B or a non-actor object
                    // deals damage.
                    var hitActor = obj as WorldActor;
                    if (hitActor == null || ownerActor == null || hitActor.Category != ownerActor.Category)
                    {
                        // Damage of zero or less still finishes the projectile, only without
                        // calling Hit.
                        if (projectile.Damage > 0)
                        {
                            ((WorldObject)obj).Hit(owner, projectile.Damage, projectile.HitEffect);
                        }
                    } else
                    {
                        return false;
                    }

                    projectile.Finished = (WorldObject)obj;
                    return false; //don't let this projectile collide with anything else.
                }

                return false;
            };
            return body;
        }

        public static Body CreateSensorBodyCircle(ScriptShape shape, float radius)
        {
            var body = new Body(PhysicsWorld);
            FixtureFactory.AttachCircle(radius, 0f, body);
            ConfigureSensorBody(shape, body);
            return body;
        }

        public static Body CreateSensorBodyRectangle(ScriptShape shape, float width, float height)
        {
            var body = new Body(PhysicsWorld);
            FixtureFactory.AttachRectangle(width, height, 0f, Vector2.Zero, body);
            ConfigureSensorBody(shape, body);
            return body;
        }

        /// <summary>
        /// Sensor fixtures report contacts without any physical response. Cat6, with a mask that
        /// excludes Cat5, keeps projectiles out from both sides, so only other bodies can trigger
        /// OnEnter and OnLeave, and only when they carry a WorldActor.
        /// </summary>
        private static void ConfigureSensorBody(ScriptShape shape, Body body)
        {
            body.Position = shape.Position;
            body.IsSensor = true;
            body.CollisionCategories = Category.Cat6;
            body.CollidesWith = Category.All & ~Category.Cat5;
            body.OnCollision += delegate(Fixture fixtureA, Fixture fixtureB, Contact contact)
            {
                var obj = fixtureA.Body == body ? fixtureB.Body.UserData : fixtureA.Body.UserData;
                var actor = obj as WorldActor;
                if (actor != null)
                {
                    shape.OnEnter(actor);
                }
                // Returning true keeps the contact alive, so OnSeparation fires once the actor
                // leaves.
                return true;
            };
            body.OnSeparation += delegate(Fixture fixtureA, Fixture fixtureB)
            {
                var obj = fixtureA.Body == body ? fixtureB.Body.UserData : fixtureA.Body.UserData;
                var actor = obj as WorldActor;
                if (actor != null)
                {
                    shape.OnLeave(actor);
                }
            };
        }

        /// <summary>
        /// Returning -1 ignores the fixture and keeps the ray going, so every fixture with UserData
        /// along the whole segment is reported. They come in the world's order, not by distance,
        /// and a body with several fixtures is reported once per fixture. Non-null UserData must be
        /// a WorldObject, because the cast is direct.
        /// </summary>
        public static void QueryRay(Vector2 from, Vector2 to, Action<WorldObject> foundObject)
        {
            PhysicsWorld.RayCast(delegate(Fixture fixture, Vector2 pt, Vector2 normal, float fraction)
            {
                if (fixture.Body.UserData != null)
                {
                    foundObject((WorldObject)fixture.Body.UserData);
                }
                return -1.0f;
            }, from, to);

            if (debugDrawer != null)
            {
                debugDrawer.DrawRaycast(from, to, false);
            }
        }

        /// <summary>
        /// Reports the body of every fixture that contains pt; as in QueryRay, a body with several
        /// fixtures can be reported more than once, and UserData must be a WorldObject.
        /// </summary>
        public static void QueryPoint(Vector2 pt, Action<WorldObject> foundObject)
        {
            var fixtures = PhysicsWorld.TestPointAll(pt);
            foreach (var f in fixtures)
            {
                if (f.Body.UserData != null)
                {
                    foundObject((WorldObject)f.Body.UserData);
                }
            }
        }

        /// <summary>
        /// QueryAABB only yields fixtures whose bounding boxes overlap the rectangle, so each
        /// candidate is then tested exactly against a polygon built from the rectangle. Returning
        /// true continues through all candidates.
        /// </summary>
        public static void QueryRect(RectangleF rect, Action<WorldObject> foundObject)
        {
            Transform identity;
            // RectangleF.Top is its smaller y, so (Left, Top) is the AABB's lower bound and
            // (Right, Bottom) its upper bound.
            AABB aabb = new AABB(new Vector2(rect.Left, rect.Top), new Vector2(rect.Right, rect.Bottom));
            var shape = new PolygonShape(aabb.Vertices, 1.0f);
            var position = Vector2.Zero;
            // Zero offset and identity rotation, because the polygon's vertices are already in
            // world coordinates.
            var rotation = new Mat22(1f, 0f, 0f, 1f);
            identity = new Transform(ref position, ref rotation);
            PhysicsWorld.QueryAABB(delegate(Fixture f)
            {
                WorldObject wo = f.Body.UserData as WorldObject;
                if (wo != null)
                {
                    Transform tr; f.Body.GetTransform(out tr);
                    if (AABB.TestOverlap(shape, 0, f.Shape, 0, ref identity, ref tr))
                    {
                        foundObject(wo);
                    }
                }
                return true;
            }, ref aabb);
        }

        public static char QueryRectWalkability(RectangleF rect)
        {
            Transform identity;
            AABB aabb = new AABB(new Vector2(rect.Left, rect.Top), new Vector2(rect.Right, rect.Bottom));
            var shape = new PolygonShape(aabb.Vertices, 1.0f);
            var position = Vector2.Zero;
            var rotation = new Mat22(1f, 0f, 0f, 1f);
            identity = new Transform(ref position, ref rotation);
            char walkable = '\u0002';
            PhysicsWorld.QueryAABB(delegate(Fixture f)
            {
                WorldObject wo = f.Body.UserData as WorldObject;
                if (wo != null)
                {
                    var item = wo as WorldItem;
                    if (item != null)
                    {
                        walkable = item.Behavior.IsWalkable ? '\u0003' : '\u0001';
                        return true; //don't need to test
                    }

                    var actor = wo as WorldActor;
                    if (actor != null)
                    {
                        if (!actor.Behaviour.IsWalkable)
                        {
                            walkable = '\u0001';
                        }
                        return true; //don't need to test
                    }

                    if (wo is WorldProjectile)
                        return true;

                    Transform tr; f.Body.GetTransform(out tr);
                    if (AABB.TestOverlap(shape, 0, f.Shape, 0, ref identity, ref tr))
                    {
                        walkable = '\u0001';
                        // Returning false stops QueryAABB, so nothing reported later can overwrite
                        // this result.
                        return false;
                    }
                }
                return true;
            }, ref aabb);
            return walkable;
        }

        /// <summary>
        /// Bodies without UserData, projectiles, walkable actors and walkable items are passed over
        /// with -1. Any other WorldObject sets the result to false and ends the cast, while
        /// UserData that is not a WorldObject leaves the result unchanged.
        /// </summary>
        public static bool QueryRayWalkable(Vector2 p1, Vector2 p2)
        {
            bool walkable = true;
            PhysicsWorld.RayCast(delegate(Fixture fixture, Vector2 pt, Vector2 normal, float fraction)
            {
                if (fixture.Body.UserData == null)
                    return -1.0f;
                var wo = fixture.Body.UserData as WorldObject;
                if (wo != null)
                {
                    if (wo is WorldProjectile)
                        return -1.0f;

                    var actor = wo as WorldActor;
                    if (actor != null && actor.Behaviour.IsWalkable)
                        return -1.0f;

                    var item = wo as WorldItem;
                    if (item != null && item.Behavior.IsWalkable)
                        return -1.0f;

                    walkable = false;
                }

                if (walkable)
                    return -1.0f;
                else
                    return 0.0f; //break out so we don't check every fixture
            }, p1, p2);
            return walkable;
        }

        /// <summary>
        /// Works like QueryRayWalkable except that every actor and projectile lets the shot
        /// through, as do walkable items and any fixture carrying the sensor mask, checked per
        /// fixture here. Any other WorldObject ends the cast and makes the result false, and that
        /// result is also passed to the debug drawer.
        /// </summary>
        public static bool QueryRayShootable(Vector2 p1, Vector2 p2)
        {
            bool shootable = true;
            PhysicsWorld.RayCast(delegate(Fixture fixture, Vector2 pt, Vector2 normal, float fraction)
            {
                if (fixture.Body.UserData == null)
                    return -1.0f;

                if (fixture.CollidesWith == (Category.All & ~Category.Cat5))
                    return -1.0f; //not shootable with sensors
                var wo = fixture.Body.UserData as WorldObject;
                if (wo != null)
                {
                    if (wo is WorldActor || wo is WorldProjectile)
                        return -1.0f; //always shootable items

                    var item = wo as WorldItem;
                    if (item != null && item.Behavior.IsWalkable)
                        return -1.0f;

                    //We didn't hit a shootable object.. return false;
                    shootable = false;
                }

                if (shootable)
                    return -1.0f; //continue
                else
                    return 0.0f; //break out so we don't check every fixture
            }, p1, p2);
            if (debugDrawer != null)
            {
                debugDrawer.DrawQuickRaycast(p1, p2, shootable);
            }
            return shootable;
        }

        /// <summary>
        /// Stops at the first fixture whose body has UserData of any kind and returns true; there
        /// is no type filtering, so any object with UserData counts.
        /// </summary>
        public static bool QuickRayCastTo(float x1, float y1, float x2, float y2)
        {
            var hitSomething = false;
            PhysicsWorld.RayCast(delegate(Fixture fixture, Vector2 pt, Vector2 normal, float fraction)
            {
                if (fixture.Body.UserData == null)
                    return -1.0f;
                hitSomething = true;
                return 0.0f;
            }, new Vector2(x1, y1), new Vector2(x2, y2));

            if (debugDrawer != null)
            {
                debugDrawer.DrawQuickRaycast(new Vector2(x1, y1), new Vector2(x2, y2), hitSomething);
            }

            return hitSomething;
        }

        /// <summary>
        /// Finds the nearest hit by keeping the smallest fraction, which runs from 0 at the start
        /// point to 1 at the end, while returning -1 so no fixture shortens the ray. The debug line
        /// scales the segment by that fraction: from (0,0) to (10,0) with a nearest fraction of 0.3
        /// it is drawn to (3,0). With no hit the result is the default struct.
        /// </summary>
        public static RaycastResult RayCastTo(float x1, float y1, float x2, float y2)
        {
            var closestDist = float.MaxValue;
            Fixture closestFixture = null;
            Vector2 hitPt = Vector2.Zero, hitNorm = Vector2.Zero;

            PhysicsWorld.RayCast(delegate(Fixture fixture, Vector2 pt, Vector2 normal, float fraction)
            {
                if (fixture.Body.UserData == null)
                    return -1.0f;
                var p = fraction;
                if (p < closestDist)
                {
                    closestDist = p;
                    closestFixture = fixture;
                    hitPt = pt;
                    hitNorm = normal;
                }
                return -1.0f;
            }, new Vector2(x1, y1), new Vector2(x2, y2));

            if (debugDrawer != null)
            {
                var from = new Vector2(x1, y1);
                if (closestFixture != null)
                {
                    var dir = (new Vector2(x2, y2) - from) * closestDist;
                    debugDrawer.DrawRaycast(from, from + dir, true);
                }
                else
                {
                    debugDrawer.DrawRaycast(from, new Vector2(x2, y2), false);
                }
            }

            if (closestFixture != null)
            {
                return new RaycastResult(closestFixture.Body, hitPt, hitNorm);
            }
            return new RaycastResult();
        }

        /// <summary>
        /// Same as RayCastTo, except that objects for which ignoreFunc returns true are skipped
        /// before the distance check. ignoreFunc receives UserData cast directly, so any non-null
        /// UserData must be a WorldObject.
        /// </summary>
        public static RaycastResult RayCastToWithIgnore(float x1, float y1, float x2, float y2, Func<WorldObject, bool> ignoreFunc)
        {
            var closestDist = float.MaxValue;
            Fixture closestFixture = null;
            Vector2 hitPt = Vector2.Zero, hitNorm = Vector2.Zero;

            PhysicsWorld.RayCast(delegate(Fixture fixture, Vector2 pt, Vector2 normal, float fraction)
            {
                if (fixture.Body.UserData == null)
                    return -1.0f;
                if (ignoreFunc((WorldObject)fixture.Body.UserData))
                    return -1.0f;
                var p = fraction;
                if (p < closestDist)
                {
                    closestDist = p;
                    closestFixture = fixture;
                    hitPt = pt;
                    hitNorm = normal;
                }
                return -1.0f;
            }, new Vector2(x1, y1), new Vector2(x2, y2));

            if (debugDrawer != null)
            {
                var from = new Vector2(x1, y1);
                if (closestFixture != null)
                {
                    var dir = (new Vector2(x2, y2) - from) * closestDist;
                    debugDrawer.DrawRaycast(from, from + dir, true);
                }
                else
                {
                    debugDrawer.DrawRaycast(from, new Vector2(x2, y2), false);
                }
            }

            if (closestFixture != null)
            {
                return new RaycastResult(closestFixture.Body, hitPt, hitNorm);
            }
            return new RaycastResult();
        }
    }

    /// <summary>
    /// The parameterless default has Hit false and a null HitBody; only the constructor sets Hit to
    /// true.
    /// </summary>
    public struct RaycastResult
    {
        public bool Hit;
        public Body HitBody;
        public Vector2 HitPosition;
        public Vector2 HitNormal;

        public RaycastResult(Body body, Vector2 hitPt, Vector2 hitNorm)
        {
            Hit = true;
            HitBody = body;
            HitPosition = hitPt;
            HitNormal = hitNorm;
        }
    }
}
