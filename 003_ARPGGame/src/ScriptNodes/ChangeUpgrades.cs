/*
 * Implements a script node that sets, adds or removes player upgrades by category. When executed,
 * for each local player it either clears the upgrades and then adds them, adds them in place, or
 * removes them. Removal also takes out every active upgrade that depends on a removed one, through
 * any number of levels. The result is then broadcast and the player's behavior is refreshed. The
 * mode and the category list are saved as an index and a string, which the producer reads back.
 */
using ARPGGame.ActorBehaviors.Players;
using OpenTK;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
    public class ChangeUpgrades : BaseScriptNode
    {
        /// <summary>
        /// The index of each name is the mode stored and compared in OnExecute: 0 Set, 1 Add, 2
        /// Remove.
        /// </summary>
        private static readonly string[] modifiers = new string[] { "Set", "Add", "Remove" };


        public override bool SyncExecution { get { return true; } }


        /// <summary>
        /// The mod value indexes the modifier names, so it must be 0 to 2.
        /// </summary>
        public ChangeUpgrades(Sprite icon, Color color, int mod, string cats)
            : base(icon, color, true)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new MultiChoiceScriptNodeParameter("Change", modifiers[mod], modifiers),
                new StringScriptNodeParameter("Categories", cats),
            };
        }


        public override void OnExecute()
        {
            int mod = ToggleElement.StateFromString((string)Parameters[0].Value, modifiers);
            // Categories are separated by single spaces, so "a b" gives two categories.
            string[] cats = ((string)Parameters[1].Value).Split(' ');

            foreach (PlayerInfo player in GameBase.Instance.Players)
            {
                if (!player.IsLocalPlayer)
                    continue;

                if (mod == 0)
                    player.TweakData.ClearUpgrades();

                if (mod == 0 || mod == 1)
                {
                    // add upgrades whose requirements were met by the previously added upgrades
                    while (true)
                    {
                        // Repeating until nothing is available pulls in chains of upgrades. If B
                        // requires A, the first pass activates A, a later pass activates B, and
                        // the loop stops on an empty list.
                        List<Upgrade> upgrades = player.TweakData.GetAvailableUpgrades(cats);
                        if (upgrades.Count == 0)
                            break;
                        foreach (Upgrade upgrade in upgrades)
                            player.TweakData.ActivateUpgrade(upgrade.ID);
                    }
                }

                if (mod == 2)
                {
                    // make list of IDs to remove
                    List<String> defunctUpgradeIDs = new List<string>();

                    // add upgrades in the specified categories
                    foreach (string category in cats)
                    {
                        List<Upgrade> upgrades = player.TweakData.GetUpgrades(category);
                        foreach (Upgrade upgrade in upgrades)
                            defunctUpgradeIDs.Add(upgrade.ID);
                    }

                    bool foundDefunctUpgrade;
                    // Removal repeats until a full pass finds nothing, so long dependency chains
                    // are cleared whatever order the active list is in. If C requires B, B
                    // requires A and only A is in a listed category, all three end up removed.
                    do
                    {
                        foundDefunctUpgrade = false;

                        List<Upgrade> activeUpgrades = player.TweakData.GetActiveUpgrades();

                        foreach (Upgrade activeUpgrade in activeUpgrades)
                        {
                            bool isDefunct = false;

                            // find whether upgrade is in defunct list
                            if (defunctUpgradeIDs.Contains(activeUpgrade.ID))
                                isDefunct = true;
                            else
                            {
                                // find whether upgrade is dependant on any upgrades in defunct list
                                foreach (string requirement in activeUpgrade.Requrements)
                                    if (defunctUpgradeIDs.Contains(requirement))
                                    {
                                        // A removed dependent joins the defunct list, so its own
                                        // dependents are caught on this pass or a later one.
                                        defunctUpgradeIDs.Add(activeUpgrade.ID);
                                        isDefunct = true;
                                        break;
                                    }
                            }
                            
                            // remove upgrade and its dependants from the current active list
                            if (isDefunct)
                            {
                                player.TweakData.RemoveUpgrade(activeUpgrade.ID);
                                foundDefunctUpgrade = true;
                            }
                        }
                    } while (foundDefunctUpgrade);
                }

                // The final active set goes to every peer, and the local player's behavior reloads
                // its tuning data.
                Network.SendToAll("SetPlayerUpgrades", player.TweakData.SaveActiveUpgrades());
                ((PlayerActorBehavior)player.Actor.Behaviour).RefreshTweakData(GameBase.Instance.resources);
            }
        }


        public override void OnClientExecute()
        {
            OnExecute();
        }


        /// <summary>
        /// Mode is stored as an index and categories as the raw string, matching the keys that
        /// DoProduceWithParams reads.
        /// </summary>
        public override TiltedEngine.SValue SerializeParameters()
        {
            SObject obj = new SObject();
            obj.Set("mod", ToggleElement.StateFromString((string)Parameters[0].Value, modifiers));
            obj.Set("cats", (string)Parameters[1].Value);

            return obj;
        }
    }


    public class ChangeUpgradesProducer : BaseScriptProducer
    {
        public override string Name { get { return "ChangeUpgrades"; } }


        public ChangeUpgradesProducer(Sprite sprite, Color color)
            : base(sprite, color)
        {
        }


        public override WorldObject DoProduce()
        {
            // A new node defaults to Set with no categories.
            return new ChangeUpgrades(this.icon, this.color, 0, "");
        }


        public override WorldObject DoProduceWithParams(TiltedEngine.SValue param, WorldLoader loader)
        {
            SObject paramObject = param.GetObject();
            return new ChangeUpgrades(this.icon, this.color, paramObject.Get("mod").GetInteger(), paramObject.Get("cats").GetString());
        }
    }
}
