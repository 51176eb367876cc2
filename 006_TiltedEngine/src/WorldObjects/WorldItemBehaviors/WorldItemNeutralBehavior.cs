/*
 * Item behaviour that reacts to nothing. It reports a fixed layer of 20, walkability and collision
 * response, and accepts every collision by returning true. It returns false from OnHit and
 * OnUpdate and does nothing on separation or destruction.
 */
namespace TiltedEngine.WorldObjects.WorldItemBehaviors
{
    public class WorldItemNeutralBehavior : IWorldItemBehavior
    {
        /// <summary>
        /// Id and Param are stored for callers, and none of the methods here read them.
        /// </summary>
        public readonly string Id;
        public readonly WorldObjectProducers.BehaviorData Param;

        public int Layer { get { return 20; } }
        public bool IsWalkable { get { return true; } }

        public WorldItemNeutralBehavior(string id, WorldObjectProducers.BehaviorData param)
        {
            Id = id;
            Param = param;
        }

        public bool CollisionResponse
        {
            get
            {
                return true;
            }
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            return true;
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        {

        }

        public bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg)
        {
            return false;
        }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
        {

        }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
        {
            return false;
        }
    }
}
