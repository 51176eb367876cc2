/*
 * Tests the shared physics world: projectile hits, a sensor zone, a wall that stops and slides an
 * actor, ray casts and the pathfinder. Each test builds bodies with the Actor and Wall helpers,
 * which only construct and position them; none is added to the world by a call here. Run then
 * advances the world in 16-unit steps, calling BeginStep and FinishStep in that order.
 */
using System.Linq;
using ARPGGame;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using Xunit;

namespace Tests.Physics
{
    // PhysicsSystem keeps one static world: tests that make one must not run side by side.
    [Collection("PhysicsSystem")]
    public class PhysicsTests
    {
        /// <summary>
        /// xunit makes a new class instance for each test, so each test gets a new PhysicsSystem.
        /// </summary>
        readonly PhysicsSystem physics = new PhysicsSystem(null);

        class Target : PassiveActorBehaviour
        {
            public int Taken;

            public Target() : base(100) { }

            /// <summary>
            /// Adds up the damage before the base class handles the hit.
            /// </summary>
            public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
            {
                Taken += dmg;
                return base.Damaged(attacker, dmg, hitEffect);
            }
        }

        class Pillar : PassiveActorBehaviour
        {
            public Pillar() : base(100) { }

            public override bool IsWalkable { get { return false; } }
        }

        void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                physics.BeginStep(16);
                physics.FinishStep();
            }
        }

        static WorldActor Actor(float x, PassiveActorBehaviour behaviour = null)
        {
            // Actors are circles of radius 0.5, so an actor at x reaches from x - 0.5 to x + 0.5.
            var collision = new CollisionModel(true, false, false, 0f, 1f);
            collision.AddCircle(Vector2.Zero, 0.5f);
            var actor = new WorldActor(null, collision, behaviour ?? new PassiveActorBehaviour(100), null);
            actor.Position = new Vector2(x, 0);
            return actor;
        }

        static WorldItem Wall(float x)
        {
            var collision = new CollisionModel(true, true, false, 0f, 1f);
            // The wall is 1 wide and 10 tall around its position: from x - 0.5 to x + 0.5 and from
            // y -5 to 5.
            collision.AddPolygon(new[] { new Vector2(-0.5f, -5), new Vector2(0.5f, -5), new Vector2(0.5f, 5), new Vector2(-0.5f, 5) });
            var wall = new WorldItem(null, null, new WorldItemNeutralBehavior("wall", null), collision, null, null);
            wall.Position = new Vector2(x, 0);
            return wall;
        }

        [Fact]
        public void ProjectileHitsActorOnceWithoutPushingIt()
        {
            var target = new Target();
            var actor = Actor(3, target);
            // The 30 here is the damage the target must take exactly once.
            var shot = new WorldProjectile(false, null, null, 30, 4f, null, 0.1f, null);
            shot.SetDirection(1, 0);
            Run(60);
            Assert.Equal(30, target.Taken);
            Assert.Same(actor, shot.Finished);
            // The actor's position is unchanged, so the hit did not push it.
            Assert.Equal(new Vector2(3, 0), actor.Position);
        }

        [Fact]
        public void SensorZoneSeesActorEnterAndLeave()
        {
            var zone = new CircleShape(null, System.Drawing.Color.White, 2f, 0xF) { Position = new Vector2(5, 0) };
            zone.Initialize(null);
            var actor = Actor(0);
            // 0.01 per unit over 30 steps of 16 gives 4.8; the zone of radius 2 at x 5 spans 3 to
            // 7, which the actor overlaps at that point; after 60 steps it is at 9.6 and past the
            // zone.
            PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0.01f, 0f);
            Run(30);
            Assert.Contains(actor, zone.collidingActors);
            Assert.Equal(4.8f, actor.Position.X, 3);
            Run(30);
            Assert.Empty(zone.collidingActors);
        }

        [Fact]
        public void StaticWallStopsActorWhichSlidesAlongIt()
        {
            var wall = Wall(3);
            var actor = Actor(0);
            // The wall's left face is at 2.5, so the circle of radius 0.5 stops at x 2; y is not
            // blocked, so it gets 0.002 × 16 × 60 = 1.92.
            PhysicsSystem.ApplyLinearVelocity(actor.PhysicsBody, 0.01f, 0.002f);
            Run(60);
            Assert.Equal(2f, actor.Position.X, 3);
            Assert.Equal(1.92f, actor.Position.Y, 3);
            Assert.Equal(new Vector2(3, 0), wall.Position);
        }

        [Fact]
        public void RayCastStopsAtNearestWallNotAtItsOwnStart()
        {
            var far = Wall(6);
            var near = Wall(3);
            var shooter = Actor(0);
            // The ray starts inside the shooter's circle but reports the near wall's left face at
            // 2.5, with a normal pointing back along -X.
            var hit = PhysicsSystem.RayCastTo(0, 0, 10, 0);
            Assert.Same(near.PhysicsBody, hit.HitBody);
            Assert.Equal(2.5f, hit.HitPosition.X, 3);
            Assert.Equal(-Vector2.UnitX, hit.HitNormal);
        }

        [Fact]
        public void PathfinderLeadsAroundAWallToATargetPastTheGrid()
        {
            WorldNode world = new WorldNodeLeaf(null, new System.Drawing.Point(0, 0));
            // These walls far out at -40 and 40 are placed before the root of the node tree is
            // looked up.
            world.Place(-40, -40, Wall(-40), false);
            world.Place(40, 40, Wall(40), false);
            var collision = new CollisionModel(true, true, false, 0f, 1f);
            collision.AddPolygon(new[] { new Vector2(-0.5f, -5), new Vector2(0.5f, -5), new Vector2(0.5f, 5), new Vector2(-0.5f, 5) });
            new WorldActor(null, collision, new Pillar(), null).Position = new Vector2(3, 0);
            while (world.Parent != null)
                world = world.Parent;
            var pathfinder = new Pathfinder(world);
            // Every cell is walkable but those of the wall at x 2.5 to 3.5, y -5 to 5.
            for (int x = 0; x < pathfinder.worldGrid.GetLength(0); x++)
                for (int y = 0; y < pathfinder.worldGrid.GetLength(1); y++)
                    pathfinder.worldGrid[x, y] = (char)2;
            // Grid cells are indexed from the grid's origin; columns 2 and 3, for y from -5 to 4,
            // are blocked.
            for (int y = -5; y < 5; y++)
                pathfinder.worldGrid[2 - (int)pathfinder.origin.X, y - (int)pathfinder.origin.Y] = pathfinder.worldGrid[3 - (int)pathfinder.origin.X, y - (int)pathfinder.origin.Y] = (char)0;

            Vector2[] path = null;
            // The target at x 500 lies past the grid, and the path must still end exactly on it.
            var to = new Vector2(500, 0);
            pathfinder.QueuePathfind(Vector2.Zero, to, found => path = found);
            pathfinder.BeginPathfindStep();
            pathfinder.FinishPathfindStep();
            Assert.NotNull(path);
            Assert.Equal(to, path.Last());
        }
    }
}
