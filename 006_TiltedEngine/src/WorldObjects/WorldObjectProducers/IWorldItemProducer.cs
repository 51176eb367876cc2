/*
 * Named factory contract that creates a world object at a 2D position, with a minimap sprite.
 */
using OpenTK;

namespace TiltedEngine.WorldObjects.WorldObjectProducers
{
    public interface IWorldItemProducer
    {
        string Name { get; }
        Sprite MinimapSprite { get; }
        WorldObject Produce(Vector2 pos);
    }
}
