/*
 * Defines a script node that tracks player actors inside linked script shapes. It triggers its
 * execution once the number inside reaches the count of living players that have an actor.
 * Initialize subscribes the node to every shape in the third parameter, so their OnEnter and
 * OnLeave callbacks keep exitingPlayers current. Each frame, Update broadcasts enable-state
 * changes from non-clients, compares the counts and posts a progress announcement. OnExecute
 * changes the level. The producer builds the node either with empty defaults or from serialized
 * values whose keys match SerializeParameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using TiltedEngine;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class LevelExitArea : BaseScriptNode, IScriptShapeEventSubscriber
    {
        /// <summary>
        /// Actors currently inside any linked shape; the exit check and the announcement count use
        /// its Count.
        /// </summary>
        private List<WorldActor> exitingPlayers;

        public LevelExitArea(Sprite icon, Color color, string newLevel, int lvlStartId)
            : base(icon, color)
        {
            exitingPlayers = new List<WorldActor>();

            // Code elsewhere reads these by index: 0 is the level name, 1 the start id (0 to 255),
            // 2 the shapes.
            this.Parameters = new IScriptNodeParameter[]
                                  {
                                      new StringScriptNodeParameter("New level", newLevel),
                                      new IntegerScriptNodeParameter("Level start id", lvlStartId, 0, 255),
                                      new WorldObjectScriptNodeParameter("Shape", ValidParam, 1)
                                  };

            // Starting at true means the first Update broadcasts only if the node begins disabled.
            enabledLastFrame = true;
        }

        public override void Initialize(WorldNode world)
        {
            // The cast relies on the parameter holding only ScriptShape objects, the type
            // ValidParam tests for.
            foreach (WorldObject param in ((WorldObjectScriptNodeParameter)Parameters[2]).Enumerate())
            {
                ((ScriptShape)param).Subscribe(this);
            }
        }

        public void OnUpdate(int ms, WorldActor actor)
        {

        }

        public void OnLeave(WorldActor actor)
        {
            if (actor.Behaviour is ActorBehaviors.Players.PlayerActorBehavior || actor.Behaviour is ActorBehaviors.Players.PlayerActorHuskBehavior)
            {
                exitingPlayers.Remove(actor);
            }
        }

        public void OnEnter(WorldActor actor)
        {
            // Actors with PlayerActorBehavior are added without a containment check, while husks
            // are added only when not already listed.
            if (actor.Behaviour is ActorBehaviors.Players.PlayerActorBehavior || (actor.Behaviour is ActorBehaviors.Players.PlayerActorHuskBehavior && !exitingPlayers.Contains(actor)))
            {
                exitingPlayers.Add(actor);
            }
        }

        bool enabledLastFrame;
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            // Only non-clients broadcast and advance enabledLastFrame, so clients never send this
            // message.
            if ((this.Enabled != enabledLastFrame) && !Network.IsClient)
            {
                Network.SendToAll("EnableScriptNode", NodeId, this.Enabled);
                enabledLastFrame = this.Enabled;
            }

            //Update exit counter
            if (this.Enabled && exitingPlayers.Count > 0)
            {
                // For example, three players with one dead gives 2. Two actors inside then meet
                // the threshold.
                int playerCount = 0;
                foreach (PlayerInfo info in GameBase.Instance.Players)
                {
                    if (!info.Dead && info.Actor != null)
                        playerCount++;
                }

                // Clients reach the count but never execute; the transition comes from the
                // non-client side.
                if (exitingPlayers.Count >= playerCount && !Network.IsClient)
                {
                    this.Execute();
                }

                {
                    // This runs on clients too, so every peer sees the "num of tot" progress text
                    // for 500 ms.
                    Menus.GameHUD hud = GameBase.Instance.GetMenu<Menus.GameHUD>();
                    if (hud != null)
                    {
                        hud.SetAnnounceText(LanguageManager.Get("exit-level", "num", exitingPlayers.Count.ToString(), "tot", playerCount.ToString()),
                                            500, Menus.AnnounceTextType.SystemText);
                    }
                }
            }

            // Always returns false, whatever happened this frame.
            return false;
        }

        private static bool ValidParam(WorldObject obj)
        {
            return (obj is ScriptShape);
        }

        public override SValue SerializeParameters()
        {
            SObject rootObj = new SObject();
            rootObj.Set("level", SValue.FromString((string)Parameters[0].Value));
            rootObj.Set("start id", SValue.FromInteger((int)Parameters[1].Value));
            rootObj.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[2]));
            return SValue.FromObject(rootObj);
        }

        public override bool SyncExecution
        {
            get { return false; }
        }

        public override void OnExecute()
        {
            GameBase.Instance.ChangeLevel((string)Parameters[0].Value, (int)Parameters[1].Value);
        }
    }

    public class LevelExitAreaProducer : BaseScriptProducer
    {
        public override string Name
        {
            get { return "LevelExitArea"; }
        }

        public LevelExitAreaProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {

        }

        public override WorldObject DoProduce()
        {
            return new LevelExitArea(this.icon, this.color, "", 0);
        }

        /// <summary>
        /// The keys read here must match those written by SerializeParameters. The shape list is
        /// filled into the new node's third parameter after construction.
        /// </summary>
        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            LevelExitArea lvOb = new LevelExitArea(this.icon, this.color, obj.Get("level").GetString(), obj.Get("start id").GetInteger());
            WorldObjectScriptNodeParameter.Deserialize(obj.Get("shape"), loader, (WorldObjectScriptNodeParameter)lvOb.Parameters[2]);
            return lvOb;
        }
    }
}
