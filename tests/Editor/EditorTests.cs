/*
 * Drives an editor form that is never shown, through its layers, its history list and its world
 * loaders. EditorFixture builds one form for the whole class and gives it a grid of 1. Every
 * EditorTests instance, one per test under xUnit, swaps in a new empty world leaf at (0, 0). Tests
 * therefore start from an empty world but share the form, its layers and its history. AddLight and
 * Item put objects into the world, and Objects gathers every item of every leaf back out. Private
 * editor members are reached by reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OpenTK;
using TiltedEditor;
using TiltedEditor.Layers;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using Xunit;

namespace Tests.Editor
{
	/// <summary>
	/// One editor form for all tests (WinForms needs an X display).
	/// </summary>
	public class EditorFixture
	{
		public TiltedEditorForm Form;
		public ListView History;

		public EditorFixture()
		{
			new PhysicsSystem(null);
			Form = new TiltedEditorForm(new TiltedEditorSettings { GameEvents = new string[0] });
			// The history list reports selection changes (undo and redo work through them) only once
			// its window exists; the form itself is never shown.
			History = (ListView)typeof(TiltedEditorForm).GetField("historyView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
			IntPtr handle = History.Handle;
			// With a grid of 1 the snapped positions in these tests stay on whole units, such as
			// the drag to (-5, 7) below.
			Form.SetGridSize(1f);
		}
	}

	public class EditorTests : IClassFixture<EditorFixture>
	{
		TiltedEditorForm form;
		ListView history;
		LightingLayer lights;

		public EditorTests(EditorFixture fixture)
		{
			form = fixture.Form;
			history = fixture.History;
			// Single() fails unless the form has exactly one lighting layer.
			lights = form.Layers.OfType<LightingLayer>().Single();
			form.gameView.world = new WorldNodeLeaf(null, new Point(0, 0));
		}

		/// <summary>
		/// Spawns a light from the lighting layer, places it, and adds it through WorldManagement.
		/// It then refreshes the form so the editor sees the new object.
		/// </summary>
		WorldObject AddLight(float x, float y)
		{
			WorldObject light = lights.SpawnItem();
			light.Position = new Vector2(x, y);
			WorldManagement.Instance.AddItem(lights, light);
			form.RefreshWorld();
			return light;
		}

		List<WorldObject> Objects()
		{
			var all = new List<WorldObject>();
			form.gameView.world.ExecuteOnAllChildLeafs(leaf => all.AddRange(leaf.Items));
			return all;
		}

		/// <summary>
		/// Places a neutral world item at (x, y) whose behavior data under id holds param = value;
		/// door and key types and food hp are read from it.
		/// </summary>
		static WorldItem Item(WorldNode world, string id, string param, int value, float x, float y)
		{
			var data = new SObject();
			data[param] = value;
			var sprite = new Sprite(null, new SpriteFrames(Tuple.Create(100, new Point(8, 8), new Rectangle(0, 0, 16, 16))), 1 / 8f);
			var item = new WorldItem(sprite, null, new WorldItemNeutralBehavior(id, new BehaviorData(id, data, null)), new CollisionModel(false, true, false, 0, 1), null, null);
			item.Position = new Vector2(x, y);
			world.Place(x, y, item, false);
			return item;
		}

		[Fact]
		public void InfoTextCountsATouchingGroupOfDoorsOnce()
		{
			WorldNode world = form.gameView.world;
			// 2x2 doors: two of type 1 side by side, one of type 1 apart, one of type 2 touching them.
			Item(world, "door", "type", 1, 0, 0);
			Item(world, "door", "type", 1, 2, 0);
			Item(world, "door", "type", 1, 8, 0);
			Item(world, "door", "type", 2, 4, 0);
			Item(world, "key", "type", 1, 0, 6);
			Item(world, "food", "hp", 25, 2, 6);
			Item(world, "food", "hp", 10, 4, 6);
			form.RefreshWorld();

			var text = new StringBuilder();
			// CreateInfoText is a private static method of the game editor's Program, and it
			// appends its summary to the builder.
			Assembly.Load("ARPGEditor").GetType("ARPGEditor.Program").GetMethod("CreateInfoText", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, new object[] { world, text });

			// Two food items: 25 + 10 = 35 hp.
			Assert.Contains("Food: 35 (2)", text.ToString());
			Assert.Contains("Keys: 0  1  0  ", text.ToString());
			// The type 1 doors at x 0 and 2 touch and count as one group, and the lone one at 8 as
			// another, giving 2. The type 2 door at 4 counts under its own type, giving 1.
			Assert.EndsWith("Doors: 0  2  1  ", text.ToString());
		}

		[Fact]
		public void LayerSaveThenLoadKeepsItsObjects()
		{
			AddLight(1, 2);
			AddLight(-3, 4);
			var save = new SObject();
			lights.Save(save, form.gameView.world);

			// Loading goes into a fresh empty world, so only what the save holds can appear.
			form.gameView.world = new WorldNodeLeaf(null, new Point(0, 0));
			var loader = new WorldLoader(null);
			loader.BeginLoad();
			lights.Load(loader, save, form.gameView.world);

			// The positions are sorted by X so the check does not depend on the order in which the
			// load places them.
			var loaded = Objects().OfType<WorldLight>().Select(l => l.Position).OrderBy(p => p.X).ToArray();
			Assert.Equal(new[] { new Vector2(-3, 4), new Vector2(1, 2) }, loaded);
		}

		[Fact]
		public void PastedImageBecomesWallPiecesThatJoinTheirNeighbours()
		{
			string[] names = { "pillar", "h_8", "h_16", "v_8", "v_16", "x_x", "x_t_up", "x_t_dn", "x_t_l", "x_t_r", "h_cap_r", "h_cap_l", "v_cap_dn", "v_cap_up", "crn_l_dn", "crn_l_up", "crn_r_dn", "crn_r_up" };
			var sprite = new Sprite(null, new SpriteFrames(Tuple.Create(100, new Point(4, 4), new Rectangle(0, 0, 8, 8))), 1 / 8f);
			// The constructor takes the doodads layer followed by one DoodadType per name, in the
			// order of names.
			object[] args = new object[] { form.Layers.OfType<DoodadsEditorLayer>().Single() }
				.Concat(names.Select(n => new DoodadType(n, sprite, 0, null, null, null, null, null, null, false, 0, 0, null))).ToArray();
			var loader = (ImageWorldLoader)Activator.CreateInstance(typeof(ImageWorldLoader), args);
			// A wall along the top, four pixels wide, and one down the left, three pixels high.
			var image = new Bitmap(4, 3);
			foreach (var p in new[] { new Point(0, 0), new Point(1, 0), new Point(2, 0), new Point(3, 0), new Point(0, 1), new Point(0, 2) })
				image.SetPixel(p.X, p.Y, Color.Black);

			List<WorldObject> walls = loader.LoadImage(image);

			// Positions are taken relative to the first piece, so the image's placement in the
			// world does not matter.
			Vector2 corner = walls[0].Position;
			var pieces = walls.Select(w => w.Producer.Name + " " + (w.Position - corner)).ToArray();
			// The two-way corner at the top left becomes crn_l_up. The pixels at x 1 and 2 become
			// one h_16, the row ends in h_cap_r, and the column below is v_8 then v_cap_dn.
			Assert.Equal(new[] { "crn_l_up (0, 0)", "h_16 (1, 0)", "h_cap_r (3, 0)", "v_8 (0, 1)", "v_cap_dn (0, 2)" }, pieces);
		}

		[Fact]
		public void UndoRestoresThePreviousSnapshotAndRedoTheNext()
		{
			AddLight(1, 1);
			// Each AddHistory call records a snapshot of the world as it is at that point.
			form.AddHistory("one light");
			AddLight(5, 5);
			form.AddHistory("two lights");
			MethodInfo undo = typeof(TiltedEditorForm).GetMethod("undoToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance);
			MethodInfo redo = typeof(TiltedEditorForm).GetMethod("redoToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance);

			// The menu click handlers are called directly, with a null sender and null arguments.
			undo.Invoke(form, new object[] { null, null });
			Assert.Equal(new[] { new Vector2(1, 1) }, Objects().Select(o => o.Position));

			redo.Invoke(form, new object[] { null, null });
			Assert.Equal(2, Objects().Count);
		}

		[Fact]
		public void ChangedLayerOfADoodadIsInItsHistorySnapshot()
		{
			var doodads = form.Layers.OfType<DoodadsEditorLayer>().Single();
			var sprite = new Sprite(null, new SpriteFrames(Tuple.Create(100, new Point(4, 4), new Rectangle(0, 0, 8, 8))), 1 / 8f);
			WorldObject doodad = new DoodadType("torch", sprite, 10, null, null, null, null, null, null, false, 0, 0, null).Produce(Vector2.Zero);
			WorldManagement.Instance.AddItem(doodads, doodad);
			form.RefreshWorld();
			doodads.Selected();
			doodads.SelectObjects(new[] { doodad });

			// Moves the selected doodad to layer 5, which must update the latest history snapshot.
			doodads.SetLayer(5);

			// Redo reloads this snapshot, so it must hold the new layer.
			var snapshot = (SObject)history.Items[0].Tag;
			// The path runs through the doodads layer's object and its doodads array to the first
			// entry and that entry's layer.
			Assert.Equal(5, snapshot.Get("doodads").GetObject().Get("doodads").GetArray()[0].GetObject().Get("layer").GetInteger());
		}

		[Fact]
		public void DraggedObjectAtANegativeGridLineKeepsItsColumn()
		{
			WorldObject light = AddLight(-5, 5);
			lights.Selected();
			lights.SelectObjects(new[] { light });
			// The form makes its key filter as it loads; this one is never shown.
			form.KeyFilter = new KeyMessageFilter();

			// The first update presses the left button on the light at (-5, 5). The second keeps
			// it held and moves to (-5, 7); the light must stay in column -5 and follow by 2.
			lights.Update(0, null, new MouseEditorState { LeftPress = true, LeftDown = true, WorldPos = new Vector2(-5, 5) }, form.gameView.world);
			lights.Update(0, null, new MouseEditorState { LeftDown = true, WorldPos = new Vector2(-5, 7) }, form.gameView.world);

			Assert.Equal(new Vector2(-5, 7), light.Position);
		}
	}
}
