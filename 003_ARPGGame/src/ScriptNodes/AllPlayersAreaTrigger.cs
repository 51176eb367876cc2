/*
 * Fires a script node once every living player stands inside its linked shapes. Initialize
 * subscribes the node to each ScriptShape in the Shape parameter, after which OnEnter and OnLeave
 * keep a list of players inside. Entry is where the count is checked and, on the host only,
 * Execute is called. Update shows a progress message while anyone is inside and, on the host,
 * broadcasts changes to Enabled. The producer creates blank nodes or restores them from the keys
 * SerializeParameters writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ARPGGame.ActorBehaviors.Players;
using ARPGGame.Menus;
using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
using System.Drawing;
using OpenTK;

namespace ARPGGame.ScriptNodes
{
    public class AllPlayersAreaTrigger : BaseScriptNode, IScriptShapeEventSubscriber
    {
        private List<WorldActor> insidePlayers;
        /// <summary>
        /// Starts true, so the first broadcast happens only when Enabled first differs from true.
        /// </summary>
        private bool enabledLastFrame;

        public AllPlayersAreaTrigger(Sprite icon, Color color, string msg) :
            base(icon, color, true)
        {
            this.insidePlayers = new List<WorldActor>();
            this.Parameters = new IScriptNodeParameter[]
            {
                new WorldObjectScriptNodeParameter("Shape", ValidParam, 1),
                new StringScriptNodeParameter("Message", msg)
            };
            enabledLastFrame = true;
        }

        public override void Initialize(WorldNode world)
        {
            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)this.Parameters[0]).Enumerate())
            {
                ((ScriptShape)obj).Subscribe(this);
            }
        }

        public void OnUpdate(int ms, WorldActor actor) { }

        public void OnLeave(WorldActor actor)
        {
            if (actor.Behaviour is PlayerActorBehavior || actor.Behaviour is PlayerActorHuskBehavior)
            {
                insidePlayers.Remove(actor);
            }
        }

        public void OnEnter(WorldActor actor)
        {
            // A PlayerActorBehavior actor is added on every entry, while a husk is added only when
            // not already listed.
            if (actor.Behaviour is PlayerActorBehavior || (actor.Behaviour is PlayerActorHuskBehavior &&
                !insidePlayers.Contains(actor)))
            {
                insidePlayers.Add(actor);

                // Compares against living players that have an actor; with three players and one
                // dead, the node executes when the second one enters.
                if (insidePlayers.Count >= NumPlayers() && !Network.IsClient)
                {
                    this.Execute();
                }
            }
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Only the host sends enable changes to clients.
            if (this.Enabled != enabledLastFrame && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, Enabled);
                enabledLastFrame = Enabled;
            }

            if (this.Enabled && insidePlayers.Count > 0)
            {
                GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
                if (hud != null)
                {
                    // The Message text goes through LanguageManager with num and tot replaced by
                    // the inside count and the living player count. It is re-sent every frame with
                    // a duration of 500 so it stays up while players wait.
                    hud.SetAnnounceText(LanguageManager.Get((string)Parameters[1].Value, "num", insidePlayers.Count.ToString(), "tot", NumPlayers().ToString()),
                        500, AnnounceTextType.SystemText);
                }
            }

            return false;
        }

        private int NumPlayers()
        {
            int num = 0;
            foreach (var info in GameBase.Instance.Players)
            {
                if (!info.Dead && info.Actor != null)
                {
                    num++;
                }
            }
            return num;
        }

        private static bool ValidParam(WorldObject obj)
        {
            return obj is ScriptShape;
        }

        public override SValue SerializeParameters()
        {
            var obj = new SObject();
            obj.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            obj.Set("msg", SValue.FromString((string)Parameters[1].Value));
            return SValue.FromObject(obj);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
        }
    }

    public class AllPlayersAreaTriggerProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "AllPlayersAreaTrigger"; }
        }

        public AllPlayersAreaTriggerProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            return new AllPlayersAreaTrigger(this.icon, this.color, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();

            var node = new AllPlayersAreaTrigger(this.icon, this.color, obj.Get("msg").GetString());
            // Shape references are resolved through the loader into the node's first parameter.
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("shape"), loader,
                (WorldObjectScriptNodeParameter)node.Parameters[0]);

            return node;
        }
    }
}
