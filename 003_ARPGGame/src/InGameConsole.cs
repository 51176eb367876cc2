/*
 * Implements a drop-down developer console that captures typed text, runs commands that change
 * game state, and draws physics, navigation and timed debug-line overlays. Initialize must be
 * called first: it builds the alias, variable and command tables, hooks the window's key events
 * and loads optional key bindings. Key events feed the typed buffer and the histories, and Enter
 * or a bound key sends text to ConsumeCommand. Update animates the panel height and expires debug
 * lines, and Draw renders the overlays and the panel from that shared state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ARPGGame.ActorBehaviors.Players;
using ARPGGame.Menus;
using FarseerPhysics.DebugViews;
using FarseerPhysics.Dynamics;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.BitmapText;
using TiltedEngine.Drawing;
using TiltedEngine.Networking;

/// <summary>
/// A world-space line segment that Draw shows until Update has counted its TTL, in milliseconds,
/// down to zero or below.
/// </summary>
class DebugLine {

	public Vector2 Point1;
	public Vector2 Point2;
	public System.Drawing.Color Color;
	public int TTL;

	public DebugLine(Vector2 pt1, Vector2 pt2, System.Drawing.Color c, int ttl) {
		this.Point1 = pt1;
		this.Point2 = pt2;
		this.Color = c;
		this.TTL = ttl;
	}

}

namespace ARPGGame {

	/// <summary>
	/// This console class will control everything related to the console of the game.
	/// It has certain variables that can be toggled through commands, as well as a history of executed console commands.
	/// </summary>
	internal class InGameConsole : IPhysicsDebugDrawer {

		public static InGameConsole Instance;

		/// <summary>
		/// Every assignment, even of the same value, empties the typed text and resets the history
		/// cursor to -1, meaning no history entry is selected.
		/// </summary>
		public bool IsActive {
			get { return this.isActive; }
			set {
				this.isActive = value;
				this.currTyping.Clear();
				this.currInputHistory = -1;
			}
		}

		private bool isActive;
		private BitmapFont font;
		private Texture2D empty;
		private DebugViewOTK debugView;
		private World debugViewWorld;
		private Drawer drawer;
		private StringBuilder currTyping;
		/// <summary>
		/// Lines shown in the panel: entered commands, Tab matches and error messages. Draw shows
		/// only the newest 12.
		/// </summary>
		private List<string> history;
		/// <summary>
		/// Raw entered commands browsed with Up and Down; currInputHistory indexes it, or is -1
		/// when nothing is recalled.
		/// </summary>
		private List<string> inputHistory;
		private int currInputHistory;

		/// <summary>
		/// Current panel height in pixels, slid toward 200 or 0 by Update.
		/// </summary>
		private float height;

		/// <summary>
		/// Alternative command names mapped to one canonical name, resolved only one level deep.
		/// </summary>
		private Dictionary<string, string> alias;
		/// <summary>
		/// Toggle flags flipped by commands and read by GetVar, Update and Draw.
		/// </summary>
		private Dictionary<string, bool> vars;
		/// <summary>
		/// Stays null when console.xml is absent, which disables key bindings.
		/// </summary>
		private Dictionary<Key, string[]> binds;
		private List<string> commands;
		private ARPGGame game;
		private List<DebugLine> debugLines;

		public void Initialize(ARPGGame game, ResourceBank resources) {
			this.game = game;
			this.font = resources.GetFont("arial.xml");
			this.empty = resources.Context.EmptyTexture();
			this.drawer = new Drawer();
			this.debugLines = new List<DebugLine>();
			this.history = new List<string>();
			this.inputHistory = new List<string>();
			this.currInputHistory = -1;
			this.currTyping = new StringBuilder();
			this.height = 0;

			this.alias = new Dictionary<string, string>() {
				{ "showphysics", "drawphysics" }, { "renderphysics", "drawphysics" },
				{ "showraycasts", "drawraycasts" }, { "renderraycasts", "drawraycasts" },
				{ "shownavigation", "drawnavigation" }, { "rendernavigation", "drawnavigation" },
				{ "showfps", "drawfps" },{ "renderfps", "drawfps" }, { "fps", "drawfps" },
				{ "god", "godmode" }, { "iddqd", "godmode" },
				{ "setmap", "setlevel" },
				{ "setzoom", "zoom" },
				{ "speed", "time" },
				{ "exit", "quit" },
			};

			this.vars = new Dictionary<string, bool>() {
				{ "drawphysics", false }, { "drawraycasts", false }, { "drawnavigation", false }, { "drawfps", false },
				{ "noclip", false }, { "pause", false }, { "godmode", false }, { "hidegui", false },
			};

			// Names listed by Tab. The set removes duplicates once alias names, their targets and
			// variable names are merged in, and the list below is built from it. "chat" is handled
			// by ConsumeCommand but is not listed.
			HashSet<string> commandset = new HashSet<string>() {
				"givekey", "givemoney", "givelife", "givehealth", "givemana", "restart", "clearenemies", "stopmusic", "reloadui", "print",
				"save", "load", "showmap", "setjoin", "giveupgrade", "giveupgrades", "shop",
			};

			this.commands = new List<string>();
			foreach (KeyValuePair<string, string> pair in this.alias) {
				commandset.Add(pair.Key);
				commandset.Add(pair.Value);
			}
			foreach (string key in this.vars.Keys) {
				commandset.Add(key);
			}
			foreach (string s in commandset) {
				this.commands.Add(s);
			}

			((NativeWindow)game).KeyPress += new EventHandler<KeyPressEventArgs>(this.EventInput_KeyDown);
			game.Keyboard.KeyDown += new EventHandler<KeyboardKeyEventArgs>(this.Keyboard_KeyDown);

			// The bindings file sits beside the executable. Each bind element names a Key enum
			// member and carries either a command attribute or child command elements, which are
			// run in order. An unknown key name or a key bound twice throws from Enum.Parse or
			// Dictionary.Add.
			string path = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "console.xml");
			if (File.Exists(path)) {
				this.binds = new Dictionary<Key, string[]>();
				XDocument doc = XDocument.Load(path);
				foreach (XElement bind in doc.Root.Elements("bind")) {
					Key key = (Key)Enum.Parse(typeof(Key), bind.Attribute("key").Value);
					List<string> commands = new List<string>();
					XAttribute command = bind.Attribute("command");
					if (command == null) {
						foreach (XElement commandNode in bind.Elements("command")) {
							commands.Add(commandNode.Attribute("command").Value);
						}
					} else {
						commands.Add(command.Value);
					}
					this.binds.Add(key, commands.ToArray());
				}
			}
		}

		/// <summary>
		/// Handles character input only while the console is open. Characters the font cannot draw
		/// are not added to the typed text, and neither are § and backslash, the toggle key in
		/// Keyboard_KeyDown.
		/// </summary>
		private void EventInput_KeyDown(object sender, KeyPressEventArgs e) {
			if (!this.IsActive) return;

			if (this.IsActive && e.KeyChar == 22) {
				// Control + V to paste from clipboard
				string text = null;
				// Windows Forms clipboard access needs a single-threaded apartment thread, so the
				// read runs on one and Join blocks until it finishes. Any failure leaves text
				// null, and nothing is pasted.
				Thread staThread = new Thread(
					delegate () {
						try {
							text = System.Windows.Forms.Clipboard.GetText();
						} catch (Exception) { }
					}
				);
				staThread.SetApartmentState(ApartmentState.STA);
				staThread.Start();
				staThread.Join();

				if (text != null) {
					this.currTyping.Append(text);
				}
			} else if (this.font.ContainsCharacter(e.KeyChar) && e.KeyChar != 167 && e.KeyChar != '\\') {
				// 167 = §, the key used to enable the console.
				this.currTyping.Append(e.KeyChar);
			}
		}

		/// <summary>
		/// The checks run in order, so Escape closes the console before the backslash toggle is
		/// considered, and key bindings fire only while the console is closed.
		/// </summary>
		private void Keyboard_KeyDown(object sender, KeyboardKeyEventArgs e) {
			if (this.IsActive && e.Key == Key.Escape) {  // Exit console
				this.IsActive = false;
				return;
			}

			if (e.Key == Key.BackSlash) {                // Toggle console
				this.IsActive = !this.IsActive;
				return;
			}

			if (this.IsActive && e.Key == Key.BackSpace && this.currTyping.Length > 0) {    // Backspace
				this.currTyping.Remove(this.currTyping.Length - 1, 1);
				return;
			}

			if (this.IsActive && e.Key == Key.Enter) {   // Parse command
				ConsumeCommand(this.currTyping.ToString());
				this.currTyping.Clear();
				this.currInputHistory = -1;
				return;
			}

			if (this.IsActive && e.Key == Key.Tab) {     // List matching commands
				string typing = this.currTyping.ToString();
				// This is a case-sensitive substring match, so empty input lists every command.
				// Matches go into the panel history, indented, not into the typed text.
				List<string> applies = this.commands.FindAll(entry => entry.Contains(typing));
				foreach (string line in applies) {
					this.history.Add("    " + line);
				}
			} else if (this.IsActive && e.Key == Key.Up) {
				// Walks from newest toward oldest. From -1 the decrement gives -2, which wraps to
				// the last entry; at 0 it gives -1, which is clamped back to 0, so repeated Up
				// stops at the oldest. With three entries the cursor goes -1, 2, 1, 0, 0.
				if (this.inputHistory.Count == 0) {
					return;
				}

				this.currTyping.Clear();
				this.currInputHistory--;
				if (this.currInputHistory == -2) {
					this.currInputHistory = this.inputHistory.Count - 1;
				} else if (this.currInputHistory == -1) {
					this.currInputHistory = 0;
				}

				this.currTyping.Append(this.inputHistory[this.currInputHistory]);
			} else if (this.IsActive && e.Key == Key.Down) {
				// Walks toward newer entries. Passing the newest, or pressing Down with nothing
				// recalled (-1 becomes 0), resets the cursor to -1 and leaves the typed text
				// empty.
				this.currTyping.Clear();
				this.currInputHistory++;
				if (this.currInputHistory >= this.inputHistory.Count || this.currInputHistory == 0) {
					this.currInputHistory = -1;
					return;
				}
				this.currTyping.Append(this.inputHistory[this.currInputHistory]);
			} else if (this.binds != null && !this.IsActive && this.binds.TryGetValue(e.Key, out string[] commands)) {
				// Bound commands run in file order through the same path as typed ones, so they
				// also enter both histories.
				foreach (string command in commands) {
					ConsumeCommand(command);
				}
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException for a name not in vars; aliases are not resolved here.
		/// </summary>
		public bool GetVar(string var) {
			return this.vars[var];
		}

		/// <summary>
		/// Records the line in both histories before parsing, so invalid or failing commands can
		/// still be recalled. Any exception, such as a missing argument or an unparsable number, is
		/// caught and reported as one history line.
		/// </summary>
		public void ConsumeCommand(string command) {
			try {
				this.history.Add(command);
				this.inputHistory.Add(command);

				string[] split = command.Split(' ');
				// Only the first word is lower-cased and stripped of leading slashes, so "/GOD"
				// resolves to godmode through the alias table; arguments keep their case.
				string com = split[0].ToLower();
				com = com.TrimStart(new char[] { '/', ' ' });

				if (this.alias.ContainsKey(com)) {
					com = this.alias[com];
				}

				if (this.vars.ContainsKey(com)) {
					// With no argument the flag flips. With an argument, only "1" or "true" sets
					// it, and any other value clears it.
					bool val = !this.vars[com];

					if (split.Length > 1) {
						val = split[1] == "1" || split[1] == "true";
					}

					this.vars[com] = val;

					if (com == "noclip") {
						foreach (PlayerInfo player in this.game.game.Players) {
							if (player.IsLocalPlayer && player.Actor != null) {
								// Turning noclip on gives local players' bodies no collision
								// categories so they pass through everything; turning it off
								// restores all categories.
								player.Actor.PhysicsBody.CollidesWith = val ? Category.None : Category.All;
							}
						}
					}
				} else {
					switch (com) {

						case "clearenemies": {
							// Damages every actor whose category is not None by 100000, credited
							// to the first player's actor.
							this.game.game.world.ExecuteOnAllChildLeafs(leaf => {
								foreach (TiltedEngine.WorldObjects.WorldObject o in leaf.Items) {
									if (o is TiltedEngine.WorldObjects.WorldActor && ((TiltedEngine.WorldObjects.WorldActor)o).Category != TiltedEngine.WorldObjects.ActorCategory.None) {
										((TiltedEngine.WorldObjects.WorldActor)o).Hit(GameBase.Instance.Players[0].Actor, 100000, null);
									}
								}
							});
							break;
						}

						case "setlevel": {
							// "setlevel x name" loads the named level directly, while "setlevel
							// name" makes it the level list's start and then reloads.
							if (split[1] == "x") {
								this.game.game.ChangeLevel(split[2]);
							} else {
								this.game.game.lvlList.SetStart(split[1]);
								this.game.game.ChangeLevel();
							}
							break;
						}

						case "givekey": {
							GameBase.Instance.Players[0].AddKey(int.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture));
							break;
						}

						case "givemoney": {
							// The amount is parsed again for each player, and every player, local
							// or not, receives it.
							foreach (PlayerInfo pi in GameBase.Instance.Players) {
								pi.Money += int.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture);
							}
							break;
						}

						case "givehealth": {
							foreach (PlayerInfo player in this.game.game.Players) {
								if (player.IsLocalPlayer) {
									player.ChangeHealth(player.MaxHealth);
								}
							}
							break;
						}

						case "givemana": {
							foreach (PlayerInfo player in this.game.game.Players) {
								if (player.IsLocalPlayer) {
									player.Mana = player.MaxMana;
								}
							}
							break;
						}

						case "quit": {
							System.Environment.Exit(0);
							break;
						}

						case "showmap": {
							GameBase.Instance.mapObs.ShowAll();
							break;
						}

						case "zoom": {
							int z;
							if (split.Length >= 1 && int.TryParse(split[1], out z)) {
								Camera cam = this.game.game.cam;
								// The pixel size is taken with the old scale before ScaleFact
								// changes and then passed to SetSize. With W 40 and scale 20 that
								// is 800, passed on after the scale becomes the new value.
								int w = (int)(cam.W * cam.ScaleFact);
								int h = (int)(cam.H * cam.ScaleFact);
								cam.ScaleFact = z;
								cam.SetSize(w, h);
							}
							break;
						}

						case "time": {
							float z;
							// Parsed with the invariant culture, so a decimal point is required
							// whatever the system locale.
							if (split.Length >= 1 && float.TryParse(split[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z)) {
								this.game.timeScale = z;
							}
							break;
						}

						case "stopmusic": {
							SoundEngine.StopMusic();
							break;
						}

						case "givelife": {
							GameBase.Instance.Players[0].Lives += 1;
							break;
						}

						case "giveupgrade": {
							foreach (PlayerInfo player in this.game.game.Players) {
								if (player.IsLocalPlayer) {
									player.TweakData.ActivateUpgrade(split[1]);
									Network.SendToAll("SetPlayerUpgrades", player.TweakData.SaveActiveUpgrades());
									((PlayerActorBehavior)player.Actor.Behaviour).RefreshTweakData(GameBase.Instance.resources);
								}
							}
							break;
						}

						case "giveupgrades": {
							foreach (PlayerInfo player in this.game.game.Players) {
								if (player.IsLocalPlayer) {
									// Repeats until GetAvailableUpgrades returns an empty list,
									// activating each batch it returns. The full split array,
									// command word included, is passed to it.
									while (true) {
										List<Upgrade> upgrades = player.TweakData.GetAvailableUpgrades(split);
										if (upgrades.Count == 0) {
											break;
										}
										foreach (Upgrade up in upgrades) {
											player.TweakData.ActivateUpgrade(up.ID);
										}
									}
									// The resulting upgrade set is broadcast, and the local
									// actor's tweak data is refreshed once, after all activations.
									Network.SendToAll("SetPlayerUpgrades", player.TweakData.SaveActiveUpgrades());
									((PlayerActorBehavior)player.Actor.Behaviour).RefreshTweakData(GameBase.Instance.resources);
								}
							}
							break;
						}

						case "print": {
							GameHUD hud = GameBase.Instance.GetMenu<GameHUD>();
							// Returns without announcing when no HUD menu is found. Otherwise the
							// words are rejoined with a trailing space and shown for 2500.
							if (hud == null) {
								return;
							}
							StringBuilder sb = new StringBuilder();
							for (int i = 1; i < split.Length; i++) {
								sb.Append(split[i] + " ");
							}
							hud.SetAnnounceText(sb.ToString(), 2500, AnnounceTextType.Text);
							break;
						}

						case "reloadui": {
							GameBase.Instance.resources.Context.FlushResources();
							LanguageManager.LoadLanguage(SValue.FromXMLString(GameBase.Instance.resources.Context.LoadXML("language/english.xml", new ErrorLogger()).ToString()).GetObject());
							GameBase.Instance.ReloadUI();
							break;
						}

						case "shop": {
							int playerNum = 0;
							if (split.Length > 1) {
								// Parsed with the current culture, unlike the other numeric
								// arguments. An index past the player list throws and is reported
								// as an error.
								playerNum = int.Parse(split[1]);
							}
							GameBase.Instance.SetMenu(MenuType.SHOP, this.game.game.Players[playerNum], null);
							break;
						}

						case "save": {
							StringBuilder sb = new StringBuilder();
							// Rejoins the arguments with single spaces and no trailing space, so a
							// name containing spaces survives the split: "save my game" saves as
							// "my game".
							for (int i = 1; i < split.Length; i++) {
								sb.Append(split[i] + (i == split.Length - 1 ? "" : " "));
							}
							GameBase.Instance.SaveGame(sb.ToString());
							break;
						}

						case "load": {
							StringBuilder sb = new StringBuilder();
							for (int i = 1; i < split.Length; i++) {
								sb.Append(split[i] + (i == split.Length - 1 ? "" : " "));
							}
							GameBase.Instance.LoadGame(sb.ToString());
							break;
						}

						case "setjoin": {
							LobbyMenu.iHost = split[1];
							break;
						}

						case "chat": {
							StringBuilder sb = new StringBuilder();
							for (int i = 1; i < split.Length; i++) {
								sb.Append(split[i] + " ");
							}
							Network.SendToAll("ChatMessage", sb.ToString());
							break;
						}
						default: {
							this.history.Add("    Invalid command.");
							break;
						}
					}
				}
			} catch (Exception) {
				this.history.Add("    Error executing command.");
			}
		}

		/// <summary>
		/// Slides the panel 1 pixel per millisecond toward 200 when open or toward 0 when closed. A
		/// 16 ms frame moves it 16 pixels, so a full slide takes about 13 frames.
		/// </summary>
		public void Update(int ms) {
			if (this.IsActive && this.height < 200) {
				this.height = Math.Min(200, this.height + ms);
			} else if (!this.IsActive && this.height > 0) {
				this.height = Math.Max(0, this.height - ms);
			}

			// Pause is applied after the slide, so the console still animates while debug lines
			// stop aging.
			if (this.vars["pause"]) {
				ms = 0;
			}

			// Iterates backwards so that RemoveAt does not skip the element that shifts into the
			// removed slot.
			for (int i = this.debugLines.Count - 1; i >= 0; i--) {
				this.debugLines[i].TTL -= ms;
				if (this.debugLines[i].TTL <= 0) {
					this.debugLines.RemoveAt(i);
				}
			}
		}

		public void Draw(int ms) {
			// The debug view is tied to one physics world, so it is built on first draw and
			// rebuilt whenever PhysicsSystem reports a different world.
			if (this.debugView == null || this.debugViewWorld != PhysicsSystem.PhysicsWorld) {
				this.debugViewWorld = PhysicsSystem.PhysicsWorld;
				this.debugView = new DebugViewOTK(PhysicsSystem.PhysicsWorld);
				this.debugView.LoadContent();
				this.debugView.AppendFlags(FarseerPhysics.DebugViewFlags.Shape);
				this.debugView.AppendFlags(FarseerPhysics.DebugViewFlags.Joint);
				this.debugView.AppendFlags(FarseerPhysics.DebugViewFlags.ContactPoints);
				this.debugView.AppendFlags(FarseerPhysics.DebugViewFlags.ContactNormals);
				this.debugView.AppendFlags(FarseerPhysics.DebugViewFlags.Controllers);
				this.debugView.AppendFlags(FarseerPhysics.DebugViewFlags.CenterOfMass);
				this.debugView.AppendFlags(FarseerPhysics.DebugViewFlags.AABB);
			}

			GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

			if (this.vars["drawphysics"]) {
				Camera cam = this.game.game.cam;
				// World-to-screen transform: shift by the camera position, then scale by its zoom
				// factor.
				Matrix4 ortho = Matrix4.CreateTranslation(-cam.X, -cam.Y, 0) * Matrix4.Scale(cam.ScaleFact);
				Matrix4 proj = Matrix4.CreateOrthographicOffCenter(0, ((NativeWindow)game).Width, ((NativeWindow)game).Height, 0, 0, 1);

				GL.LineWidth(1.0f);
				GL.Enable(EnableCap.DepthTest);
				// Depth testing is enabled only for the physics overlay, and the depth buffer is
				// cleared first so earlier drawing does not hide it.
				GL.Clear(ClearBufferMask.DepthBufferBit);
				this.debugView.RenderDebugData(ref proj, ref ortho);
				GL.Disable(EnableCap.DepthTest);
			}

			int h = (int)this.height;
			if (h > 0) {
				Matrix4 viewMatrix = Matrix4.Identity;
				Matrix4 projMatrix = Matrix4.CreateOrthographicOffCenter(0, ((NativeWindow)game).Width, ((NativeWindow)game).Height, 0, 0, 1);

				GL.MatrixMode(MatrixMode.Projection);
				// Pushing both matrices lets the panel draw in window pixel coordinates and then
				// restore the caller's projection and modelview.
				GL.PushMatrix();
				GL.LoadIdentity();
				GL.LoadMatrix(ref projMatrix);

				GL.MatrixMode(MatrixMode.Modelview);
				GL.PushMatrix();
				GL.LoadIdentity();
				GL.LoadMatrix(ref viewMatrix);

				this.drawer.Begin(null);
				this.drawer.DrawSprite(this.empty, new System.Drawing.RectangleF(0, 0, ((NativeWindow)game).Width, h), new System.Drawing.Rectangle(), System.Drawing.Color.CornflowerBlue);
				this.drawer.DrawRectangle(new Vector2(1, 0), ((NativeWindow)game).Width - 2, h - 23, 1, System.Drawing.Color.WhiteSmoke);
				this.drawer.DrawRectangle(new Vector2(1, h - 23), ((NativeWindow)game).Width - 2, 23, 1, System.Drawing.Color.WhiteSmoke);
				this.drawer.DrawString(this.font, this.currTyping.ToString(), new Vector2(5, h - 20), System.Drawing.Color.WhiteSmoke);
				// The newest entry sits just above the input box, and each older one is 15 pixels
				// higher. With h 200, the newest is at y 156 and the twelfth at y -9.
				int showLines = Math.Min(12, this.history.Count);
				for (int i = 1; i <= showLines; i++) {
					this.drawer.DrawString(this.font, this.history[this.history.Count - i], new Vector2(5, h - 29 - (i * 15)), System.Drawing.Color.WhiteSmoke);
				}

				this.drawer.End();

				GL.MatrixMode(MatrixMode.Projection);
				GL.PopMatrix();

				GL.MatrixMode(MatrixMode.Modelview);
				GL.PopMatrix();
			}

			if (this.vars["drawnavigation"] && Pathfinder.Instance != null) {
				Camera cam = this.game.game.cam;
				Matrix4 ortho = Matrix4.CreateTranslation(-cam.X, -cam.Y, 0) * Matrix4.Scale(cam.ScaleFact);
				GL.LoadMatrix(ref ortho);

				int gridWidth = Pathfinder.Instance.worldGrid.GetLength(0);
				int gridHeight = Pathfinder.Instance.worldGrid.GetLength(1);
				float orgX = Pathfinder.Instance.origin.X;
				float orgY = Pathfinder.Instance.origin.Y;
				Vector2 pos = new Vector2(cam.X - orgX, cam.Y - orgY);

				// Only cells within one camera width and height of the camera position, measured
				// from the grid origin, are drawn, clamped to the grid bounds. Cells are 1 unit
				// apart and drawn 0.9 wide with a 0.05 inset.
				int startX = (int)Math.Max((pos.X - cam.W) / 1f, 0);
				int startY = (int)Math.Max((pos.Y - cam.H) / 1f, 0);
				int endX = (int)Math.Min((pos.X + cam.W + 1) / 1f, gridWidth);
				int endY = (int)Math.Min((pos.Y + cam.H + 1) / 1f, gridHeight);

				this.drawer.Begin(null, BlendMode.AlphaBlend);
				for (int x = startX; x < endX; x++) {
					for (int z = startY; z < endY; z++) {
						char val = Pathfinder.Instance.worldGrid[x, z];
						Vector2 p = new Vector2(orgX + x * 1f + 0.05f, orgY + z * 1f + 0.05f);
						// Each cell is colored by its stored value, and any value other than the
						// three checked is drawn orange.
						this.drawer.DrawRectangle(p, 0.9f, 0.9f, 1, val == '\u0001' ? System.Drawing.Color.Red : (val == '\0' ? System.Drawing.Color.Blue : (val == '\u0002' ? System.Drawing.Color.Green : System.Drawing.Color.Orange)));
					}
				}

				this.drawer.End();
			}

			// Timed debug lines are drawn every frame in world coordinates, regardless of the
			// console variables.
			Camera cam2 = this.game.game.cam;
			Matrix4 ortho2 = Matrix4.CreateTranslation(-cam2.X, -cam2.Y, 0) * Matrix4.Scale(cam2.ScaleFact);
			GL.LoadMatrix(ref ortho2);

			this.drawer.Begin(null, BlendMode.AlphaBlend);
			foreach (DebugLine dline in this.debugLines) {
				this.drawer.DrawLine(dline.Point1, dline.Point2, 1f, dline.Color);
			}
			this.drawer.End();
		}

		/// <summary>
		/// Unlike the raycast helpers, this always adds the line whatever the console variables;
		/// time is its lifetime in milliseconds.
		/// </summary>
		public void DrawDebugLine(Vector2 p1, Vector2 p2, System.Drawing.Color c, int time) {
			this.debugLines.Add(new DebugLine(p1, p2, c, time));
		}

		/// <summary>
		/// Added only while drawraycasts is set, and removed by Update after 100 ms.
		/// DrawQuickRaycast differs only in its lighter colors.
		/// </summary>
		public void DrawRaycast(Vector2 p1, Vector2 p2, bool hit) {
			if (this.vars["drawraycasts"]) {
				this.debugLines.Add(new DebugLine(p1, p2, hit ? System.Drawing.Color.Pink : System.Drawing.Color.Green, 100));
			}
		}

		public void DrawQuickRaycast(Vector2 p1, Vector2 p2, bool hit) {
			if (this.vars["drawraycasts"]) {
				this.debugLines.Add(new DebugLine(p1, p2, hit ? System.Drawing.Color.LightPink : System.Drawing.Color.LightGreen, 100));
			}
		}
	}
}
