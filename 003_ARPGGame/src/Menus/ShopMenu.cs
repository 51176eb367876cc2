/*
 * Runs the shop screen, which lists up to seven upgrades at a time from the player's tweak data
 * and sells them at a discount that grows with collectables. RefreshSlots redraws the visible
 * window on load, whenever money changes, on scroll and after each purchase. It also clears focus,
 * so callers that need the description back refocus afterwards. GetFunction ties the GUI's named
 * buy, focus, scroll and close actions to these methods. When running as a client, purchases
 * change money and lives through the host.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ARPGGame.GUI;
using ARPGGame.ScriptNodes;
using OpenTK;
using TiltedEngine;
using System.Drawing;
using TiltedEngine.BitmapText;
using TiltedEngine.Networking;
using ARPGGame.WorldItemBehaviors;
using ARPGGame.ActorBehaviors;
using ARPGGame.ActorBehaviors.Players;
using TiltedEngine.WorldObjects;

namespace ARPGGame.Menus {
    public class ShopMenu : GameMenu {
        public ShopArea Shop { get; private set; }
        private ScrollWidget scrollWidget;
        private PlayerInfo plr;
        private string[] categories;
        private TextWidget descWidget;
        private int focusedSlot;
        /// <summary>
        /// The upgrades currently shown, one per visible slot, so slot numbers from GUI actions
        /// index it directly.
        /// </summary>
        private Upgrade[] upgrades;
        /// <summary>
        /// Money seen at the last refresh; Update compares against it to redraw when money changes
        /// from anywhere.
        /// </summary>
        private int lastMoney;

        public ShopMenu(GameBase gameBase, ResourceBank resBank, PlayerInfo player,
                        ShopArea shop)
            : base(gameBase, resBank) {
            this.plr = player;
            this.Shop = shop;
            if(shop != null) {
                this.categories = shop.GetCategories();
            }
            RefreshSlots();
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank) {
            Document = loader.LoadGUI(resBank.Context.LoadXML(@"menus/gui/shop.xml", new ErrorLogger()),
                                      game.Width / MenuScale, game.Height / MenuScale);
            descWidget = (TextWidget)Document.GetWidget("desc");
            scrollWidget = (ScrollWidget)Document.GetWidget("scroll");
            RefreshSlots();
        }

        public override void Update(int ms, bool updateControls) {
            if(lastMoney != plr.Money) {
                RefreshSlots();
            }
            base.Update(ms, updateControls);
        }

        public override void Back() {
            game.CloseMenu(MenuType.SHOP);
        }

        /// <summary>
        /// Each collectable cuts prices by 0.5%, compounded: with 20 collectables the factor is
        /// about 0.905, so a cost of 100 becomes (int)90.46 = 90.
        /// </summary>
        static float PriceMultiplier(PlayerInfo plr) {
            return (float)Math.Pow(0.995f, plr.Collectables);
        }

        /// <summary>
        /// An upgrade is disabled when the player cannot afford it, when rejuvenation would be
        /// bought at full health and mana, or when a potion would be bought while one is already
        /// held.
        /// </summary>
        private bool UpgradeEnabled(Upgrade u) {
            if((int)(u.Cost * PriceMultiplier(plr)) > plr.Money) {
                return false;
            }
            switch(u.ID) {
            case "rejuv":
                if(plr.Health == plr.MaxHealth && plr.Mana == plr.MaxMana) {
                    return false;
                }
                break;
            case "pot-dmg":
            case "pot-rejuv":
            case "pot-invul":
                if(plr.Potion != PotionType.None) {
                    return false;
                }
                break;
            }
            return true;
        }

        private void RefreshSlots() {
            if(plr != null) {
                lastMoney = plr.Money;
            }
            int slot = 0;

            if(plr != null) {
                var avUpgrades = plr.TweakData.GetAvailableUpgrades(categories);
                // The GUI has at most seven slots, slot0 to slot6, while the scroll widget
                // receives the full count.
                upgrades = new Upgrade[Math.Min(7, avUpgrades.Count)];
                scrollWidget.NumItems = avUpgrades.Count;

                Sprite button = game.resources.GetSprite("menus/menus.xml:shop-entry");
                Sprite focus = game.resources.GetSprite("menus/menus.xml:shop-entry-focus");
                Sprite disabled = game.resources.GetSprite("menus/menus.xml:shop-entry-disabled");
                Sprite disabledfocus = game.resources.GetSprite("menus/menus.xml:shop-entry-disabled-focus");

                for(; slot < upgrades.Length; slot++) {
                    // The scroll position offsets the window into the full list, so at position 3,
                    // slot 0 shows upgrade 3.
                    upgrades[slot] = avUpgrades[slot + scrollWidget.ScrollPosition];

                    Widget buyWid = Document.GetWidget("slot" + slot);
                    buyWid.Visible = true;

                    // Replacements are flat key and value pairs that LanguageManager substitutes
                    // into the name.
                    List<string> replacements = new List<string>();
                    foreach(var v in upgrades[slot].Data) {
                        replacements.Add(v.Key);
                        replacements.Add(v.Value.GetRawValue() + "");
                    }
                    var name = (TextWidget)buyWid.GetWidget("name");
                    name.SetText(LanguageManager.Get(upgrades[slot].Name, replacements.ToArray()));

                    bool enabled = UpgradeEnabled(upgrades[slot]);
                    if(enabled) {
                        ((ButtonWidget)buyWid.GetWidget("button")).SetSprites(button, focus, focus, disabled);
                    } else {
                        ((ButtonWidget)buyWid.GetWidget("button")).SetSprites(disabled, disabledfocus, disabledfocus, disabled);
                    }

                    int price = (int)(upgrades[slot].Cost * PriceMultiplier(plr));
                    var priceWidget = (TextWidget)buyWid.GetWidget("cost");
                    priceWidget.SetText(price + "");
                    // The price turns red when the player cannot afford it.
                    priceWidget.Text.StringColor = (price > plr.Money) ? Color.Red : Color.White;
                }

                // The collectables label on the next lines shows the discount as a negative
                // percent: 20 collectables give (1 - 0.905) * -100, printed as -9.5%.
                var moneyWid = (TextWidget)Document.GetWidget("money");
                moneyWid.SetText(plr.Money + "");
                ((TextWidget)Document.GetWidget("collectables")).SetText(plr.Collectables + " = " + ((1 - PriceMultiplier(plr))*-100).ToString(@"0.0", CultureInfo.InvariantCulture) + "%");
            }

            // Hides every slot past the shown upgrades, including all seven when there is no
            // player.
            for(; slot < 7; slot++) {
                Widget buyWid = Document.GetWidget("slot" + slot);
                buyWid.Visible = false;
            }
            // Focus is reset because slot contents may have changed; Buy and the scroll action
            // refocus afterwards.
            focusedSlot = -1;
            descWidget.SetText("");
        }

        void Buy(int slot) {
            if(slot >= upgrades.Length) {
                return;
            }
            if(!UpgradeEnabled(upgrades[slot])) {
                return;
            }
            int price = (int)(upgrades[slot].Cost * PriceMultiplier(plr));
            // Money is deducted locally first, and a client also sends the change to the host.
            plr.Money -= price;
            if(Network.IsClient) {
                Network.SendToHost("ChangeMoney", -price);
            }

            var upgrade = upgrades[slot].ID;
            switch(upgrade) {
            case "life":
                // Lives are changed directly only when not a client; a client asks the host
                // instead.
                if(!Network.IsClient) {
                    plr.Lives++;
                } else {
                    Network.SendToHost("ChangeNumLives", 1);
                }
                break;
            case "rejuv":
                plr.ChangeHealth(plr.MaxHealth);
                plr.Mana = plr.MaxMana;
                break;
            case "pot-dmg":
                plr.Potion = PotionType.Damage;
                break;
            case "pot-rejuv":
                plr.Potion = PotionType.Rejuvenation;
                break;
            case "pot-invul":
                plr.Potion = PotionType.Immortality;
                break;
            default:
                // Any other ID is a stat upgrade: it is activated, the full active set is
                // broadcast, and the player's behaviour reloads its tweak data.
                plr.TweakData.ActivateUpgrade(upgrade);
                Network.SendToAll("SetPlayerUpgrades", plr.TweakData.SaveActiveUpgrades());
                ((PlayerActorBehavior)plr.Actor.Behaviour).RefreshTweakData(game.resources);
                break;
            }

            RefreshSlots();
            // Refocusing keeps the bought slot's description visible after the refresh has cleared
            // it.
            Focus(slot, true);
        }

        private void Focus(int slot, bool focus) {
            if(focus && slot < upgrades.Length) {
                focusedSlot = slot;
                List<string> repl = new List<string>();
                foreach(var entry in upgrades[slot].Data) {
                    var next = entry.Value;
                    repl.Add(entry.Key);
                    // Floats use the invariant culture, so the decimal separator does not vary
                    // with the system locale.
                    if(next.Type == SValueType.Float) {
                        repl.Add(next.GetFloat().ToString(CultureInfo.InvariantCulture));
                    } else {
                        repl.Add(next.GetRawValue() + "");
                    }

                    // When the player already has this key, curr-key adds the current value so the
                    // description can show the old value beside the new one.
                    next = plr.TweakData.Get(entry.Key);
                    if(next.Type != SValueType.Null) {
                        repl.Add("curr-" + entry.Key);
                        if(next.Type == SValueType.Float) {
                            repl.Add(next.GetFloat().ToString(CultureInfo.InvariantCulture));
                        } else {
                            repl.Add(next.GetRawValue() + "");
                        }
                    }
                }

                var desc = LanguageManager.Get(upgrades[slot].Description, repl.ToArray());
                descWidget.SetText(desc);
            } else {
                // Only the focused slot clears the description, so a late lost-focus call from
                // another slot leaves the new description alone.
                if(focusedSlot == slot) {
                    focusedSlot = -1;
                    descWidget.SetText("");
                }
            }
        }

        public override Action<Widget> GetFunction(string name) {
            switch(name) {
            case "close":
                return a => Back();
            case "buy0":
                return a => Buy(0);
            case "buy1":
                return a => Buy(1);
            case "buy2":
                return a => Buy(2);
            case "buy3":
                return a => Buy(3);
            case "buy4":
                return a => Buy(4);
            case "buy5":
                return a => Buy(5);
            case "buy6":
                return a => Buy(6);
            case "focus0":
                return w => Focus(0, w.HasFocus);
            case "focus1":
                return w => Focus(1, w.HasFocus);
            case "focus2":
                return w => Focus(2, w.HasFocus);
            case "focus3":
                return w => Focus(3, w.HasFocus);
            case "focus4":
                return w => Focus(4, w.HasFocus);
            case "focus5":
                return w => Focus(5, w.HasFocus);
            case "focus6":
                return w => Focus(6, w.HasFocus);
            case "scroll":
                return a => {
                    // RefreshSlots resets focusedSlot, so the value is saved first and restored
                    // after the new window is drawn.
                    int foc = focusedSlot;
                    RefreshSlots();
                    if(foc != -1) {
                        Focus(foc, true);
                    }
                };
            default:
                return null;
            }
        }
    }
}
