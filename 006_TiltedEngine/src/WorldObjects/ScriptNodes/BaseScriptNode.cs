/*
 * Base for editor-placed script nodes: world objects without physics that, when executed, run
 * their own action and then trigger the nodes they connect to, either at once or as delayed
 * executions queued in the EventSystem. Execute checks the editor flag, Enabled, a trigger limit
 * and the network role before each run, and a synced node on the server broadcasts its NodeId. The
 * count of past triggers is saved by GetGameSave and restored by LoadGameSave, and subclasses add
 * their own fields through DoSave and DoLoad. In the editor, destroying a node strips every
 * connection that points to it.
 */
using System.Collections.Generic;
using OpenTK;
using System.Drawing;
using FarseerPhysics.Dynamics;

namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public abstract class BaseScriptNode : WorldObject
    {
        private Sprite sprite;
        /// <summary>
        /// Shared by Size and Bounds of every node, so all script nodes occupy the same square.
        /// </summary>
        private static RectangleF ScriptNodeSize = new RectangleF(0.671875f, 0.671875f, 1.34375f, 1.34375f);

        public abstract bool SyncExecution { get; }
        /// <summary>
        /// -1 means unlimited; any other value caps how many times Execute may run this node, as
        /// counted by triggerNum.
        /// </summary>
        public int TriggerTimes;
        private int triggerNum;

        public abstract void OnExecute();

        public override Vector2 Position { get; set; }
        public override Color SpriteColor { get { return Color; } }
        public Color Color { get; private set; }
        public bool Enabled { get; set; }

        public override RectangleF Size { get { return ScriptNodeSize; } }
        public override RectangleF Bounds { get { return ScriptNodeSize; } }
        public override Sprite Sprite { get { return sprite; } }
        public override Body PhysicsBody { get { return null; } }
        public override ShadowShape[] Shadows { get { return null; } }
        public override int Layer { get { return (int)WorldObjectProducers.LayerId.ScriptNode; } }
        public override Light Light { get { return null; } }

        /// <summary>
        /// Every BaseScriptNode will have this property, but it is only set for those created with the 
        /// allowConnections argument in the constructor.
        /// </summary>
        public List<ScriptNodeConnection> Connections { get; private set; }

        /// <summary>
        /// Defines all parameters of this script node, these can be edited in the editor.
        /// </summary>
        public IScriptNodeParameter[] Parameters { get; protected set; }

        /// <summary>
        /// The WorldObjects stored in this colelction can be accessed and produced however you want.
        /// </summary>
        public WorldObjectCollection[] WorldObjectCollections { get; protected set; }

        protected BaseScriptNode(Sprite sprite, Color color, bool allowConnections = false)
        {
            this.sprite = sprite;
            Color = color;
            Enabled = true;
            TriggerTimes = -1;
            triggerNum = 0;

            if (allowConnections)
            {
                Connections = new List<ScriptNodeConnection>();
            }
        }

        /// <summary>
        /// Outside the editor nothing is unlinked. In the editor the node climbs to the root of the
        /// world tree so that Disconnect visits every leaf.
        /// </summary>
        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            if (!EnemyHiveMind.InEditor)
            {
                return;
            }

            if (Connections != null)
            {
                Connections.Clear();
            }

            WorldNode root = worldNode;
            while (root.Parent != null)
            {
                root = root.Parent;
            }

            root.ExecuteOnAllChildLeafs(Disconnect);
        }

        /// <summary>
        /// Removes at most one connection per other node that targets this node. The break ends the
        /// loop right after Remove, so enumeration doesn't continue over the changed list.
        /// </summary>
        private void Disconnect(WorldNodeLeaf leaf)
        {
            foreach (WorldObject obj in leaf.Items)
            {
                if (obj is BaseScriptNode)
                {
                    BaseScriptNode childNode = (BaseScriptNode)obj;
                    if (childNode.Connections != null)
                    {
                        foreach (var conn in childNode.Connections)
                        {
                            if (conn.ScriptNode == (WorldObject)this)
                            {
                                childNode.Connections.Remove(conn);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function is called when executing scenes. The world object has not yet been added to a world.
        /// Use this to initialize parameters beyond the values set in the editor.
        /// </summary>
        public virtual void Initialize(WorldNode world) { }
 
        public override void Activate() { }

        public override void Deactivate() { }

        public override void Dispose() { }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            return false;
        }

        /// <summary>
        /// Example: TriggerTimes 2 allows runs while triggerNum is 0 or 1 and refuses them once it
        /// reaches 2.
        /// </summary>
        public bool IsTriggerable()
        {
            if (!Enabled)
            {
                return false;
            }

            if (TriggerTimes != -1 && triggerNum >= TriggerTimes)
            {
                return false;
            }

            return true;
        }

        public void Execute()
        {
            if (EnemyHiveMind.InEditor)
            {
                return;
            }

            if (!IsTriggerable())
            {
                return;
            }

            // On a server, a node with SyncExecution broadcasts its NodeId and then runs locally.
            // Otherwise a client stops here, so triggerNum, OnExecute and the connections run only
            // on the side that passes this check.
            if (Networking.Network.IsServer && SyncExecution)
            {
                Networking.Network.SendToAll("ExecuteScriptNode", NodeId);
            }
            else if (Networking.Network.IsClient)
            {
                return;
            }

            // The count rises before OnExecute, so IsTriggerable already reflects this run if the
            // action or a connected node triggers this node again.
            triggerNum++;
            OnExecute();

            if (Connections == null)
            {
                return;
            }

            // Zero-delay connections run synchronously through their own Execute checks; any other
            // delay is handed to the EventSystem together with the target node.
            foreach (var connection in Connections)
            {
                if (connection.Delay == 0)
                {
                    connection.ScriptNode.Execute();
                }
                else
                {
                    EventSystem.Instance.AddDelayedScriptExecution(connection.Delay, connection.ScriptNode);
                }
            }
        }

        public virtual void OnClientExecute() { }

        public virtual SValue SerializeParameters()
        {
            return null;
        }

        /// <summary>
        /// Stores the trigger count under trigger-num, then lets the subclass add its own fields to
        /// the same object.
        /// </summary>
        public SValue GetGameSave()
        {
            SObject data = new SObject();
            data["trigger-num"] = (SValue)triggerNum;
            DoSave(data);
            return (SValue)data;
        }

        public void LoadGameSave(SValue save)
        {
            SObject obj = save.GetObject();
            triggerNum = obj.Get("trigger-num").GetInteger();
            DoLoad(obj);
        }

        public virtual void DoSave(SObject save) { }

        public virtual void DoLoad(SObject save) { }
    }
}
