/*
 * A script node that marks shop zones. Initialize subscribes it to each ScriptShape in its Shape
 * parameter. The shape callbacks then set or clear the Shop reference on player behaviors as they
 * enter, stay or leave. Categories are a space-separated string. A host broadcasts the enabled
 * state whenever it differs from the last frame, while a client never broadcasts. Executing the
 * node does nothing.
 */
namespace ARPGGame.ScriptNodes
{
    using System.Drawing;
    using ActorBehaviors.Players;
    using TiltedEngine;
    using TiltedEngine.Networking;
    using TiltedEngine.WorldObjects;
    using TiltedEngine.WorldObjects.ScriptNodes;

    public class ShopArea : BaseScriptNode, IScriptShapeEventSubscriber
    {
        bool enabledLastFrame;

        public ShopArea(Sprite icon, Color color, string cats)
            : base(icon, color, false)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new StringScriptNodeParameter("Categories", cats),
                new WorldObjectScriptNodeParameter("Shape", ValidParam, int.MaxValue),
            };

            // Starting at true means a node enabled from the start sends nothing. One that starts
            // disabled is broadcast on its first host Update.
            enabledLastFrame = true;
        }

        public string[] GetCategories()
        {
            // "weapons armor" yields two entries. An empty string yields one empty entry, and
            // doubled spaces yield empty entries.
            return ((string)Parameters[0].Value).Split(' ');
        }

        public override void Initialize(WorldNode world)
        {
            foreach (var obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
                ((ScriptShape)obj).Subscribe(this);
        }

        public void OnUpdate(int ms, WorldActor actor)
        {
            // Disabling the shop clears it for players standing inside on their next shape update.
            // Only a player whose current shop is this one is changed.
            if (!this.Enabled)
            {
                PlayerActorBehavior behavior = actor.Behaviour as PlayerActorBehavior;
                if (behavior != null)
                {
                    if (behavior.Shop == this)
                        behavior.Shop = null;
                }
            }
        }

        public void OnLeave(WorldActor actor)
        {
            PlayerActorBehavior behavior = actor.Behaviour as PlayerActorBehavior;
            if (behavior != null)
            {
                if (behavior.Shop == this)
                    behavior.Shop = null;
            }
        }

        public void OnEnter(WorldActor actor)
        {
            PlayerActorBehavior behavior = actor.Behaviour as PlayerActorBehavior;
            if (behavior != null)
            {
                // A disabled shop is never assigned. Re-enabling it while a player stands inside
                // assigns nothing until that player enters again, because OnUpdate only clears.
                if (this.Enabled)
                    behavior.Shop = this;
            }
        }

        private static bool ValidParam(WorldObject obj)
        {
            return obj is ScriptShape;
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (this.Enabled != enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", this.NodeId, this.Enabled);
                enabledLastFrame = this.Enabled;
            }

            return base.Update(ms, worldNode);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        { }

        public override SValue SerializeParameters()
        {
            SObject baseParams = new SObject();
            baseParams.Set("cats", (string)Parameters[0].Value);
            baseParams.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            // The "cats" and "shape" keys must match what ShopAreaProducer reads.
            return SValue.FromObject(baseParams);
        }
    }
}
