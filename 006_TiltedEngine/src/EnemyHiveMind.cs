/*
 * Keeps a camera, tuning multipliers and a world node reference on an object that each constructor
 * call publishes as the static Instance.
 */
using System;

namespace TiltedEngine
{
    public class EnemyHiveMind
    {
        public static EnemyHiveMind Instance;
        public static Random Random = new Random();

        public WorldNode BaseWorld
        {
            get
            {
                // Climbs Parent links to the topmost node and stores that root back into the
                // field, so later reads start from the root.
                while (world.Parent != null)
                {
                    world = world.Parent;
                }

                return world;
            }
            set
            {
                world = value;
            }
        }
        private WorldNode world;

        public readonly Camera Camera;

        public float EnemyHealthMultiplier;
        public float EnemyDamageMultiplier;
        public float SpawnFrequencyMultiplier;
        public float MoneyMultiplier;
        public float EnemySpeedMultiplier;

        public float EnemyHealthAll;

        public EnemyHiveMind(Camera cam)
        {
            Instance = this;
            this.world = world;
            Camera = cam;
        }

        public static bool InEditor = false;
    }
}
