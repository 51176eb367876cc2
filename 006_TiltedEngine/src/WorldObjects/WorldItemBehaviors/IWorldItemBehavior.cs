/*
 * Defines hooks an item's behavior must implement: destruction, actor collision and separation,
 * hits carrying damage, and timed updates. It also exposes layer and walkability properties.
 */
namespace TiltedEngine.WorldObjects.WorldItemBehaviors
{
    public interface IWorldItemBehavior
    {
        void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem);
        bool OnCollision(WorldActor actor, WorldItem worldItem);
        void OnSeparation(WorldActor actor, WorldItem worldItem);
        bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg);
        int Layer { get; }
        bool IsWalkable { get; }
        bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem);
    }
}
