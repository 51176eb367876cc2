using System.Collections.Generic;
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace TiltedEngine.WorldObjects
{
    /// <summary>
    /// Implement this interface to create more complex items.
    /// </summary>
    public interface IWorldObjectBehaviorFactory
    {
        /// <summary>
        /// Create a new world item behaviour.
        /// </summary>
        IWorldItemBehavior ProduceItemBehavior(string id, BehaviorData data);

        /// <summary>
        /// Create a new world actor behaviour.
        /// </summary>
        IActorBehaviour ProduceActorBehavior(string id, BehaviorData data);

        /// <summary>
        /// Create a new world projectile behaviour.
        /// </summary>
        IProjectileBehavior ProduceProjectileBehavior(string id, BehaviorData behavior);
    }

    /// <summary>
    /// Kinds of events a world object can raise.
    /// </summary>
    public enum WorldObjectEvent
    {
        Hit,
        Destroyed,
        StateChanged,
        DestroyEvent = Destroyed
    }

    /// <summary>
    /// Order matches RectangleShape.aTypes, whose bit i selects category i.
    /// </summary>
    public enum ActorCategory
    {
        Player,
        Enemy,
        Allied,
        Neutral,
        None,
        Ally = Allied
    }

    /// <summary>
    /// Implement to add a behaviour to an actor.
    /// Behaviours specify appearance, animation, movement logic and interaction.
    /// </summary>
    public interface IActorBehaviour
    {
        int Layer { get; }
        Sprite Sprite { get; }
        RectangleF Size { get; }
        bool Attacking { get; }
        ActorCategory Category { get; }
        Color SpriteColor { get; }

        bool IsWalkable { get; }

        /// <summary>
        /// The producer data that this behaviour was built from.
        /// </summary>
        BehaviorData ProducerData { get; set; }

        /// <summary>
        /// Called once from the WorldActor constructor, after the body exists and before bounds are
        /// computed.
        /// </summary>
        void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites);

        /// <summary>
        /// Runs each tick; returning true means the actor is dead and should be removed.
        /// </summary>
        bool Update(int ms, WorldActor worldActor, Body body);
        bool Kill();
        void Attack(WorldActor actor);
        /// <summary>
        /// dmg is raw damage. Returns true when the hit kills the actor.
        /// </summary>
        bool Damaged(WorldObject attacker, int dmg, object hitEffect);
        void OnDestroy(WorldNodeLeaf worldNode);
        /// <summary>
        /// Return value is passed back from WorldActor.OnCollision.
        /// </summary>
        bool OnCollision(WorldObject worldObject, Vector2 normal);
    }
}
