/*
 * World item behavior for a pickup. When a player actor touches it, it sends the host a pickup
 * message with the item's node id and destroys the local item at once. It then plays a 3D sound
 * and a particle burst at the item's position. Other actors cause no effect. Hits return true and
 * updates return false; destroy and separation do nothing. The sound and sprite come from the
 * "pickup-snd" and "pickup-particle" entries.
 */
namespace ARPGGame.WorldItemBehaviors
{
    using OpenTK;
    using TiltedEngine;
    using TiltedEngine.Audio;
    using TiltedEngine.Networking;
    using TiltedEngine.WorldObjects;
    using TiltedEngine.WorldObjects.WorldItemBehaviors;
    using TiltedEngine.WorldObjects.WorldObjectProducers;

    public class WorldItemPickupHuskBehavior : IWorldItemBehavior
    {
        Sound pickupSnd;
        Sprite pickupSprite;

        public virtual int Layer { get { return 20; } }

        public bool IsWalkable
        {
            get { return true; }
        }

        public bool CollisionResponse
        {
            get { return true; }
        }

        public WorldItemPickupHuskBehavior(BehaviorData p, ResourceBank resBank)
        {
            pickupSnd = resBank.GetSound(p.Get("pickup-snd").GetString());
            pickupSprite = resBank.GetSprite(p.Get("pickup-particle").GetString());
        }

        public bool OnCollision(WorldActor actor, WorldItem worldItem)
        {
            if (actor.Behaviour is ActorBehaviors.Players.PlayerActorBehavior)
            {
                // The item is removed locally without waiting for a host reply, and the host is
                // told by node id.
                Network.SendToHost("SyncedPickupTaken", worldItem.NodeId);
                worldItem.Destroy();
                pickupSnd.Play3D(worldItem.Position, false);
                // The burst spawns at the item's position with direction (0, -1), using the loaded
                // pickup sprite.
                ParticleSystem.Instance.SpawnParticleSpawner(worldItem.Position, 0.33F, pickupSprite, new Vector2(0, -1), 0F, 0.125F, 250, 40, 25, null);
            }

            // OnCollision returns false in every case, players included.
            return false;
        }

        public void OnSeparation(WorldActor actor, WorldItem worldItem)
        { }

        public bool OnHit(WorldObject attacker, WorldItem worldItem, int dmg) { return true; }

        public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem) { }

        public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem) { return false; }
    }
}
