using OpenTK;
using TiltedEngine.Audio;

namespace TiltedEngine.WorldObjects.WorldObjectProducers
{
    /// <summary>
    /// A projectile definition: one sprite (and optional destroy sprite) per direction, damage,
    /// speed and collision radius. Produce builds WorldProjectiles from it.
    /// </summary>
    public class ProjectileType
    {
        private int damage;
        private Sound hitSound;
        private IWorldObjectBehaviorFactory objBehaviorFactory;
        private BehaviorData behavior;
        private Light light;

        public string Name { get; private set; }
        public Sprite[] Sprites { get; private set; }
        public Sprite[] DestroySprites { get; private set; }
        /// <summary>
        /// The speed as written in the definition; WorldProjectile scales it.
        /// </summary>
        public float Speed { get; private set; }
        public float CollisionSize { get; private set; }

        public ProjectileType(string name, Sprite[] sprites, Sprite[] destroySprites, int damage, float speed,
            float collisionSize, Sound hitSound, IWorldObjectBehaviorFactory objBehaviorFactory, BehaviorData behavior, Light light)
        {
            Name = name;
            Sprites = sprites;
            DestroySprites = destroySprites;
            this.damage = damage;
            Speed = speed;
            CollisionSize = collisionSize;
            this.hitSound = hitSound;
            this.objBehaviorFactory = objBehaviorFactory;
            this.behavior = behavior;
            this.light = light;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The damage is the type's own, or the given one when not -1, times damageMul. Every
        /// projectile gets its own sprite copies.
        /// </summary>
        public WorldProjectile Produce(WorldObject owner, Vector2 pos, float damageMul, bool husk = false, int damage = -1)
        {
            var sprites = new Sprite[Sprites.Length];
            var destroySprites = new Sprite[DestroySprites.Length];
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i] = Sprites[i].Copy();
                destroySprites[i] = DestroySprites[i] == null ? null : DestroySprites[i].Copy();
            }
            int dmg = (int)((damage == -1 ? this.damage : damage) * damageMul);
            return new WorldProjectile(husk, sprites, destroySprites, dmg, Speed, owner, CollisionSize, hitSound,
                objBehaviorFactory.ProduceProjectileBehavior(behavior.Id, behavior), light)
            {
                Position = pos
            };
        }
    }
}
