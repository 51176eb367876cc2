/*
 * Main editor window logic: it ties the designer-built controls to six editor layers, a world held
 * by gameView, and an undo history made of snapshots. Saving, reloading, copying and taking a
 * history snapshot each have every layer write its part into one SObject. Opening, pasting and
 * restoring history run the other way: a WorldLoader is started, each layer loads from such an
 * object into the current world, and RefreshWorld follows. Other code reaches the form through the
 * static Instance, the mouse state and the key filter. The resource list boxes are refilled after
 * each resource load and can be narrowed by text and mod-only filters, which keep the full list
 * aside while a filter is active.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEditor.Layers;

namespace TiltedEditor
{
	public partial class TiltedEditorForm : Form
	{
		/// <summary>
		/// Assigned first in the constructor, so it already points at this form while the rest of
		/// construction runs; Nudge reads the key filter through it.
		/// </summary>
		public static TiltedEditorForm Instance;

		/// <summary>
		/// Every per-layer loop visits layers in this list's order: tilemap, doodads, characters,
		/// items, scripting, lighting. This differs from the tab order, where scripting comes
		/// third.
		/// </summary>
		public List<EditorLayer> Layers;
		/// <summary>
		/// Assigned only by the tab-change handler, so it stays null until that event fires.
		/// StepNext, StepPrev and CenterCameraOnSelection all do nothing while it is null.
		/// </summary>
		public EditorLayer SelectedLayer;
		/// <summary>
		/// Written by gameView's mouse handlers below: pointer position, left/right button flags
		/// and the last wheel movement in notches.
		/// </summary>
		public MouseEditorState MouseState;
		/// <summary>
		/// Created in the Load handler and registered as an application message filter. gameView's
		/// key events also write its KeyTable, and Deactivate clears it.
		/// </summary>
		public KeyMessageFilter KeyFilter;
		
		/// <summary>
		/// Backing field for currentFile. An empty string means the map has not been saved or
		/// opened yet, and Save, Run and FormClosing all test for exactly that.
		/// </summary>
		private string currentFile_v;
		/// <summary>
		/// Supplies the asset path, the game events for the editor event system, and the game
		/// executable name used by StartGame.
		/// </summary>
		public readonly TiltedEditorSettings Settings;

		/// <summary>
		/// The five text filter boxes, kept together so they can be emptied in one loop and given a
		/// minimum width.
		/// </summary>
		private List<ToolStripTextBox> filters;

		/// <summary>
		/// The current file (c:\full\path\to\file.xml
		/// </summary>
		private string currentFile
		{
			get { return this.currentFile_v; }
			set
			{
				this.currentFile_v = value;
				// The title also depends on currMod, but it is rebuilt only when this setter runs.
				// For example, file C:\x\a.xml with mod foo gives "HammerEditor - C:\x\a.xml
				// (foo)".
				if (this.currentFile_v != "")
					this.Text = "HammerEditor - " + this.currentFile_v;
				else
					this.Text = "HammerEditor";
				if (!string.IsNullOrEmpty(this.currMod))
					this.Text += " (" + currMod + ")";
			}
		}

		public TiltedEditorForm(TiltedEditorSettings settings)
		{
			Instance = this;
			Settings = settings;
			// Audio is set up before InitializeComponent and before any world or resource object
			// is created.
			SoundEngine.Initialize(1, 1, 1);
			// The new event system is not stored here; this form only needs it to be constructed.
			new EditorEventSystem(settings.GameEvents);
			EnemyHiveMind.InEditor = true;
			MouseState = new MouseEditorState();

			this.InitializeComponent();
			this.gameView.AssetPath = settings.AssetPath;
			// Going through the property rather than the field also sets the initial window title.
			this.currentFile = "";
			// WorldManagement.Instance is created around gameView here, before ClearWorld at the
			// end calls its Clear.
			WorldManagement.Instance = new WorldManagement(this.gameView);
			// The designer does not wire MouseWheel, so it is attached here.
			this.gameView.MouseWheel += gameView_MouseWheel;
			
			this.Layers = new List<EditorLayer>();
			// Each layer receives the menu items that toggle its rendering and activation and the
			// tab page that holds its controls. The tab handler later matches layers by that page.
			this.Layers.Add(new TilemapEditorLayer(renderTilemapMenuItem, activateTilemapMenuItem, layerPageTilemap));
			this.Layers.Add(new DoodadsEditorLayer(renderDoodadsMenuItem, activateDoodadsMenuItem, layerPageDoodads));
			this.Layers.Add(new CharactersEditorLayer(renderCharactersMenuItem, activateCharactersMenuItem, layerPageCharacters));
			this.Layers.Add(new ItemsLayer(renderItemsMenuItem, activateItemsMenuItem, layerPageItems));
			this.Layers.Add(new ScriptingEditorLayer(renderScriptingMenuItem, activateScriptingMenuItem, layerPageScripting));
			this.Layers.Add(new LightingLayer(renderLightingMenuItem, activateLightingMenuItem, layerPageLighting));
			// The first layer is told directly that it is selected. The tab handler does not run,
			// so SelectedLayer is not set here.
			this.Layers[0].Selected();

			foreach (var layer in this.Layers)
				layer.Clear();

			// The designer leaves all four render-mode items unchecked; this call checks Normal
			// and passes the mode to gameView.
			SetRenderMode(RenderMode.Normal);
			this.filters = new List<ToolStripTextBox>();
			this.filters.Add(this.filterDoodads);
			this.filters.Add(this.filterTilemaps);
			this.filters.Add(this.filterCharacters);
			this.filters.Add(this.filterItems);
			this.filters.Add(this.filterScripts);
			// Mono lays the filter boxes out 0-1 px wide; the minimum gives them their designer width.
			foreach (var filter in this.filters)
				filter.TextBox.MinimumSize = new Size(150, 0);
			// Leaves the editor with an empty world: a new root leaf at the origin, a reset camera
			// and a zero node counter.
			this.ClearWorld();
		}

		private void showTileBordersToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// This item has no CheckOnClick, so the handler flips Checked itself and then passes
			// the new state to every tilemap layer. The designer starts it checked.
			this.showTileBordersToolStripMenuItem.Checked = !this.showTileBordersToolStripMenuItem.Checked;
			foreach (EditorLayer layer in this.Layers)
			{
				TilemapEditorLayer tml = layer as TilemapEditorLayer;
				if (tml != null)
					tml.SetBorders(this.gameView.world, this.showTileBordersToolStripMenuItem.Checked);
			}
		}

		private void ARPGEditorForm_Load(object sender, EventArgs e)
		{
			// The key filter exists only from Load onward. Key events, Deactivate and Nudge all
			// use it without a null check.
			this.KeyFilter = new KeyMessageFilter();
			Application.AddMessageFilter(this.KeyFilter);
			// Fills the resource list boxes from gameView's resource bank for the first time.
			this.ResourcesLoaded();
		}
		
		private void TiltedEditorForm_KeyDown(object sender, KeyEventArgs e)
		{
			MessageBox.Show(e.KeyData.ToString());
		}
	
		private string currMod;

		/// <summary>
		/// The name "assets" is treated the same as null, meaning no mod. Resources are reloaded
		/// only when the value actually changes, so opening two maps from folder foo reloads once.
		/// </summary>
		private void SetMod(string mod)
		{
			if (mod == "assets")
				mod = null;
			if (currMod != mod)
			{
				currMod = mod;
				reloadResourcesToolStripMenuItem_Click(null, null);
			}
		}

		/// <summary>
		/// Reached from the menu and from SetMod (with null arguments). The world is saved after
		/// LoadResources but before ClearWorld and then reopened, so every object is rebuilt
		/// against the freshly loaded resource bank.
		/// </summary>
		private void reloadResourcesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.gameView.LoadResources(currMod);
			this.ResourcesLoaded();

			var save = new SObject();
			foreach (EditorLayer layer in this.Layers)
				layer.Save(save, this.gameView.world);
			this.ClearWorld();
			this.OpenWorld(save);
		}

		/// <summary>
		/// Clearing the filter text fires each TextChanged handler, which restores a filtered list
		/// and resets its saved copy. The clear-and-refill below therefore starts from a consistent
		/// state. The scripting list is not refilled here.
		/// </summary>
		private void ResourcesLoaded()
		{
			foreach (var box in this.filters)
				box.Text = "";

			this.doodadListBox.Items.Clear();
			this.itemListBox.Items.Clear();
			this.tilemapListBox.Items.Clear();
			this.actorListBox.Items.Clear();

			foreach (var doodad in this.gameView.ResourceBank.GetAllDoodads())
				this.doodadListBox.Items.Add(doodad);
			foreach (var item in this.gameView.ResourceBank.GetAllItems())
				this.itemListBox.Items.Add(item);
			foreach (var actor in this.gameView.ResourceBank.GetAllActors())
				this.actorListBox.Items.Add(actor);

			var levels = this.gameView.ResourceBank.GetAllTilesets();
			var sortedLevels = new List<Tileset>();
			foreach (var le in levels)
				sortedLevels.Add(le);
			// Tilesets are listed by ascending Level. List.Sort is not stable, so tilesets with
			// equal Level may appear in any order.
			sortedLevels.Sort((a, b) => a.Level.CompareTo(b.Level));

			foreach (var tileSet in sortedLevels)
			{
				// Every tileset is added in the checked state.
				this.tilemapListBox.Items.Add(tileSet, true);
			}
			
			// Any errors collected by the resource bank are shown in a modal dialog after the
			// lists are filled.
			var errors = this.gameView.ResourceBank.GetAllErrors();
			if (errors.Length > 0)
			{
				var erb = new ResourceErrorBox(errors);
				erb.ShowDialog();
			}
		}

		private void layerTabControl_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The layer whose TabPage is the selected tab is told it is selected and becomes
			// SelectedLayer; every other layer is told it is deselected.
			foreach (var layer in this.Layers)
				if (layer.TabPage == this.layerTabControl.SelectedTab)
				{
					layer.Selected();
					this.SelectedLayer = layer;
				}
				else
					layer.Deselected();
		}

		private void arpgEditorViewControl1_Resize(object sender, EventArgs e)
		{
			this.gameView.OnResize(this.gameView.Width, this.gameView.Height);
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void arpgEditorViewControl1_MouseMove(object sender, MouseEventArgs e)
		{   this.MouseState.Pos = e.Location;
			
		}

		/// <summary>
		/// Only left and right buttons are tracked. Focus is moved to gameView so its KeyDown/KeyUp
		/// handlers receive keys and fill the key table.
		/// </summary>
		private void arpgEditorViewControl1_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				MouseState.LeftDown = true;
			if (e.Button == MouseButtons.Right)
				MouseState.RightDown = true;
			this.gameView.Focus();
		}

		private void arpgEditorViewControl1_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				MouseState.LeftDown = false;
			if (e.Button == MouseButtons.Right)
				MouseState.RightDown = false;
		}

		private void gameView_MouseWheel(object sender, MouseEventArgs e)
		{
			// One standard wheel notch reports a Delta of 120, so a notch stores 1.0 and two
			// notches back store -2.0. Each event overwrites the value rather than adding to it.
			MouseState.WheelDelta = e.Delta/120f;
		}

		private void arpgEditorViewControl1_MouseClick(object sender, MouseEventArgs e)
		{
			this.gameView.Focus();
		}

		private void arpgEditorViewControl1_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			this.gameView.Focus();
		}

		/// <summary>
		/// Empties the filters, the history, the world, the file name and the camera position, but
		/// keeps currMod. Open calls this first.
		/// </summary>
		private void newToolStripMenuItem_Click(object sender, EventArgs e)
		{
			foreach (var box in this.filters)
				box.Text = "";
			this.historyView.Items.Clear();
			
			this.ClearWorld();
			this.currentFile = "";
			this.gameView.ResetCameraPos();
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// An unsaved map goes through Save As. If that dialog is cancelled, currentFile stays
			// empty, and callers check for that afterwards.
			if (this.currentFile == "")
			{
				this.saveAsToolStripMenuItem_Click(sender, e);
				return;
			}
			this.Save(this.currentFile);
		}

		private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var sfd = new SaveFileDialog();
			sfd.Filter = "Tilted World (*.xml)|*.xml|All Files (*.*)|*.*";
			sfd.FilterIndex = 1;

			if (sfd.ShowDialog() == DialogResult.OK)
			{
				this.Save(sfd.FileName);
			}
		}

		/// <summary>
		/// Builds one SObject from every layer and writes it as UTF-8 XML. FileMode.Create
		/// truncates an existing file. Saving does not add a history entry.
		/// </summary>
		private void Save(string fileName)
		{
			var save = new SObject();
			foreach (var layer in this.Layers)
				layer.Save(save, this.gameView.world);

			using (var fstream = File.Open(fileName, FileMode.Create))
			{
				TextWriter twrite = new StreamWriter(fstream, UTF8Encoding.UTF8);
				SValue.SaveXML(new SValue(save), twrite, "");
				// Closing the writer flushes its buffer into the file before the stream is closed.
				twrite.Close();
				fstream.Close();
				// currentFile, and with it the title, changes only after the write has completed
				// without an exception.
				this.currentFile = fileName;
			}
		}

		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var ofd = new OpenFileDialog();
			ofd.Filter = "Tilted World (*.xml)|*.xml|All Files (*.*)|*.*";
			ofd.FilterIndex = 1;

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				// The world and history are cleared before SetMod. A mod change therefore reloads
				// resources against an empty world, and the file is then loaded with the new
				// resource bank.
				this.newToolStripMenuItem_Click(sender, e);
				// The first folder of the path relative to the executable's directory is the mod
				// name. Example: "foo\maps\a.xml" gives "foo". A file directly in that directory
				// has no separator, and a file outside it (a "..\" path) is no mod either.
				var relativePath = ResourceContext.RelativePath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ofd.FileName);
				// IndexOf gives -1 when there is no separator and 0 for a leading one; both fail
				// the slashPos > 0 test and count as no mod.
				int slashPos = relativePath.IndexOf(Path.DirectorySeparatorChar);
				if (slashPos > 0 && !relativePath.StartsWith(".."))
					this.SetMod(relativePath.Substring(0, slashPos));
				else
					this.SetMod(null);

				// FileShare.ReadWrite lets the map be read even while another program holds it
				// open for writing.
				using (var fstream = File.Open(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					TextReader tread = new StreamReader(fstream, UTF8Encoding.UTF8);
					SObject save = SValue.FromXMLFile(tread).GetObject();
					tread.Close();
					fstream.Close();
					this.OpenWorld(save);
					this.currentFile = ofd.FileName;
					// The loaded state becomes the newest history entry, so undo can return to it.
					this.AddHistory("Loaded map");
				}
			}
		}

		/// <summary>
		/// Layers are cleared first, then the world manager. Then a new empty root leaf at (0,0)
		/// replaces gameView.world, the camera is reset keeping its current behaviour, physics is
		/// reset if present, and the world-object node counter restarts at zero.
		/// </summary>
		private void ClearWorld()
		{
			foreach (EditorLayer layer in this.Layers)
				layer.Clear();
			WorldManagement.Instance.Clear();
			this.gameView.world = new WorldNodeLeaf(null, new Point(0, 0));
			this.gameView.cam.Reset(this.gameView.cam.Behaviour, false);
			if (this.gameView.physics != null)
			{
				this.gameView.physics.Reset();
			}
			WorldObject.NodeCount = 0;
		}

		/// <summary>
		/// Adds objects to whatever world is current; every caller of this method clears the world
		/// first.
		/// </summary>
		private void OpenWorld(SObject save)
		{
			var loader = new WorldLoader(this.gameView.ResourceBank);
			loader.BeginLoad();
			foreach (var layer in this.Layers)
				layer.Load(loader, save, this.gameView.world);
			this.RefreshWorld();
		}

		public void RefreshWorld()
		{
			this.gameView.RefreshWorldParent();
			// The ping rectangle spans x and y from int.MinValue/2 = -1073741824 with width
			// int.MaxValue, ending near 1073741823. It covers nearly the whole int range, so no
			// object lies outside it.
			this.gameView.world.Ping(new RectangleF(int.MinValue / 2, int.MinValue / 2, int.MaxValue, int.MaxValue), 0);
			// Three update/finalize passes run with a time step of zero, so the world is processed
			// without time advancing.
			this.gameView.world.Update(0);
			this.gameView.world.UpdateFinalize();
			this.gameView.world.Update(0);
			this.gameView.world.UpdateFinalize();
			this.gameView.world.Update(0);
			this.gameView.world.UpdateFinalize();
		}

		private void ARPGEditorForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Exit and the window close button both pass through here. Yes saves first; No closes
			// without saving; Cancel keeps the window open.
			var result = MessageBox.Show("Do you want to save before you exit?", "Save?", MessageBoxButtons.YesNoCancel);
			if (result == DialogResult.Yes)
			{
				this.saveToolStripMenuItem_Click(sender, e);
				// If Save As was cancelled, the map is still unsaved and closing is cancelled too.
				if (this.currentFile == "")
					e.Cancel = true;
			}
			else if (result == DialogResult.Cancel)
				e.Cancel = true;
		}

		public void SetGridSize(float sz)
		{
			this.gameView.SetGridSize(sz);
			// All eight grid-size items are unchecked, then the one whose value matches exactly is
			// checked. A size not in the list leaves none checked. The cast holds because this
			// submenu contains only menu items.
			foreach (ToolStripMenuItem item in this.gridSizeToolStripMenuItem.DropDownItems)
				item.Checked = false;
			// 1/8, 1/4 and 1/2 are exact binary fractions, so the == tests match the values the
			// handlers pass; 0.25f checks the 1/4 item.
			if (sz == 0.125f)
				this.gridSizeMenuItem1o8.Checked = true;
			else if (sz == 0.25f)
				this.gridSizeMenuItem1o4.Checked = true;
			else if (sz == 0.50f)
				this.gridSizeMenuItem1o2.Checked = true;
			else if (sz == 1f)
				this.gridSizeMenuItem1.Checked = true;
			else if (sz == 2f)
				this.gridSizeMenuItem2.Checked = true;
			else if (sz == 4f)
				this.gridSizeMenuItem4.Checked = true;
			else if (sz == 8f)
				this.gridSizeMenuItem8.Checked = true;
			else if (sz == 16f)
				this.gridSizeMenuItem16.Checked = true;
		}

		private void gridSizeMenuItem1o8_Click(object sender, EventArgs e)
		{
			this.SetGridSize(1 / 8f);
		}

		private void gridSizeMenuItem1o4_Click(object sender, EventArgs e)
		{
			this.SetGridSize(1 / 4f);
		}

		private void gridSizeMenuItem1o2_Click(object sender, EventArgs e)
		{
			this.SetGridSize(1 / 2f);
		}

		private void gridSizeMenuItem1_Click(object sender, EventArgs e)
		{
			this.SetGridSize(1f);
		}

		private void gridSizeMenuItem2_Click(object sender, EventArgs e)
		{
			this.SetGridSize(2f);
		}

		private void gridSizeMenuItem4_Click(object sender, EventArgs e)
		{
			this.SetGridSize(4f);
		}

		private void gridSizeMenuItem8_Click(object sender, EventArgs e)
		{
			this.SetGridSize(8f);
		}

		private void gridSizeMenuItem16_Click(object sender, EventArgs e)
		{
			this.SetGridSize(16f);
		}

		private void runGameToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// An unsaved map first goes through Save As. The game loads the file on disk, so edits
			// since the last save are not included.
			if (this.currentFile == "")
				this.saveAsToolStripMenuItem_Click(sender, e);
			string modArg = "";
			if (!string.IsNullOrEmpty(this.currMod))
				modArg = "m \"" + this.currMod + "\"";

			if (this.currentFile != "")
				this.StartGame("l \"" + this.currentFile + "\" " + modArg);
		}

		/// <summary>
		/// Starts the game from the editor's folder; under Mono the .exe is run through mono.
		/// </summary>
		private void StartGame(string args)
		{
			// The game executable is resolved next to the editor's own assembly and runs with that
			// folder as its working directory. Without shell execute, under Mono the command
			// becomes: mono "<dir>/<GameExe>" <args>.
			string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string exe = Path.Combine(dir, Settings.GameExe);
			bool mono = Type.GetType("Mono.Runtime") != null;
			var psi = new System.Diagnostics.ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args);
			psi.WorkingDirectory = dir;
			psi.UseShellExecute = false;
			System.Diagnostics.Process.Start(psi);
		}

		private void rungameAtCamera_Click(object sender, EventArgs e)
		{
			if (this.currentFile == "")
				this.saveAsToolStripMenuItem_Click(sender, e);
			string modArg = "";
			if (!string.IsNullOrEmpty(this.currMod))
				modArg = "m \"" + this.currMod + "\"";

			if (this.currentFile != "")
			{
				var campos = this.gameView.GetCameraPos();
				// The camera position is rounded by adding 0.5 and truncating: (12.4, 7.6) becomes
				// "sp 12x8". Truncation goes toward zero, so -3.7 gives -3.
				this.StartGame("l \"" + this.currentFile + "\" sp " +
					(int) (campos.X + 0.5f) + "x" + (int) (campos.Y + 0.5f) + " " + modArg);
			}
		}

		/// <summary>
		/// Set by a right-click in any resource list box and read by the two context-menu commands.
		/// </summary>
		private object selItem;

		private void openFileToolStripMenuItem_Click(object sender, EventArgs e)
		{   
			if (this.selItem != null)
			{
				// The item's ToString text is treated as a path relative to the asset folder.
				System.Diagnostics.Process.Start(Path.Combine(this.gameView.AssetPath,
				                                              selItem.ToString()));
			}
		}

		private void openLocationToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.selItem != null)
			{
				// Explorer's "/select," argument opens the folder with the file highlighted.
				// Forward slashes are turned into backslashes for Explorer's path form.
				string argument = "/select, " + Path.Combine(this.gameView.AssetPath,
				                                             selItem.ToString().Replace('/', '\\'));
				System.Diagnostics.Process.Start("explorer.exe", argument);
			}
		}

		private void listBoxMouseDown(object sender, MouseEventArgs e)
		{
			// The cast also works for the tilemap list, because CheckedListBox derives from
			// ListBox.
			var box = (ListBox) sender;
			int clickedItem = box.IndexFromPoint(e.Location);
			// A click outside any item gives -1 and is ignored. Left clicks are not handled here;
			// a right click selects the item under the pointer and opens the context menu there.
			if (clickedItem == -1)
				return;
			if (e.Button == MouseButtons.Right)
			{
				box.SelectedIndex = clickedItem;
				this.selItem = box.SelectedItem;
				this.itemContext.Show(box, e.Location);
			}
		}

		/// <summary>
		/// The zoom handlers map toolStripMenuItem N to zoom 2^(N-2): item 2 gives 1, this item 5
		/// gives 8, and item 9 gives 128.
		/// </summary>
		private void toolStripMenuItem5_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(8f);
		}

		private void toolStripMenuItem6_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(16f);
		}

		private void toolStripMenuItem7_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(32f);
		}

		private void toolStripMenuItem8_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(64f);
		}

		private void toolStripMenuItem9_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(128f);
		}

		private void toolStripMenuItem4_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(4f);
		}

		private void toolStripMenuItem3_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(2f);
		}

		private void toolStripMenuItem2_Click(object sender, EventArgs e)
		{
			this.gameView.SetZoom(1f);
		}

		/// <summary>
		/// The history entry whose snapshot matches the current world. SelectedIndexChanged skips
		/// reloading when the selection lands on it.
		/// </summary>
		private ListViewItem currHistory;

		/// <summary>
		/// Snapshots every layer into an SObject stored in the new entry's Tag. The newest entry is
		/// at index 0, and the list is capped at 50 entries, or 5 after an OutOfMemoryException.
		/// </summary>
		public void AddHistory(string action)
		{
			int maxhist = 50;
			try
			{
				var start = DateTime.Now;
				// The "Kb" figure is the GC heap growth during the snapshot. It is approximate,
				// and it can be negative if a collection runs meanwhile.
				var totalmem = GC.GetTotalMemory(false);
				var save = new SObject();
				foreach (var layer in this.Layers)
					layer.Save(save, this.gameView.world);
				var takenmem = GC.GetTotalMemory(false) - totalmem;
				var taken = DateTime.Now - start;
				var item = new ListViewItem(action);
				item.SubItems.Add(takenmem/1024 + " Kb");
				item.SubItems.Add((int)taken.TotalMilliseconds + " ms");
				item.Tag = save;
				// Set before the new item is selected, so the SelectedIndexChanged event that
				// selection raises finds it current and does not reload the world.
				this.currHistory = item;

				// After undo, every entry newer than the selected one is dropped. For example,
				// with index 2 selected, index 0 is removed twice, and the new entry then goes on
				// top.
				if (this.historyView.SelectedItems.Count > 0)
					for (int i = this.historyView.SelectedItems[0].Index; i > 0; i--)
						this.historyView.Items.RemoveAt(0);

				this.historyView.Items.Insert(0, item);
				this.historyView.Items[0].Selected = true;
			}
			catch (OutOfMemoryException)
			{
				// After running out of memory, only the five newest snapshots are kept. The new
				// entry may not have been inserted.
				maxhist = 5;
			}
			// Removing at index maxhist drops the oldest entries from the end until the count
			// fits.
			while (this.historyView.Items.Count > maxhist)
				this.historyView.Items.RemoveAt(maxhist);
		}

		private void historyView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The event also fires when the selection is cleared, which is ignored.
			if (this.historyView.SelectedItems.Count <= 0) return;
			foreach (ListViewItem item in this.historyView.Items)
				item.BackColor = this.historyView.BackColor;
			// Every row is reset to the normal background, then the selected row is painted
			// CornflowerBlue.
			this.historyView.SelectedItems[0].BackColor = Color.CornflowerBlue;

			if (this.currHistory == this.historyView.SelectedItems[0])
				return;

			// Restoring a snapshot clears the world and loads the stored SObject; the history list
			// itself is left unchanged.
			this.ClearWorld();
			this.OpenWorld((SObject) this.historyView.SelectedItems[0].Tag);
			this.currHistory = this.historyView.SelectedItems[0];
		}

		private void undoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.historyView.SelectedItems.Count <= 0) return;
			// Older entries have higher indexes. Selecting one (with MultiSelect off, the previous
			// selection is dropped) makes SelectedIndexChanged restore it.
			var prevind = this.historyView.SelectedItems[0].Index + 1;
			if (this.historyView.Items.Count <= prevind) return;
			this.historyView.Items[prevind].Selected = true;
		}

		private void redoToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.historyView.SelectedItems.Count <= 0) return;
			// Redo moves one entry toward index 0, the newest.
			var prevind = this.historyView.SelectedItems[0].Index - 1;
			if (prevind < 0) return;
			this.historyView.Items[prevind].Selected = true;
		}

        private void TiltedEditorForm_Deactivate(object sender, EventArgs e)
        {
            // KeyUp for keys released while another window has focus never reaches gameView, so
            // the table is emptied to avoid keys staying marked as pressed.
            this.KeyFilter.Clear();
        }

		public void showAllObjectsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Each layer un-hides its own objects in the current world.
			foreach (var layer in this.Layers)
				layer.ShowAll(this.gameView.world);
		}

		public void hideObjectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Each layer hides the objects it has selected.
			foreach (var layer in this.Layers)
				layer.HideSelected();
		}

		private void selectobjectToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var objs = new List<SelectableObject>();
			foreach (var layer in this.Layers)
			{
				var list = layer.GetSelectableObjects();
				// Layers with nothing selectable return null and are skipped.
				if (list != null)
					foreach (var obj in list)
						objs.Add(new SelectableObject(layer, obj));
			}
			var picker = new ListPicker("Select object", objs);
			if (picker.ShowDialog() == DialogResult.OK)
			{
				var selObject = (SelectableObject) picker.PickedEntry;
				// Switching the tab first fires the tab handler, which makes the owning layer
				// SelectedLayer before it is asked to select the object.
				this.layerTabControl.SelectedTab = selObject.Layer.TabPage;
				selObject.Layer.SelectObject(selObject.Object);
			}
		}

		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var obj = new SObject();
			// Each layer adds its part to one object. The clipboard receives it as XML text, the
			// same format the text branch of paste reads.
			foreach (var layer in this.Layers)
				layer.Copy(obj, this.gameView.world);

			using (var writer = new StringWriter())
			{
				SValue.SaveXML((SValue)obj, writer, "");
				Clipboard.SetText(writer.ToString());
				writer.Close();
			}
		}

		private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// An image on the clipboard takes priority over text. The image branch builds doodads
			// from the picture instead of parsing XML.
			// Mono 6.8 reports an image from another program but cannot fetch it (GetImage gives null).
			if (Clipboard.ContainsImage() && Clipboard.GetImage() != null)
			{
				// If several doodad layers existed, the last one would win; the layer list holds
				// exactly one.
				var doods = (DoodadsEditorLayer)null;
				foreach (var layer in this.Layers)
				{
					if (layer is DoodadsEditorLayer)
						doods = layer as DoodadsEditorLayer;
				}
				// These fixed doodad resources are looked up by path and handed unchanged to
				// ImageWorldLoader, which builds the objects from the image.
				var gw = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_special_pillar.xml");
				var bg1 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_h_8.xml");
				var bg2 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_h_16.xml");
				var bg3 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_v_8.xml");
				var bg4 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_v_16.xml");
				var lft = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_x_x.xml");
				var uwu = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_x_t_up.xml");
				var fdw = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_x_t_dn.xml");
				var rht = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_x_t_l.xml");
				var sge = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_x_t_r.xml");
				var gw2 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_h_cap_r.xml");
				var gw3 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_h_cap_l.xml");
				var gw4 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_v_cap_dn.xml");
				var gw5 = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_v_cap_up.xml");
				var rghttp = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_crn_l_dn.xml");
				var rgh = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_crn_l_up.xml");
				var rft = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_crn_r_dn.xml");
				var ryt = this.gameView.ResourceBank.GetDoodad("doodads/theme_a/a_crn_r_up.xml");
				var imgl = new ImageWorldLoader(doods, gw, bg1, bg2, bg3, bg4, lft, uwu, fdw, rht, sge, gw2, gw3, gw4, gw5, rghttp, rgh, rft, ryt);
				var objs = imgl.LoadImage(Clipboard.GetImage());

				// Every layer is offered the new objects, so the selection becomes exactly what
				// was pasted.
				foreach (var layer in this.Layers)
					layer.SelectObjects(objs);
			}
			else
			{
				SValue value = null;
				try
				{
					// Any parse error is swallowed. Text that is not XML, or whose root is not an
					// object, makes paste return without refreshing or adding history.
					value = SValue.FromXMLString(Clipboard.GetText());
				}
				catch (Exception) {}
				if (value == null || value.Type != SValueType.Object)
					return;
				var loader = new WorldLoader(this.gameView.ResourceBank);
				loader.BeginLoad();
				// Pasted objects are added to the current world; nothing is cleared.
				foreach (var layer in this.Layers)
					layer.Load(loader, value.GetObject(), this.gameView.world);
				Vector2 average = new Vector2();
				var objs = loader.GetLoadedObjects();
				foreach (var obj in objs)
					average += obj.Position;
				// For example, objects at (0,0) and (4,2) average to (2,1); with the camera at
				// (10,10) the offset is (8,9) before snapping. With no loaded objects the average
				// is NaN, but the loops below do nothing.
				average = average / objs.Count;

				// Only the offset is snapped, so the pasted objects keep their spacing relative to
				// each other.
				var offset = TiltedEditorViewControl.SnapToGrid(this.gameView.GetCameraPos() - average);
				foreach (var obj in objs)
					obj.Position += offset;
				foreach (var layer in this.Layers)
					layer.SelectObjects(objs);
			}
			this.RefreshWorld();
			this.AddHistory("Pasted from clipboard");
		}

		private void duplicateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var obj = new SObject();
			foreach (var layer in this.Layers)
				layer.Copy(obj, this.gameView.world);

			var loader = new WorldLoader(this.gameView.ResourceBank);
			loader.BeginLoad();
			foreach (var layer in this.Layers)
				layer.Load(loader, obj, this.gameView.world);

			var objs = loader.GetLoadedObjects();
			if (objs.Count <= 0) return;
			foreach (var layer in this.Layers)
				layer.SelectObjects(objs);
			
			this.RefreshWorld();
			this.AddHistory("Duplicated");
		}

		public void Nudge(int x, int y)
		{
			// With Ctrl held, the selection is first duplicated in place and the copies are
			// selected, so the move below applies to the copies and the originals stay where they
			// were.
			if (Instance.KeyFilter.IsCtrlPressed())
			{
				var obj = new SObject();
				foreach (var layer in this.Layers)
					layer.Copy(obj, this.gameView.world);

				var loader = new WorldLoader(this.gameView.ResourceBank);
				loader.BeginLoad();
				foreach (var layer in this.Layers)
					layer.Load(loader, obj, this.gameView.world);

				var objs = loader.GetLoadedObjects();
				foreach (var layer in this.Layers)
					layer.SelectObjects(objs);
			}
			// The step is measured in grid units: with grid size 0.5, Nudge(1, 0) moves the
			// selection 0.5 along x. No history entry is added here.
			foreach (var layer in this.Layers)
				layer.Nudge(x*this.gameView.GetGridSize(), y*this.gameView.GetGridSize());
			this.RefreshWorld();
		}

		private void rmNormalToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetRenderMode(RenderMode.Normal);
		}

		private void rmShadowsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetRenderMode(RenderMode.Shadows);
		}

		private void rmGlowToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetRenderMode(RenderMode.Glow);
		}

		private void rmAmbientOcclusionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SetRenderMode(RenderMode.AmbientOcclusion);
		}

		private void SetRenderMode(RenderMode rm)
		{
			// Exactly one of the four render-mode items ends up checked.
			this.rmNormalToolStripMenuItem.Checked = rm == RenderMode.Normal;
			this.rmShadowsToolStripMenuItem.Checked = rm == RenderMode.Shadows;
			this.rmGlowToolStripMenuItem.Checked = rm == RenderMode.Glow;
			this.rmAmbientOcclusionToolStripMenuItem.Checked = rm == RenderMode.AmbientOcclusion;

			this.gameView.SetRenderMode(rm);
		}

		private void shortResourceNamesToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.shortResourceNamesToolStripMenuItem.Checked = !this.shortResourceNamesToolStripMenuItem.Checked;
			// DoodadType.ShortNames is a static flag read when items are turned into text.
			// RefreshItems is a protected ListBox method, so it is called through reflection to
			// make four lists redraw their text; the scripting list is not refreshed.
			DoodadType.ShortNames = this.shortResourceNamesToolStripMenuItem.Checked;
			typeof(ListBox).InvokeMember("RefreshItems",
			                             BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
			                             null, this.tilemapListBox, new object[] {});
			typeof(ListBox).InvokeMember("RefreshItems",
			                             BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
			                             null, this.doodadListBox, new object[] {});
			typeof(ListBox).InvokeMember("RefreshItems",
			                             BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
			                             null, this.actorListBox, new object[] {});
			typeof(ListBox).InvokeMember("RefreshItems",
			                             BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
			                             null, this.itemListBox, new object[] {});
		}

		private void randomizeTilesetsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Only tilemap layers take part, and no history entry is added.
			foreach (var layer in this.Layers)
				if (layer is TilemapEditorLayer)
					((TilemapEditorLayer) layer).RandomizeTiles(this.gameView.world);
		}

		public void StepNext(bool ctrl)
		{
			// Forwards only when the selected layer is the scripting layer; otherwise nothing
			// happens.
			var scr = this.SelectedLayer as ScriptingEditorLayer;
			if (scr != null)
				scr.StepNext(ctrl);
		}

		public void StepPrev(bool ctrl)
		{
			var scr = this.SelectedLayer as ScriptingEditorLayer;
			if (scr != null)
				scr.StepPrev(ctrl);
		}

		public void CenterCameraOnSelection()
		{
			if (this.SelectedLayer == null) return;
			var objs = this.SelectedLayer.GetSelectedObjects();
			if (objs == null || objs.Count == 0) return;
			var first = objs[0];
			// Bounds.X/Y are subtracted from the position to get the top-left corner: position
			// (10,5) with bounds (2,3,4,6) gives the rectangle (8,2,4,6).
			var start = new RectangleF(
				first.Position.X - first.Bounds.X,
				first.Position.Y - first.Bounds.Y,
				first.Bounds.Width,
				first.Bounds.Height);
			// The first object is united with itself, which leaves the rectangle unchanged. The
			// union of all the rectangles is passed to the camera.
			foreach (var obj in objs)
			{
				var r = new RectangleF(
					obj.Position.X - obj.Bounds.X,
					obj.Position.Y - obj.Bounds.Y,
					obj.Bounds.Width,
					obj.Bounds.Height);
				start = RectangleF.Union(start, r);
			}
			this.gameView.ExpandCamera(start);
		}

		/// <summary>
		/// Null means the matching list box shows everything. A non-null value is the full list
		/// captured when filtering began.
		/// </summary>
		public List<object> unfilteredTilemaps;
		public List<object> unfilteredDoodads;
		public List<object> unfilteredActors;
		public List<object> unfilteredItems;
		public List<object> unfilteredScripts;

		private void UpdateFilter(ToolStripTextBox filterBox, ListBox listBox, ToolStripButton onlyMod, ref List<object> unfilteredObjs)
		{
			// With empty text and mod-only off, the full list is put back and the saved copy
			// dropped; if it was already null, nothing happens.
			if (filterBox.Text == "" && (onlyMod == null || onlyMod.CheckState != CheckState.Checked))
			{
				if (unfilteredObjs != null)
				{
					listBox.BeginUpdate();
					listBox.Items.Clear();
					listBox.Items.AddRange(unfilteredObjs.ToArray());
					listBox.EndUpdate();
					unfilteredObjs = null;
				}
				return;
			}
			// The full list is captured only once, at the start of filtering. Later keystrokes
			// filter that copy, not the already-narrowed box.
			if (unfilteredObjs == null)
			{
				unfilteredObjs = new List<object>();
				foreach (var item in listBox.Items)
					unfilteredObjs.Add(item);
			}

			bool old = DoodadType.ShortNames;
			// Short names are switched off while matching, so the text is compared against full
			// resource names even when short names are displayed; the old setting is restored
			// afterwards.
			DoodadType.ShortNames = false;

			var items = filterBox.Text.ToLowerInvariant();
			var newitems = new List<object>();
			foreach (var item in unfilteredObjs)
			{
				var itemstr = item.ToString();
				// Matching is a case-insensitive substring test: "WALL" matches any item whose
				// full name contains "wall". With mod-only checked, an item must also be mod data
				// in the resource bank's context.
				if (onlyMod == null || onlyMod.CheckState != CheckState.Checked || this.gameView.ResourceBank.Context.IsModData(itemstr))
					if (itemstr.ToLowerInvariant().Contains(items))
						newitems.Add(item);
			}
			DoodadType.ShortNames = old;

			listBox.BeginUpdate();
			listBox.Items.Clear();
			listBox.Items.AddRange(newitems.ToArray());
			listBox.EndUpdate();

		}
		
		private void filterTilemaps_TextChanged(object sender, EventArgs e)
		{
			this.UpdateFilter(this.filterTilemaps, this.tilemapListBox, this.filterTilemapsMods, ref unfilteredTilemaps);

			// Items re-added to a CheckedListBox come back unchecked, so every shown tileset is
			// checked again after each filter pass.
			for (int i = 0; i < this.tilemapListBox.Items.Count; i++)
				this.tilemapListBox.SetItemChecked(i, true);
		}
		
		private void filterTilemapsMods_CheckStateChanged(object sender, EventArgs e)
		{
			// The event arguments are only passed along; the filter handlers ignore them, as the
			// other mod-only handlers show by passing null.
			this.filterTilemaps_TextChanged(sender, e);
		}
		
		private void filterDoodads_TextChanged(object sender, EventArgs e)
		{
			this.UpdateFilter(this.filterDoodads, this.doodadListBox, this.filterDoodadMods, ref unfilteredDoodads);
		}
		
		private void filterDoodadMods_CheckStateChanged(object sender, EventArgs e)
		{
			this.filterDoodads_TextChanged(null, null);
		}
		
		private void filterCharacters_TextChanged(object sender, EventArgs e)
		{
			this.UpdateFilter(this.filterCharacters, this.actorListBox, this.filterCharactersMods, ref unfilteredActors);
		}
		
		private void filterCharactersMods_CheckStateChanged(object sender, EventArgs e)
		{
			this.filterCharacters_TextChanged(null, null);
		}
		
		private void filterItems_TextChanged(object sender, EventArgs e)
		{
			this.UpdateFilter(this.filterItems, this.itemListBox, this.filterItemMods, ref unfilteredItems);
		}
		
		private void filterItemMods_CheckStateChanged(object sender, EventArgs e)
		{
			this.filterItems_TextChanged(null, null);
		}
		
		private void filterScripts_TextChanged(object sender, EventArgs e)
		{
			this.UpdateFilter(this.filterScripts, this.scriptingListBox, null, ref unfilteredScripts);
		}
		
		private void gameView_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyData includes modifier flags, so Ctrl+A and A are separate entries in the table.
			this.KeyFilter.KeyTable[e.KeyData] = true;
		}

		private void gameView_KeyUp(object sender, KeyEventArgs e)
		{
			this.KeyFilter.KeyTable[e.KeyData] = false;
		}
	}
}
