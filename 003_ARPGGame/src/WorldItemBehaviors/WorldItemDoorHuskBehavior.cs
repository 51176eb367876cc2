/*
 * Implements a locked door. When a player with a key of the door's type collides with it, the door
 * asks the host to open it; players without the key hear a refusal sound. Non-player actors pass
 * the collision through without effect. The door plays its opening sound when it is destroyed, and
 * it neither reacts to hits nor needs per-frame work.
 */
using ARPGGame.ActorBehaviors.Players;
using System.Text;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame.WorldItemBehaviors
{
    class WorldItemDoorHuskBehavior : IWorldItemBehavior
    {
        /// <summary>
        /// The key type a player must hold, read from the "type" field.
        /// </summary>
        private int type;
        private Sound openDoorSnd;
        private Sound noKeySnd;


        public int Layer
        {
            get { return 20; }
        }


        public bool IsWalkable
        {
            get { return false; }
        }


        public bool CollisionResponse
        {
            get { return true; }
        }


        public WorldItemDoorHuskBehavior(BehaviorData p, ResourceBank resBank)
        {
            this.type = p.Get("type").GetInteger();
            this.openDoorSnd = resBank.GetSound(p.Get("open-snd").GetString());
            this.noKeySnd = resBank.GetSound(p.Get("no-key-snd").GetString());
        }


        public bool OnCollision(TiltedEngine.WorldObjects.WorldActor actor, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
            PlayerActorBehavior player = actor.Behaviour as PlayerActorBehavior;

            // Any actor that is not a player gets the default response and triggers nothing.
            if (player == null)
                return true;

            if (player.PlayerInfo.HasKey(this.type))
                Network.SendToHost("OpenDoor", worldItem.NodeId);
            else
                this.noKeySnd.Play3D(actor.Position);

            // True is returned in every case, whether or not the player had the key.
            return true;
        }


        public void OnSeparation(TiltedEngine.WorldObjects.WorldActor actor, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
        }


        public bool OnHit(TiltedEngine.WorldObjects.WorldObject attacker, TiltedEngine.WorldObjects.WorldItem worldItem, int dmg)
        {
            return false;
        }


        public void OnDestroy(TiltedEngine.WorldNodeLeaf worldNode, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
            // The opening sound plays on destruction, so it is heard when the door is actually
            // removed rather than when the request is sent.
            this.openDoorSnd.Play3D(worldItem.Position);
        }


        public bool OnUpdate(int ms, TiltedEngine.WorldNodeLeaf worldNode, TiltedEngine.WorldObjects.WorldItem worldItem)
        {
            return false;
        }
    }
}
