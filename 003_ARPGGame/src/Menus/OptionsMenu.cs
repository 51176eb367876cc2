/*
 * Runs the options menu. LoadGUI loads the options GUI document, copies the current render,
 * window, sound and control settings into its widgets, and then shows one sub-panel. Buttons and
 * widgets reach this class through GetFunction, which maps a widget's function name, sometimes
 * with space-separated arguments, to a callback. The callback either applies a setting right away
 * or changes oState and calls RefreshState to swap the visible panel. Back steps up the panel
 * hierarchy and saves every setting to XML each time it runs. Rebinding is a two-step flow:
 * "rebind N" picks a binding, "bind Action" picks an action, and Update polls that binding each
 * frame until RebindAction returns true.
 */
using System;
using System.Linq;


using System.Windows.Forms;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;

using System.Xml.Linq;
using System.IO;

using ARPGGame.GUI;

using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;

namespace ARPGGame.Menus
{
    /// <summary>
    /// The Options menu GUI presentation and logic
    /// </summary>
    public class OptionsMenu : GameMenu
    {
        /// <summary>
        /// Sets which sub-panel RefreshState shows and which parent Back returns to. It starts at
        /// Main and keeps its value between calls, so a later LoadGUI shows whatever panel was last
        /// active.
        /// </summary>
        OptionsState oState = OptionsState.Main;

        /// <summary>
        /// Disabled only while in the Rebind state. RefreshState re-enables it every time it runs.
        /// </summary>
        Widget mainPanel;

        /// <summary>
        /// There is one container per menu state. RefreshState hides all of them and then makes
        /// only the one for oState visible.
        /// </summary>
        Widget stateMain;
        Widget stateGame;
        Widget stateGraphics;
        Widget statePostProcess;
        Widget stateSound;
        Widget stateControls;
        Widget stateResolution;
        
        /// <summary>
        /// The keyboard, joystick and binding widgets below are looked up inside this container,
        /// not the document root. Their ids only need to be unique within it.
        /// </summary>
        Widget stateRebind;
        Widget stateRebindKeyboard;
        Widget stateRebindJoystick;
        Widget stateBind;

        /// <summary>
        /// Set by the "rebind" callback. It must be set before the Rebind or Bind states are
        /// entered, because RefreshState, Update and the "8dirs" callback all read it.
        /// </summary>
        IPlayerControlBinding controlToRebind;
        /// <summary>
        /// Set by the "bind" callback just before the state changes to Bind. Update passes it to
        /// RebindAction on each frame while in that state.
        /// </summary>
        ControllerAction actionToBind;

        /// <summary>
        /// Only passes its arguments to GameMenu. The widgets are not available until LoadGUI has
        /// run.
        /// </summary>
        public OptionsMenu(GameBase gameBase, ResourceBank resBank)
            : base(gameBase, resBank) { }

        /// <summary>
        /// Loads the menu GUI and initializes it with current settings.
        /// </summary>
        public override void LoadGUI(GUILoader loader, ResourceBank resBank)
        {
            // The GUI is laid out for the window size divided by MenuScale, so it shrinks in
            // proportion to that scale.
            this.Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/options.xml",
                new ErrorLogger()), this.game.Width / MenuScale, this.game.Height / MenuScale);

            // The widget ids here must match those in options.xml. RefreshState sets Visible on
            // each of these fields without a null check.
            this.mainPanel = this.Document.GetWidget("panel");

            this.stateMain = this.Document.GetWidget("options");
            this.stateGame = this.Document.GetWidget("game");
            this.stateGraphics = this.Document.GetWidget("graphics");
            this.statePostProcess = this.Document.GetWidget("post-process");
            this.stateSound = this.Document.GetWidget("sound");
            this.stateControls = this.Document.GetWidget("controls");
            this.stateResolution = this.Document.GetWidget("resolution");

            this.stateRebind = this.Document.GetWidget("rebind");
            // Looked up under stateRebind, so these ids belong to the rebind container's subtree.
            this.stateRebindKeyboard = stateRebind.GetWidget("keyboard");
            this.stateRebindJoystick = stateRebind.GetWidget("joystick");
            this.stateBind = stateRebind.GetWidget("binding");

            // Each setting widget in the document is a wrapper, and the actual control is its
            // first child, hence the Children[0] casts. The name button is visible only when
            // SteamManager has no username and networking is off. The shadows box is checked only
            // when ShadowQuality is 2, matching the "sshadows" callback, which writes 2 for
            // checked and 1 for unchecked. The resolution button is disabled in fullscreen, but
            // only here, so toggling fullscreen does not update it until LoadGUI runs again. The
            // control0 to control3 labels show binding names for players 0 to 3.
            RenderSettings rSettings = GameBase.Instance.WorldDrawer.RenderSettings;
            ((ButtonWidget)this.Document.GetWidget("nameBtn").Children[0]).Visible = SteamManager.GetUsername() == null && !Network.Enabled;
            ((CheckboxWidget)this.Document.GetWidget("sshadows").Children[0]).Checked = rSettings.ShadowQuality == 2;
            ((CheckboxWidget)this.Document.GetWidget("lighting").Children[0]).Checked = rSettings.Lighting;
            ((CheckboxWidget)this.Document.GetWidget("glow").Children[0]).Checked = rSettings.Glow;
            ((CheckboxWidget)this.Document.GetWidget("aocclude").Children[0]).Checked = rSettings.AmbientOcclusion;
            ((CheckboxWidget)this.Document.GetWidget("tborders").Children[0]).Checked = rSettings.TileBorders;
            ((CheckboxWidget)this.Document.GetWidget("pkuptxts").Children[0]).Checked = rSettings.PickupTexts;
            ((CheckboxWidget)this.Document.GetWidget("dmgtxts").Children[0]).Checked = rSettings.DamageTexts;
            ((CheckboxWidget)this.Document.GetWidget("postphos").Children[0]).Checked = rSettings.PostPhosphor;
            ((CheckboxWidget)this.Document.GetWidget("postcurve").Children[0]).Checked = rSettings.PostCurvature;
            ((SliderWidget)this.Document.GetWidget("postcurveamnt").Children[0]).Value = rSettings.PostCurvatureAmount;
            ((CheckboxWidget)this.Document.GetWidget("postbloom").Children[0]).Checked = rSettings.PostBloom;

            ((CheckboxWidget)this.Document.GetWidget("fullscreen").Children[0]).Checked = ARPGGame.Instance.WindowState == WindowState.Fullscreen;
            ((TextWidget)this.Document.GetWidget("resolutionBtn").Children[0].Children[0]).SetText(ARPGGame.Instance.Width+"x"+ARPGGame.Instance.Height);
            ((ButtonWidget)this.Document.GetWidget("resolutionBtn").Children[0]).Enabled = 
                ARPGGame.Instance.WindowState != WindowState.Fullscreen;

            ((SliderWidget)this.Document.GetWidget("global-volume").Children[0]).Value = SoundEngine.GlobalVolume;
            ((SliderWidget)this.Document.GetWidget("music-volume").Children[0]).Value = SoundEngine.MusicVolume;
            ((SliderWidget)this.Document.GetWidget("sound-volume").Children[0]).Value = SoundEngine.SFXVolume;
            ((CheckboxWidget)this.Document.GetWidget("vsync").Children[0]).Checked = ARPGGame.Instance.VSync == VSyncMode.On;

            ((SliderWidget)this.Document.GetWidget("minimap-opacity").Children[0]).Value = GameBase.Instance.WorldDrawer.MinimapOpacity;
            ((CheckboxWidget)this.Document.GetWidget("hidemouse").Children[0]).Checked = ARPGGame.Instance.HideCursor;

            ((TextWidget)this.Document.GetWidget("control0").Children[0].Children[0]).SetText(
                LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[0].Binding.Name));
            ((TextWidget)this.Document.GetWidget("control1").Children[0].Children[0]).SetText(
                LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[1].Binding.Name));
            ((TextWidget)this.Document.GetWidget("control2").Children[0].Children[0]).SetText(
                LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[2].Binding.Name));
            ((TextWidget)this.Document.GetWidget("control3").Children[0].Children[0]).SetText(
                LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[3].Binding.Name));
                
            // Applies the current oState once the widget fields are assigned. Calling it before
            // the lookups above would dereference null fields.
            RefreshState();
        }

        public override void Update(int ms, bool updateControls)
        {
            // The base update runs first. The rebind check below relies on && short-circuiting, so
            // RebindAction is called only when controls are updating and the menu is in the Bind
            // state. It is called once per frame until it returns true.
            base.Update(ms, updateControls);

            //Check if our controls are being rebound
            if (updateControls && oState == OptionsState.Bind && controlToRebind.RebindAction(actionToBind))
            {
                // Once an action is bound, the controls are refreshed and the UI reloaded. Back
                // then saves the config, including the new binding, and moves from Bind back to
                // Rebind. RefreshState there rewrites the key labels from the changed binding.
                ARPGGame.Instance.RefreshControls();
                GameBase.Instance.ReloadUI();
                this.Back();
            }
        }

        /// <summary>
        /// Go back or close the menu.
        /// </summary>
        public override void Back()
        {
            // Runs on every Back step, not only when the menu closes, so going from a sub-panel up
            // to its parent also writes config.xml.
            SaveOptions();

            //Go back depending on the state
            switch (oState)
            {
                // Leaving Bind without a completed bind goes through here too. Nothing is rebound,
                // and the action list for the same binding is shown again.
                case OptionsState.Bind:
                {
                    //Go back to the rebind menu
                    oState = OptionsState.Rebind;
                    RefreshState();
                    break;
                }
                // controlToRebind keeps its value after this, but it is only used again after a
                // new "rebind" callback sets it.
                case OptionsState.Rebind:
                {
                    //Go back to the controls menu
                    oState = OptionsState.Controls;
                    RefreshState();
                    break;
                }
                // Resolution and PostProcess are both opened from the graphics panel, so Back
                // returns them there rather than to Main.
                case OptionsState.Resolution:
                {
                    //Go back to graphics
                    oState = OptionsState.Graphics;
                    RefreshState();
                    break;
                }
                case OptionsState.PostProcess:
                {
                    //Go back to graphics
                    oState = OptionsState.Graphics;
                    RefreshState();
                    break;
                }
                // Covers Main and any state without its own case above, which includes Game,
                // Graphics, Sound and Controls. For example, from Bind the path is Bind to Rebind
                // to Controls to Main, and a fourth Back closes the menu.
                default:
                {
                    //Go back to the options menu
                    if (oState != OptionsState.Main)
                    {
                        // The break inside the if skips CloseMenu, so only a Back pressed while
                        // already on Main closes the menu.
                        oState = OptionsState.Main;
                        RefreshState();
                        break;
                    }

                    //Close the menu
                    game.CloseMenu(MenuType.OPTIONS);
                    break;
                }
            }
        }

        /// <summary>
        /// Resets the panel first, then hides every state container, then shows the ones that
        /// belong to oState. Hiding first means a panel from the previous state never stays
        /// visible.
        /// </summary>
        private void RefreshState()
        {
            // Reset here because only the Rebind case disables the panel. Leaving Rebind for
            // Controls or Bind leaves it enabled.
            this.mainPanel.Enabled = true;

            //Hide everything
            stateMain.Visible = false;
            stateGame.Visible = false;
            stateGraphics.Visible = false;
            statePostProcess.Visible = false;
            stateSound.Visible = false;
            stateControls.Visible = false;
            stateResolution.Visible = false;

            stateRebind.Visible = false;
            stateRebindKeyboard.Visible = false;
            stateRebindJoystick.Visible = false;
            stateBind.Visible = false;

            //Display the current state
            switch (this.oState)
            {
                // Any state not listed below leaves every container hidden.
                default:
                {
                    return;
                }
                case OptionsState.Main:
                {
                    stateMain.Visible = true;
                    return;
                }
                case OptionsState.Game:
                {
                    stateGame.Visible = true;
                    return;
                }
                case OptionsState.Graphics:
                {
                    stateGraphics.Visible = true;
                    return;
                }
                case OptionsState.PostProcess:
                {
                    statePostProcess.Visible = true;
                    return;
                }
                case OptionsState.Sound:
                {
                    stateSound.Visible = true;
                    return;
                }
                case OptionsState.Controls:
                {
                    stateControls.Visible = true;
                    return;
                }
                case OptionsState.Resolution:
                {
                    stateResolution.Visible = true;
                    return;
                }
                case OptionsState.Rebind:
                {
                    // The panel is disabled only while the action list is open. The Bind case does
                    // not disable it.
                    mainPanel.Enabled = false;
                    stateRebind.Visible = true;

                    //Sniff out whether it is a keyboard or a joystick binding
                    if (controlToRebind is PlayerKeyboardControlBinding)
                    {
                        //Keyboard binding
                        stateRebindKeyboard.Visible = true;
                        // Walks every ControllerAction value and finds a row widget with the same
                        // name as the enum value. Actions with no row in the GUI are skipped, and
                        // each row's "key" text is set to the key's name.
                        foreach (var s in Enum.GetValues(typeof(ControllerAction)))
                        {
                            var a = (ControllerAction)s;
                            var w = stateRebindKeyboard.GetWidget(a.ToString());
                            if (w != null)
                            {
                                ((TextWidget)w.GetWidget("key")).SetText(((PlayerKeyboardControlBinding)controlToRebind).ActionToKey(a).ToString());
                            }
                        }
                    }
                    else
                    {
                        //Joystick binding
                        stateRebindJoystick.Visible = true;
                        ((CheckboxWidget)stateRebindJoystick.GetWidget("8dirs").Children[0]).Checked =
                            ((PlayerJoystickControlBinding)controlToRebind).RestrictDirections > 0;
                        
                        // The 8dirs box is checked for any RestrictDirections greater than zero.
                        // The "8dirs" callback only writes 8 or 0. Each row shows "Button " plus
                        // the mapped button, so a button value of 3 reads "Button 3".
                        foreach (var s in Enum.GetValues(typeof(ControllerAction)))
                        {
                            var a = (ControllerAction)s;
                            var w = stateRebindJoystick.GetWidget(a.ToString());
                            if (w != null)
                            {
                                ((TextWidget)w.GetWidget("key")).SetText("Button " + 
                                    ((PlayerJoystickControlBinding)controlToRebind).ActionToButton(a));
                            }
                        }
                    }

                    break;
                }
                case OptionsState.Bind:
                {
                    // Bind shows the rebind container and its binding child but neither action
                    // list, so only the binding prompt is visible while Update waits for input.
                    stateRebind.Visible = true;
                    stateBind.Visible = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Saves all options settings.
        /// </summary>
        public static void SaveOptions()
        {
            //Get some render settings
            RenderSettings rSettings = GameBase.Instance.WorldDrawer.RenderSettings;

            //Create an XML file
            XDocument xDoc = new XDocument();
            // Static because it reads only the game singletons, not this menu's widgets. Each call
            // rebuilds the whole document from current values and overwrites the file. The layout
            // is Options, containing Game, Graphics (with Resolution and PostProcess nested
            // inside), Sound and Controls.
            XElement root = new XElement("Options");

            //Game settings
            XElement gameElem = new XElement("Game");
                gameElem.Add(new XElement("HideCursor", ARPGGame.Instance.HideCursor));
                gameElem.Add(new XElement("MinimapOpacity", GameBase.Instance.WorldDrawer.MinimapOpacity));
                // Persisted alongside the game settings even though no widget in this menu edits
                // the master server.
                gameElem.Add(new XElement("MasterServer", MasterServerCommunicator.masterServer));

                gameElem.Add(new XElement("PickupTexts", rSettings.PickupTexts));
                gameElem.Add(new XElement("DamageTexts", rSettings.DamageTexts));

                // When there is no username the element is left out entirely rather than written
                // empty.
                if (ARPGGame.Instance.Username != null)
                {
                    gameElem.Add(new XElement("Username", ARPGGame.Instance.Username));
                }
            root.Add(gameElem);

            //Graphics settings
            XElement graphicsElem = new XElement("Graphics");
                graphicsElem.Add(new XElement("AmbientOcclusion", rSettings.AmbientOcclusion));
                graphicsElem.Add(new XElement("Glow", rSettings.Glow));
                graphicsElem.Add(new XElement("Lighting", rSettings.Lighting));
                // Written as the raw number. This menu only ever sets 1 or 2.
                graphicsElem.Add(new XElement("ShadowQuality", rSettings.ShadowQuality));
                graphicsElem.Add(new XElement("TileBorders", rSettings.TileBorders));
                // Stored as a boolean, true only when VSync is exactly On.
                graphicsElem.Add(new XElement("VSync", ARPGGame.Instance.VSync == VSyncMode.On));

                XElement resolutionElem = new XElement("Resolution");
                resolutionElem.Add(new XElement("Width", ARPGGame.Instance.Width));
                resolutionElem.Add(new XElement("Height", ARPGGame.Instance.Height));
                // The saved width and height are the current window size, whether the window is
                // fullscreen or not.
                resolutionElem.Add(new XElement("Fullscreen", ARPGGame.Instance.WindowState == WindowState.Fullscreen));
                graphicsElem.Add(resolutionElem);

                XElement postProcessElem = new XElement("PostProcess");
                postProcessElem.Add(new XElement("Phosphor", rSettings.PostPhosphor));
                postProcessElem.Add(new XElement("Curvature", rSettings.PostCurvature));
                // The slider's value is written as it stands, alongside the curvature on/off flag.
                postProcessElem.Add(new XElement("CurvatureAmount", rSettings.PostCurvatureAmount));
                postProcessElem.Add(new XElement("Bloom", rSettings.PostBloom));
                graphicsElem.Add(postProcessElem);
            root.Add(graphicsElem);

            //Sound settings
            XElement soundElem = new XElement("Sound");
                soundElem.Add(new XElement("GlobalVolume", SoundEngine.GlobalVolume));
                soundElem.Add(new XElement("MusicVolume", SoundEngine.MusicVolume));
                soundElem.Add(new XElement("SFXVolume", SoundEngine.SFXVolume));
            root.Add(soundElem);

            //Control settings
            XElement controlsElem = new XElement("Controls");

            // Exactly four players, at indices 0 to 3, are saved. These are the same indices the
            // control0 to control3 labels and the "control" and "rebind" arguments use.
            for (int i = 0; i < 4; i++)
            {
                XElement playerElem;

                // Any binding that is not a keyboard binding is treated as a joystick binding.
                if (ARPGGame.Instance.ControlBindings[i] is PlayerKeyboardControlBinding)
                {
                    var keyboard = (PlayerKeyboardControlBinding)ARPGGame.Instance.ControlBindings[i];

                    //Keyboard
                    playerElem = new XElement("Keyboard");
                    foreach (var action in Enum.GetValues(typeof(ControllerAction)))
                    {
                        // Each element is named after the enum value and holds the key's name as
                        // text, the same text the rebind list shows.
                        playerElem.Add(new XElement(action.ToString(),
                            keyboard.ActionToKey((ControllerAction)action).ToString()));
                    }
                }
                else
                {
                    var joystick = (PlayerJoystickControlBinding)ARPGGame.Instance.ControlBindings[i];

                    //Joystick
                    playerElem = new XElement("Joystick");
                    // Written before the button list, with 8 for restricted and 0 for unrestricted
                    // when set through this menu.
                    playerElem.Add(new XElement("RestrictDirections", joystick.RestrictDirections));

                    foreach (var action in Enum.GetValues(typeof(ControllerAction)))
                    {
                        var cAction = (ControllerAction)action;
                        switch (cAction)
                        {
                            //Not processing these since they share axis with left/right/up/down
                            case ControllerAction.Up:
                            // Because of this skip, joystick entries have no elements for the four
                            // directions, unlike keyboard entries, which list every action.
                            case ControllerAction.Down:
                            case ControllerAction.Left:
                            case ControllerAction.Right:
                            {
                                break;
                            }
                            default:
                            {
                                playerElem.Add(new XElement(action.ToString(),
                                    joystick.ActionToButton((ControllerAction)action).ToString()));
                                break;
                            }
                        }
                    }
                }

                // Player numbers in the file start at 1. Index 0, for example, is written as
                // Player1, wrapping a Keyboard or Joystick element.
                controlsElem.Add(new XElement("Player" + (i + 1), playerElem));
            }
            root.Add(controlsElem);

            //Write it to the disk
            xDoc.Add(root);

            // The path is relative to the process's working directory. IO and access failures are
            // swallowed, so a failed save leaves the previous file untouched and gives no error.
            try
            {
                xDoc.Save("../config.xml");
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        
        /// <summary>
        /// Gets a function for the specific name.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <returns>A function, or null.</returns>
        public override Action<Widget> GetFunction(string name)
        {
            //Make sure it's not empty
            if (name != null)
            {
                //Sniff out whether any parameters where given with the function
                string[] arr = name.Split(' ');

                // The first word selects the function and any further words are arguments, for
                // example "res 1280 720" or "rebind 2". The lambdas capture arr and parse it only
                // when the widget fires, so a malformed argument throws at click time, not at
                // lookup. Names with no match here fall through to the second switch on the whole
                // name, and a null name skips this block.
                switch (arr[0])
                {
                    case "res":
                    {
                        return a =>
                        {
                            // For "res 1280 720", width is 1280 and height 720, and these set the
                            // client area size.
                            int width = int.Parse(arr[1]);
                            int height = int.Parse(arr[2]);

                            ARPGGame.Instance.ClientSize = new System.Drawing.Size(width, height);
                            // After resizing, a negative window position is clamped to 0, so the
                            // window's top-left corner stays at non-negative coordinates.
                            ARPGGame.Instance.X = Math.Max(0, ARPGGame.Instance.X);
                            ARPGGame.Instance.Y = Math.Max(0, ARPGGame.Instance.Y);
                        };
                    }
                    case "control":
                    {
                        return a =>
                        {
                            // A zero-based index into ControlBindings, the same numbering
                            // SaveOptions and the "rebind" function use.
                            int playerNr = int.Parse(arr[1]);

                            IPlayerControlBinding newBinding;
                            // Toggles the player's input type: a keyboard binding is replaced with
                            // a new joystick binding, and anything else with a new keyboard
                            // binding. The old binding object is not reused.
                            if (ARPGGame.Instance.ControlBindings[playerNr] is PlayerKeyboardControlBinding)
                                newBinding = new PlayerJoystickControlBinding();
                            else newBinding = new PlayerKeyboardControlBinding();

                            ARPGGame.Instance.ControlBindings[playerNr] = newBinding;
                            ARPGGame.Instance.RefreshControls();

                            // The binding list changes before RefreshControls and ReloadUI run, so
                            // both see the new input type.
                            GameBase.Instance.ReloadUI();
                        };
                    }
                    case "rebind":
                    {
                        return a =>
                        {
                            int playerNr = int.Parse(arr[1]);
                            // Remembers which player's binding the following "bind" and "8dirs"
                            // functions and Update act on.
                            controlToRebind = ARPGGame.Instance.ControlBindings[playerNr];
                                
                            oState = OptionsState.Rebind;
                            RefreshState();
                        };
                    }
                    case "bind":
                    {
                        return a =>
                        {
                            // Enum.Parse matches the exact enum name and throws when the argument
                            // is not a ControllerAction name.
                            actionToBind = (ControllerAction)Enum.Parse(typeof(ControllerAction), arr[1]);

                            oState = OptionsState.Bind;
                            RefreshState();
                        };
                    }
                }
            }

            
            // Handles names without arguments. A null name matches no case and reaches the final
            // return.
            switch (name)
            {
                //Graphics callbacks
                case "sshadows":
                {
                    return w =>
                    {
                        // Each render callback reads the current RenderSettings, changes one field
                        // from the widget and hands the result back through SetRenderSetting.
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        // Checked means quality 2 and unchecked means 1, the inverse of LoadGUI's
                        // ShadowQuality == 2 check.
                        settings.ShadowQuality = ((CheckboxWidget)w).Checked ? 2 : 1;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "lighting":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.Lighting = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "glow":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.Glow = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "aocclude":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.AmbientOcclusion = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "tborders":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.TileBorders = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "pkuptxts":
                {
                    return w =>
                        {
                            RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                            settings.PickupTexts = ((CheckboxWidget)w).Checked;
                            GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                        };
                }
                case "dmgtxts":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.DamageTexts = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "postphos":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.PostPhosphor = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "postcurve":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.PostCurvature = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "postcurveamnt":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.PostCurvatureAmount = ((SliderWidget)w).Value;
                        // The only render callback that passes a second argument, true, to
                        // SetRenderSetting.
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings, true);
                    };
                }
                case "postbloom":
                {
                    return w =>
                    {
                        RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
                        settings.PostBloom = ((CheckboxWidget)w).Checked;
                        GameBase.Instance.WorldDrawer.SetRenderSetting(settings);
                    };
                }
                case "fullscreen":
                {
                    return w => 
                    {
                        // Only switches between Fullscreen and Normal, so any other earlier window
                        // state is replaced by Normal when unchecked.
                        ARPGGame.Instance.WindowState = ((CheckboxWidget)w).Checked ? WindowState.Fullscreen : WindowState.Normal;
                        GameBase.Instance.ReloadUI();
                    };
                }
                case "vsync":
                {
                    return w =>
                    {
                        ARPGGame.Instance.VSync = ((CheckboxWidget)w).Checked ? VSyncMode.On : VSyncMode.Off;
                    };
                }


                //Navigation callbacks
                case "game":
                {
                    // Navigation callbacks only set the state and redraw. They do not save, unlike
                    // Back.
                    return a => { oState = OptionsState.Game; RefreshState(); };
                }
                case "graphics":
                {
                    return a => { oState = OptionsState.Graphics; RefreshState(); };
                }
                case "post-process":
                {
                    return a => { oState = OptionsState.PostProcess; RefreshState(); };
                }
                case "sound":
                {
                    return a => { oState = OptionsState.Sound; RefreshState(); };
                }
                case "controls":
                {
                    return a => { oState = OptionsState.Controls; RefreshState(); };
                }
                case "resolution":
                {
                    return a => { oState = OptionsState.Resolution; RefreshState(); };
                }

                case "username":
                {
                    // Switches menus directly instead of going through Back, so no save happens on
                    // the way out.
                    return a => { game.SetMenu(MenuType.USERNAME); };
                }

                //Sound callbacks
                case "global-volume":
                {
                    // Volume sliders write straight to SoundEngine. The values reach config.xml at
                    // the next SaveOptions.
                    return w => { SoundEngine.GlobalVolume = ((SliderWidget)w).Value; };
                }
                case "sound-volume":
                {
                    return w => { SoundEngine.SFXVolume = ((SliderWidget)w).Value; };
                }
                case "music-volume":
                {
                    return w => { SoundEngine.MusicVolume = ((SliderWidget)w).Value; };
                }

                case "minimap-opacity":
                {
                    return w =>
                    {
                        GameBase.Instance.WorldDrawer.MinimapOpacity = ((SliderWidget)w).Value;
                    };
                }
                case "hidemouse":
                {
                    return w =>
                    {
                        ARPGGame.Instance.HideCursor = ((CheckboxWidget)w).Checked;
                    };
                }

                // Does nothing unless the binding being rebound is a joystick binding. Checked
                // writes 8 and unchecked writes 0, which RefreshState reads back as greater than
                // zero or not.
                case "8dirs":
                {
                    //Restrict joystick to 8 directions
                    return w =>
                    {
                        var jContBind = controlToRebind as PlayerJoystickControlBinding;
                        if (jContBind == null)
                        {
                            return;
                        }

                        jContBind.RestrictDirections = ((CheckboxWidget)w).Checked ? 8 : 0;
                    };
                }


                //Navigation back
                case "back":
                {
                    // Same as any other Back, so it saves and steps to the parent panel or closes
                    // from Main.
                    return a => { Back(); };
                }
            }

            // Reached for null and for any name neither switch knows, leaving the widget with no
            // callback.
            return null;
        }
    }
}
