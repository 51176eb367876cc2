/*
 * Describes one kind of world item, loaded with its sprites, shadows, collision model, light and
 * behavior data, and acts as its producer. Produce builds a WorldItem at a given position, calling
 * Copy on the sprite and on any destroy sprite. It asks the behavior factory for a behavior built
 * from the stored behavior id and data.
 */
using OpenTK;
using System.IO;

namespace TiltedEngine.WorldObjects.WorldObjectProducers
{
    public class ItemType : IWorldItemProducer
    {
        private string name;
        private IWorldObjectBehaviorFactory objBehaviorFactory;
        private BehaviorData behavior;

        public string Name { get { return name; } }
        public Sprite Sprite { get; private set; }
        public Sprite DestroySprite { get; private set; }
        public ShadowShape[] Shadows { get; private set; }
        public CollisionModel CollisionModel { get; private set; }
        public Light Light { get; private set; }
        public Sprite MinimapSprite { get; private set; }
        public string BehaviorId { get { return behavior.Id; } }

        public ItemType(string name, Sprite sprite, Sprite destroySprite, ShadowShape[] shadows, CollisionModel collision, 
            IWorldObjectBehaviorFactory objBehaviorFactory, BehaviorData behavior, Light light, Sprite minimapSprite)
        {
            this.name = name;
            Sprite = sprite;
            DestroySprite = destroySprite;
            Shadows = shadows;
            CollisionModel = collision;
            this.objBehaviorFactory = objBehaviorFactory;
            this.behavior = behavior;
            Light = light;
            MinimapSprite = minimapSprite;
        }

        /// <summary>
        /// With DoodadType.ShortNames set, a name such as props/crate.png shows as crate; otherwise
        /// the full name is returned.
        /// </summary>
        public override string ToString()
        {
            if (DoodadType.ShortNames)
            {
                return Path.GetFileNameWithoutExtension(Name);
            }
            else
            {
                return Name;
            }
        }

        public WorldObject Produce(Vector2 pos)
        {
            // A null DestroySprite stays null instead of having Copy called on it.
            return new WorldItem(Sprite.Copy(), (DestroySprite == null? null : DestroySprite.Copy()),
                objBehaviorFactory.ProduceItemBehavior(behavior.Id, behavior), CollisionModel, Shadows, Light)
            {
                Position = pos,
                Producer = this,
            };
        }
    }
}
