/*
 * Abstract base for everything placed in the world. It exposes drawing, physics, shadow and light
 * data plus lifecycle hooks that subclasses supply. Each object gets a NodeId lazily from a static
 * counter and holds its own list of event callbacks, each keyed by an id returned at registration.
 * Hit and Destroyed fire those callbacks before handing off to the overridable OnHit and
 * OnDestroy. On a client, a player's hit on a doodad that has Hit listeners is also reported to
 * the host.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using System.Drawing;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using FarseerPhysics.Dynamics;

namespace TiltedEngine.WorldObjects
{
    public abstract class WorldObject
    {
        public bool Hidden = false;
        /// <summary>
        /// Shared across all objects; holds the next lazily assigned NodeId and is kept above any
        /// id set explicitly.
        /// </summary>
        public static int NodeCount = 0;

        [NonSerialized]
        private int nodeId = -1;

        [NonSerialized]
        private List<Tuple<WorldObjectEvent, int, Action<WorldObject>>> eventListeners = null;
        /// <summary>
        /// A per-object counter, so callback ids start at 1 and are unique only within this object.
        /// </summary>
        private int currEventId = 1;

        public IWorldItemProducer Producer { get; set; }

        public override string ToString()
        {
            if (Producer == null)
            {
                return base.ToString();
            }
            else
            {
                return Producer.Name;
            }
        }

        protected WorldObject() {}

        abstract public Vector2 Position { get; set; }
        abstract public RectangleF Size { get; }
        abstract public RectangleF Bounds { get; }
        abstract public Sprite Sprite { get; }
        abstract public Color SpriteColor { get; }
        abstract public ShadowShape[] Shadows { get; }
        abstract public Body PhysicsBody { get; }
        abstract public Light Light { get; }
        abstract public int Layer { get; }
        abstract public void Activate();

        abstract public void Deactivate();

        abstract public void Dispose();

        /// <summary>
        /// This function is called by the engine, do not call this function manually.
        /// </summary>
        abstract public bool Update(int ms, WorldNodeLeaf worldNode);

        /// <summary>
        /// Reading assigns the next counter value on first use. Setting bumps the counter past the
        /// given id: with NodeCount 5, assigning 9 leaves NodeCount at 10, so later lazy ids can't
        /// repeat it.
        /// </summary>
        public int NodeId
        {
            get
            {
                if (nodeId == -1)
                {
                    nodeId = NodeCount++;
                }
                return nodeId;
            }
            set
            {
                nodeId = value;
                if (NodeCount <= nodeId)
                {
                    NodeCount = nodeId + 1;
                }
            }
        }

        /// <summary>
        /// Reads the raw field, so an object whose id was never read or set matches only -1.
        /// </summary>
        public bool HasId(int id)
        {
            return this.nodeId == id;
        }

        public int AddEventCallback(WorldObjectEvent evnt, Action<WorldObject> clbk)
        {
            if (eventListeners == null)
            {
                eventListeners = new List<Tuple<WorldObjectEvent, int, Action<WorldObject>>>();
            }
            int currId;
            eventListeners.Add(new Tuple<WorldObjectEvent, int, Action<WorldObject>>(evnt, currId = currEventId++, clbk));
            return currId;
        }

        public void RemoveEventCallback(int callbackId)
        {
            if (eventListeners == null)
            {
                return;
            }

            // Removes only the first match; the break stops the enumeration right after the list
            // changes.
            foreach (var tup in eventListeners)
            {
                if (tup.Item2 == callbackId)
                {
                    eventListeners.Remove(tup);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true only if at least one listener was registered for this event. A callback
        /// may add or remove listeners on the same object, since the loop runs over a snapshot
        /// of the list.
        /// </summary>
        protected bool FireEvent(WorldObjectEvent evnt)
        {
            if (eventListeners == null)
            {
                return false;
            }
            bool didFire = false;
            foreach (var tup in eventListeners.ToArray())
            {
                if (tup.Item1 == evnt)
                {
                    tup.Item3(this);
                    didFire = true;
                }
            }
            return didFire;
        }

        public bool Hit(WorldObject attacker, int dmg, Object hitEffect = null)
        {
            // The network report only happens when some Hit listener ran, and it sends the raw
            // nodeId field.
            if (FireEvent(WorldObjectEvent.Hit))
            {
                if (this is WorldDoodad)
                {
                    WorldActor actor = attacker as WorldActor;
                    if (Networking.Network.IsClient && actor != null && actor.Category == ActorCategory.Player)
                    {
                        Networking.Network.SendToHost("DoodadHit", this.nodeId);
                    }
                }
            }

            // The return value always comes from OnHit, which returns false unless overridden.
            return OnHit(attacker, dmg, hitEffect);
        }

        /// <summary>
        /// To get a world when you need one use EnemyHiveMind.Instance.BaseWorld.
        /// </summary>
        internal void Destroyed(WorldNodeLeaf worldNode)
        {
            // Listeners run before the subclass teardown in OnDestroy.
            FireEvent(WorldObjectEvent.Destroyed);
            OnDestroy(worldNode);
        }

        protected virtual bool OnHit(WorldObject attacker, int dmg, Object hitEffect)
        {
            return false;
        }

        protected virtual void OnDestroy(WorldNodeLeaf worldNode) {}
    }
}
