/*
 * Runs the in-game HUD: LoadGUI builds the widget tree from hud.xml, caches the chat,
 * announce-text and per-player widgets, and fills in portraits, then each Update frame counts down
 * the chat, announce and refresh timers before calling UpdateHUD to copy player stats into the
 * widgets. Health, mana and combo bar widths change every frame, while slower text refreshes wait
 * on two timers reset to 300 ms and 100 ms. The boss bar shows only if SetBossHealth was called
 * since the previous UpdateHUD. ClippedSpriteWidget treats its loaded size as a maximum and clamps
 * resizes to it, and its producer is registered before loading so hud.xml can create those
 * widgets.
 */
using System;
using System.Linq;
using System.Drawing;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using TiltedEngine;
using TiltedEngine.Networking;
using ARPGGame.ActorBehaviors.Players;
using ARPGGame.GUI;
using ARPGGame.WorldItemBehaviors;

namespace ARPGGame.Menus
{
    /// <summary>
    /// This class implements the game HUD
    /// </summary>
    public class GameHUD : GameMenu
    {
        //The number of players
        int numPlrs;

        //The player group objects
        Widget plrGroup;

        //The potion sprites
        Sprite potEmpty, potImmor, potRejuv, potDamag;

        //Text for the text on screen for level announces
        TextWidget announceText;
        /// <summary>
        /// Remaining milliseconds before the matching text hides; Update fades it out over its last
        /// 500 ms, and the title and subtitle pairs below work the same way.
        /// </summary>
        int announceTextTime;

        TextWidget announceTextTitle;
        int announceTextTitleTime;

        TextWidget announceTextSubTitle;
        int announceTextSubTitleTime;

        //Other
        float bossHp;
        /// <summary>
        /// Set by SetBossHealth and cleared by UpdateHUD after one use, so the boss bar stays up
        /// only while callers keep setting it every frame.
        /// </summary>
        bool showBossHp;

        Widget chatField, chatInput;
        /// <summary>
        /// Milliseconds left before the chat field hides: 10000 after a new message, 1000 after the
        /// input closes, and held at 7500 while the input is open.
        /// </summary>
        int chatTimer;
        /// <summary>
        /// Count down in Update; when one reaches zero or below, UpdateHUD refreshes its texts and
        /// resets it, refreshTimer1 to 300 and refreshTimer2 to 100.
        /// </summary>
        int refreshTimer1, refreshTimer2;

        public override bool HideMouse
        {
            // The mouse is shown only while the game-over panel is visible.
            get { return !Document.GetWidget("game-over").Visible; }
        }

        public override bool PauseGame
        {
            get
            {
                // A networked game is never paused by this menu; otherwise it pauses when another
                // menu is open on top of the HUD.
                if (Network.Enabled) return false;

                return game.NumMenus() > 1;
            }
        }

        public GameHUD(GameBase gameBase, ResourceBank resBank) : base(gameBase, resBank)
        {

        }

        /// <summary>
        /// Sets the boss health of the HUD
        /// </summary>
        /// <param name="hp"></param>
        public void SetBossHealth(float hp)
        {
            bossHp = hp;
            showBossHp = true;
        }

        /// <summary>
        /// Loads the GUI
        /// </summary>
        /// <param name="loader"></param>
        /// <param name="resBank"></param>
        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            // hud.xml needs the clippedsprite producer before loading, and the check stops it from
            // being added a second time when LoadGUI runs again.
            if (!loader.HasProducer(typeof(ClippedSpriteWidgetProducer)))
            {
                loader.AddWidgetProducer(new ClippedSpriteWidgetProducer());
            }

            // Boss state starts with a full, hidden bar.
            bossHp = 1;
            showBossHp = false;

            //Load in the gui 
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/hud.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);

            //Get chat stuff
            chatField = Document.GetWidget("chat");

            // The chat widget is the first child of the "chat" field, and its callbacks let it
            // reset this menu's chat timer.
            var chat = (ChatWidget)chatField.Children[0];
            chat.DoHideInput = HideChatInput;
            chat.OnNewMessage = OnNewChatMessage;

            chatTimer = 5000;
            // The input sits two levels below the chat widget, and hiding it here also starts the
            // 1000 ms countdown that hides the whole field.
            chatInput = chat.Children[0].Children[0];
            HideChatInput();

            //Get the announce text
            announceText = (TextWidget)Document.GetWidget("announce-text");
            announceText.Visible = false;

            announceTextTitle = (TextWidget)Document.GetWidget("announce-text-title");
            announceTextTitle.Visible = false;

            announceTextSubTitle = (TextWidget)Document.GetWidget("announce-text-subtitle");
            announceTextSubTitle.Visible = false;


            //Get the number of players available and set the gui widget accordingly
            numPlrs = Math.Min(4, game.Players.Count);
            // Player count is capped at 4 to select a "players-N" group; with 6 players,
            // "players-4" is used and only the first four get panels.
            plrGroup = Document.GetWidget("players-" + numPlrs);
            plrGroup.Visible = true;

            //Load potion sprites
            potEmpty = resBank.GetSprite("menus/hud.xml:potion-empty");
            potImmor = resBank.GetSprite("menus/hud.xml:potion-immortality");
            potRejuv = resBank.GetSprite("menus/hud.xml:potion-rejuv");
            potDamag = resBank.GetSprite("menus/hud.xml:potion-damage");

            //Update the hud
            UpdateHUD();

            //Change portraits
            for (int i = 0; i < numPlrs; i++)
            {
                PlayerInfo info = game.Players[i];

                // Falls back to the southeast-facing sprite when the actor has no portrait, and
                // the scale is set on the object returned by Copy instead of on the resource
                // bank's sprite.
                var sprite = game.resources.GetSprite(info.ActorString + ":portrait");
                if (sprite == null) sprite = game.resources.GetSprite(info.ActorString + ":southeast");
                sprite = sprite.Copy();
                sprite.Scale = 1f;

                // The same portrait goes into both the combo and no-combo panels, so switching
                // combo mode keeps it.
                var plrWidget = plrGroup.GetWidget("player" + (i + 1));
                var comboHUD = plrWidget.GetWidget("combo");
                var noComboHUD = plrWidget.GetWidget("no-combo");

                ((SpriteWidget)comboHUD.GetWidget("portrait")).SetSprite(sprite);
                ((SpriteWidget)noComboHUD.GetWidget("portrait")).SetSprite(sprite);

            }
        }

        void OnNewChatMessage()
        {
            chatTimer = 10000;
        }

        void HideChatInput()
        {
            chatInput.Visible = false;
            chatTimer = 1000;
        }

        void ShowChatInput()
        {
            // Keyboard focus goes to the input's first child so typing goes to the chat box.
            chatTimer = 1000;
            chatField.Visible = true;
            chatInput.Visible = true;

            SetKeyboardFocus(chatInput.Children[0]);
        }

        /// <summary>
        /// Update the hud
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="updateControls"></param>
        public override void Update(int ms, bool updateControls)
        {
            // Check if the chat input is visible
            bool isChatVisible = chatInput.Visible;
            // Holds the timer at 7500 while typing; once the input closes, HideChatInput drops it
            // to 1000.
            if (isChatVisible) chatTimer = 7500;

            //Update
            base.Update(ms, updateControls);
            // Game controls freeze when this menu is told not to update controls or when the chat
            // input was open at the start of the frame.
            game.FreezeControls = !updateControls || isChatVisible;

            //Handle input if controls are enabled
            if (updateControls)
            {
                //Show minimap etc
                if (game.Controls.InfoPress)
                {
                    game.WorldDrawer.ShowMinimap = !game.WorldDrawer.ShowMinimap;
                }

                // The input must be hidden both when the frame began and after base.Update, so it
                // is not reopened in a frame that started with it open.
                if (game.Controls.ChatPress && !chatInput.Visible && !isChatVisible)
                {
                    ShowChatInput();
                }
            }

            //Update chat timer
            if (chatTimer > 0) chatTimer -= ms;
            // The timer stops decreasing at zero or below, and the field is shown only while it is
            // positive; at 16 ms frames, the 1000 ms after hiding lasts about 63 frames.
            chatField.Visible = chatTimer > 0;

            //Timer for refreshing the stuff
            refreshTimer1 -= ms;
            refreshTimer2 -= ms;

            //Update the HUD
            UpdateHUD();

            //Fake gui transition stuff
            if (announceTextTime > 0)
            {
                // For the last 500 ms, alpha equals 255 × remaining/500 while the RGB is kept, so
                // 250 ms left gives 127.
                announceTextTime -= ms;

                if (announceTextTime <= 0)
                {
                    announceText.Visible = false;
                }
                else if (announceTextTime <= 500)
                {
                    float fade = 255f * (announceTextTime / 500f);
                    announceText.Text.StringColor = Color.FromArgb((byte)fade, announceText.Text.StringColor);
                }
            }


            if (announceTextTitleTime > 0)
            {
                // Same countdown and fade as the general announce text.
                announceTextTitleTime -= ms;

                if (announceTextTitleTime <= 0)
                {
                    announceTextTitle.Visible = false;
                }
                else if (announceTextTitleTime <= 500)
                {
                    float fade = 255f * (announceTextTitleTime / 500f);
                    announceTextTitle.Text.StringColor = Color.FromArgb((byte)fade, announceTextTitle.Text.StringColor);
                }
            }


            if (announceTextSubTitleTime > 0)
            {
                // Same countdown and fade as the general announce text.
                announceTextSubTitleTime -= ms;

                if (announceTextSubTitleTime <= 0)
                {
                    announceTextSubTitle.Visible = false;
                }
                else if (announceTextSubTitleTime <= 500)
                {
                    float fade = 255f * (announceTextSubTitleTime / 500f);
                    announceTextSubTitle.Text.StringColor = Color.FromArgb((byte)fade, announceTextSubTitle.Text.StringColor);
                }
            }

        }

        void UpdateHUD()
        {
            // Leaves early before anything is drawn, and the refresh timers are not reset in that
            // case.
            if (game.Players == null) return;

            bool showHud = false;

            //Loop through each player and update the stats
            for (int i = 0; i < numPlrs; i++)
            {
                var plrInfo = game.Players[i];

                //Set showHud to true if we"re alive or have a live to respawn with, with the exception of loading screens
                if ((!plrInfo.Dead && !plrInfo.Disconnected) || plrInfo.LoadingLevel || plrInfo.Lives > 0)
                    showHud = true;

                var plrWidget = plrGroup.GetWidget("player" + (i + 1));
                var comboHUD = plrWidget.GetWidget("combo");
                var noComboHUD = plrWidget.GetWidget("no-combo");
                Widget hud; //The actual hud we use

                // Only one of the two panel variants is visible, and hud points to that one for
                // the rest of the loop.
                if (plrInfo.ComboEnabled)
                {
                    comboHUD.Visible = true;
                    noComboHUD.Visible = false;
                    hud = comboHUD;
                }
                else
                {
                    comboHUD.Visible = false;
                    noComboHUD.Visible = true;
                    hud = noComboHUD;
                }

                //Health and mana bars
                var hp = (ClippedSpriteWidget)hud.GetWidget("hp");
                var mana = (ClippedSpriteWidget)hud.GetWidget("mana");

                // Multiplying before dividing keeps integer precision: MaxWidth 100, Health 30,
                // MaxHealth 120 gives 3000/120 = 25, and SetWidth clamps to 0..MaxWidth.
                hp.SetWidth((hp.MaxWidth * plrInfo.Health) / plrInfo.MaxHealth);
                mana.SetWidth((mana.MaxWidth * plrInfo.Mana) / plrInfo.MaxMana);

                // Number texts refresh only every 100 ms, while the bars above update every frame.
                if (refreshTimer2 <= 0)
                {
                    ((TextWidget)hp.GetWidget("text")).SetText(plrInfo.Health.ToString());
                    ((TextWidget)mana.GetWidget("text")).SetText(plrInfo.Mana.ToString());
                }

                //Name
                if (refreshTimer1 <= 0)
                {
                    ((TextWidget)hud.GetWidget("name")).SetText(numPlrs > 1 ? plrInfo.Name : "");
                }


                if (plrInfo.ComboEnabled)
                {
                    //get the combocount
                    int cc = 0;

                    if (plrInfo.Actor != null)
                    {
                        // Local players carry a PlayerActorBehavior and remote ones a husk
                        // behaviour; both expose ComboCount, which stays 0 without an actor.
                        if (plrInfo.IsLocalPlayer)
                        {
                            cc = ((PlayerActorBehavior)plrInfo.Actor.Behaviour).ComboCount;
                        }
                        else
                        {
                            cc = ((PlayerActorHuskBehavior)plrInfo.Actor.Behaviour).ComboCount;
                        }
                    }

                    //Refresh the combo text
                    if (refreshTimer2 <= 0)
                        ((TextWidget)hud.GetWidget("combo-text")).SetText(GetComboText(cc));

                    ClippedSpriteWidget cThingy = (ClippedSpriteWidget)hud.GetWidget("cc");
                    // The bar is full at 10 hits: cc 5 gives half of MaxWidth, and cc 14 gives 1.4
                    // × MaxWidth, which is capped back to MaxWidth.
                    cThingy.SetWidth(Math.Min(cThingy.MaxWidth, (int)(cThingy.MaxWidth * (cc / 10f))));
                }

                //->money stuff
                Widget mon = plrWidget.GetWidget("money");
                // Money shows only while the minimap toggle is on.
                mon.Visible = game.WorldDrawer.ShowMinimap;

                if (refreshTimer2 <= 0)
                {
                    if (mon.Visible)
                        ((TextWidget)mon.GetWidget("money-txt")).SetText(plrInfo.Money.ToString());

                    //->potion stuff
                    SpriteWidget potion = (SpriteWidget)hud.GetWidget("potion");
                    // Any PotionType not listed leaves the current sprite unchanged.
                    switch (plrInfo.Potion)
                    {
                        case PotionType.Immortality:
                            potion.SetSprite(potImmor);
                            break;
                        case PotionType.Rejuvenation:
                            potion.SetSprite(potRejuv);
                            break;
                        case PotionType.Damage:
                            potion.SetSprite(potDamag);
                            break;
                        case PotionType.None:
                            //No potion
                            potion.SetSprite(potEmpty);
                            break;
                        default:
                            break;
                    }
                }
            }

            //Key amount
            if (refreshTimer1 <= 0)
            {
                // Fills keys-0 to keys-9 with player 0's key counts and stops at the first missing
                // widget.
                for (int i = 0; i < 10; i++)
                {
                    TextWidget key = (Document.GetWidget("keys-" + i) as TextWidget);

                    if (key == null)
                    {
                        break;
                    }
                    else
                    {
                        key.SetText(game.Players[0].GetKey(i).ToString());
                    }
                }

                // Lives show "Inf" under the infinite-lives modifier; otherwise player 0's count
                // is shown, capped at 99.
                if (GameBase.Instance.GameModifiers.InfiniteLives)
                {
                    ((TextWidget)Document.GetWidget("lives")).SetText("Inf");
                }
                else
                {
                    ((TextWidget)Document.GetWidget("lives")).SetText(Math.Min(99, game.Players[0].Lives).ToString());
                }
            }

            //Handle the boss hp bar
            if (showBossHp)
            {
                // The boss bar shrinks vertically, so bossHp 0.5 gives half of MaxHeight, and
                // clearing the flag hides it on the next call unless SetBossHealth runs again.
                Document.GetWidget("boss-hp").Visible = showBossHp;
                var hp = (ClippedSpriteWidget)Document.GetWidget("boss-hp").Children[0];
                hp.SetHeight((int)(hp.MaxHeight * bossHp));

                showBossHp = false;
            }
            else
            {
                Document.GetWidget("boss-hp").Visible = false;
            }


            //Boss hp
            bossHp = 1;

            //Show the game over screen
            Document.GetWidget("game-over").Visible = !showHud;

            //extra info
            var exInfo = Document.GetWidget("extra-info");
            // Act and level names, translated through LanguageManager, are refreshed every 300 ms
            // only while this panel is visible and a level is loaded.
            exInfo.Visible = game.WorldDrawer.ShowMinimap;

            if (exInfo.Visible)
            {
                if (refreshTimer1 <= 0 && game.lvlList.CurrentLevel != null)
                {
                    ((TextWidget)exInfo.GetWidget("act")).SetText(LanguageManager.Get(game.lvlList.CurrentLevel.ActName));
                    ((TextWidget)exInfo.GetWidget("level")).SetText(LanguageManager.Get(game.lvlList.CurrentLevel.Name));
                }
            }



            //Refresh timer 
            if (refreshTimer1 <= 0) refreshTimer1 = 300;
            if (refreshTimer2 <= 0) refreshTimer2 = 100;
        }

        public void AnnounceCombo(PlayerInfo playerInfo, int comboCount)
        {
            // Only combos of 10 or more are announced, for 2500 ms; playerInfo is not used.
            if (comboCount >= 10)
            {
                SetAnnounceText(GetComboText(comboCount), 2500, AnnounceTextType.SystemText);
            }
        }

        static string GetComboText(int cc)
        {
            if (cc < 10) return "";

            // Tiers: 10–20 use combo_str_1, 21–30 combo_str_2, 31–40 combo_str_3, and 41 or more
            // combo_str_4; cc 25 picks combo_str_2 with "count" set to "25".
            string str = cc > 40 ? "combo_str_4" : (cc > 30 ? "combo_str_3" : (cc > 20 ? "combo_str_2" : "combo_str_1"));
            return LanguageManager.Get(str, new[] { "count", cc.ToString() });
        }

        public override void Back()
        {
            // Backing out of the HUD opens the escape menu.
            game.SetMenu(MenuType.ESCAPE);
        }

        /// <summary>
        /// Sets the announce text
        /// </summary>
        /// <param name="text"></param>
        /// <param name="time"></param>
        public void SetAnnounceText(string text, int time, AnnounceTextType type)
        {
            // Each call replaces the text and restarts its timer, and alpha is set back to 255
            // because an earlier fade may have left it transparent.
            switch (type)
            {
                case AnnounceTextType.Title:
                    {
                        //Add it
                        announceTextTitle.Visible = true;
                        announceTextTitle.SetText(text);
                        announceTextTitle.Text.StringColor = Color.FromArgb(255, announceTextTitle.Text.StringColor);

                        announceTextTitleTime = time;
                    } break;

                case AnnounceTextType.SubTitle:
                    {
                        //Add it
                        announceTextSubTitle.Visible = true;
                        announceTextSubTitle.SetText(text);
                        announceTextSubTitle.Text.StringColor = Color.FromArgb(255, announceTextSubTitle.Text.StringColor);

                        announceTextSubTitleTime = time;
                    } break;

                case AnnounceTextType.Text:
                // Plain and system text share the same widget, so either one replaces the other.
                case AnnounceTextType.SystemText:
                    {
                        //Add it
                        announceText.Visible = true;
                        announceText.SetText(text);
                        announceText.Text.StringColor = Color.FromArgb(255, announceText.Text.StringColor);

                        announceTextTime = time;
                    } break;
            }
        }

        public override Action<Widget> GetFunction(string name)
        {
            switch (name)
            {
                case "quit":
                    // The only named action is "quit", which resets the game; any other name gets
                    // null.
                    return (w) => { game.ResetGame(true); };
            }

            return null;
        }
    }



    /// <summary>
    /// sprite widget that can be clipped
    /// </summary>
    public class ClippedSpriteWidget : SpriteWidget
    {
        /// <summary>
        /// Taken from the sprite's size at construction and used as the upper limit for SetWidth
        /// and SetHeight.
        /// </summary>
        public int MaxHeight { get; private set; }
        public int MaxWidth { get; private set; }

        public ClippedSpriteWidget(Sprite sprite)
            : base(sprite)
        {
            MaxWidth = Width;
            MaxHeight = Height;
        }

        public void SetWidth(int w)
        {
            // Clamps to 0..MaxWidth: with MaxWidth 100, 150 gives 100 and −5 gives 0.
            Width = Math.Max(Math.Min(w, MaxWidth), 0);
        }

        public void SetHeight(int h)
        {
            Height = Math.Max(Math.Min(h, MaxHeight), 0);
        }
    }

    /// <summary>
    /// Widget producer for clipped widgets
    /// </summary>
    public class ClippedSpriteWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            // The XML element name the GUI loader matches to this producer.
            get { return "clippedsprite"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, System.Xml.Linq.XElement ele)
        {
            // Needs an "image" attribute; without a sprite nothing is produced, and otherwise
            // Finalize runs on the new widget before it is returned.
            Sprite sprite = GetAttributeSprite(c, res, ele, "image", null);
            if (sprite == null) return null;
            ClippedSpriteWidget w = new ClippedSpriteWidget(sprite);

            Finalize(c, w, ele);
            return w;
        }
    }
}
