using System;
using System.Collections.Generic;
using System.IO;
using OpenTK;

namespace TiltedEngine.WorldObjects.WorldObjectProducers
{
    /// <summary>
    /// A factory for producing new <see cref="WorldActor"/> objects that are of a specific type.
    /// </summary>
    public class ActorType : IWorldItemProducer
    {
        string name;
        IWorldObjectBehaviorFactory objBehaviorFactory;

        /// <summary>
        /// Gets the minimap sprite of this actor
        /// </summary>
        public Sprite MinimapSprite { get; private set; }

        /// <summary>
        /// The name of this world actor type.
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// The sprites assigned to this actor.
        /// </summary>
        public Dictionary<string, Sprite> Sprites { get; private set; }

        /// <summary>
        /// The <see cref="CollisionModel"/> of this actor.
        /// </summary>
        public CollisionModel CollisionModel { get; private set; }

        /// <summary>
        /// Gets the light of this actor
        /// </summary>
        public Light Light { get; private set; }

        /// <summary>
        /// Gets the behavior variables of the actor.
        /// </summary>
        public BehaviorData BehaviorData { get; private set; }

        /// <summary>
        /// The shadows argument is not stored.
        /// </summary>
        public ActorType(string name, Dictionary<string, Sprite> sprites, Sprite minimapSprite,
            ShadowShape[] shadows, CollisionModel collision,
            IWorldObjectBehaviorFactory objBehaviorFactory, BehaviorData behavior, Light light)
        {
            this.name = name;
            this.Sprites = sprites;
            this.MinimapSprite = minimapSprite;

            this.Light = light;

            this.CollisionModel = collision;
            this.objBehaviorFactory = objBehaviorFactory;
            this.BehaviorData = behavior;
        }

        /// <summary>
        /// Gets the name of this world actor type.
        /// </summary>
        public override string ToString()
        {
            if (DoodadType.ShortNames) return Path.GetFileNameWithoutExtension(Name);
            return Name;
        }

        /// <summary>
        /// Produces a new <see cref="WorldActor"/> that is identical to other
        /// world actors of this type.
        /// </summary>
        /// <param name="pos">The position of the new world actor.</param>
        /// <returns>The new <see cref="WorldActor"/>.</returns>
        public WorldObject Produce(Vector2 pos)
        {
            // Each actor gets its own sprite copies so animation state is not shared between
            // actors of the same type.
            Dictionary<string, Sprite> sprs = new Dictionary<string, Sprite>();
            foreach (var a in Sprites)
                sprs.Add(a.Key, a.Value.Copy());

            return new WorldActor(sprs, CollisionModel, objBehaviorFactory.ProduceActorBehavior(BehaviorData.Id, BehaviorData), Light)
            {
                Position = pos,
                Producer = this,
                Behaviour = { ProducerData = BehaviorData }
            };
        }
    }

    /// <summary>
    /// A class to handle the behavior variables of the actors.
    /// </summary>
    public class BehaviorData
    {
        public readonly string Id;

        SObject data;

        SObject varData;
        Dictionary<string, SObject> extraData;

        public BehaviorData(string id, SObject data, Dictionary<string, SObject> extraData)
        {
            Id = id;

            this.data = data;
            this.extraData = extraData;

            varData = null;
        }

        /// <summary>
        /// Gets the behavior in the actor with the specified id
        /// </summary>
        /// <param name="id">The id of the behavior</param>
        /// <returns>The value of the behavior</returns>
        public SValue Get(string id)
        {
            // Values in the variant take precedence, and ones it does not have fall back to the
            // base data.
            if(varData != null)
            {
                var value = varData.Get(id);
                if (value.Type != SValueType.Null) return value;
            }

            return data.Get(id);
        }

        /// <summary>
        /// Sets the variant of this actor
        /// </summary>
        /// <param name="var">The variant id</param>
        public void SetVariant(string var)
        {
            // An unknown variant id clears the variant, going back to the base data.
            if (!extraData.TryGetValue(var, out varData))
                varData = null;
        }
    }
}
