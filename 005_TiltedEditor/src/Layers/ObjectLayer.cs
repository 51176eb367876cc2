/*
 * Provides shared mouse editing for layers whose contents are world objects. While the layer is
 * active, each Update turns right-clicks into spawning and dragging a new object, turns
 * left-clicks into picking, box selection or moving the selection, and records history entries on
 * release. Subclasses decide which objects belong to the layer, how new ones are made and how they
 * are saved; IsValidItem combines their check with the Hidden flag and gates every selection.
 * selectedItems is the selection that drawing, hiding, deleting, nudging and copying act on.
 * selectedItemsRealPos keeps each moved object's start position for one drag.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using OpenTK;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using static TiltedEngine.WorldSaver;
using TiltedEngine.WorldObjects.ScriptNodes;
using TiltedEditor.Layers;

namespace TiltedEditor.Layers
{
	/// <summary>
	/// Provides basic functionality shared between item, baddie and projectile layer.
	/// </summary>
	abstract public class ObjectLayer : EditorLayer
	{
		// A list of all the currently selected objects
		protected List<WorldObject> selectedItems;

		/// <summary>
		/// Maps currently selected items to their "real" position, i.e. without snapping to grid.
		/// Since an item can both move by translating or by setting position directly, we have to track this extra value.
		/// </summary>
		Dictionary<WorldObject, Vector2> selectedItemsRealPos = new Dictionary<WorldObject, Vector2>();
		
		// selection mode
		protected bool selecting;
		// left mouse button used to press on screen controls, so never work with mouse left as world-input
		protected bool lmbConsumed;

		/// <summary>
		/// World position where the left button went down; drag offsets and selection rectangles
		/// are measured from it.
		/// </summary>
		protected Vector2 pressPos;

		protected Drawer drawer;

		// is the user currently moving objects?
		protected bool moving;

		/// <summary>
		/// Noun that is appended to history entries such as "Moved " and "Deleted ".
		/// </summary>
		abstract protected string ActionObjectName { get; }

		abstract public override IEnumerable GetSelectableObjects();
		
		abstract public WorldObject SpawnItem();
		
		abstract public void SelectItemType(IWorldItemProducer obj);
		
		abstract public bool CheckIsValidItem(WorldObject obj);
		
		abstract public IWorldItemProducer GetItemProducer(string name);
		
		/// <summary>
		/// Writes the layer's objects to save, and filter decides per object which ones are
		/// included; this lets Save and Copy share one implementation.
		/// </summary>
		abstract protected void DoSave(SObject save, WorldNode world, SaveFilter filter);


		protected ObjectLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
			: base(renderedMenuItem, activateMenuItem, tabPage)
		{
			selectedItems = new List<WorldObject>();
			moving = false;
		}

		public override void Initialize()
		{
			// The drawer is created here and not in the constructor, so OnDraw depends on
			// Initialize having run.
			drawer = new Drawer();
		}

		public override void Selected()
		{
			base.Selected();
		}

		public override void Deselected()
		{
			base.Deselected();

			// The base constructor calls Deselected before this class's constructor assigns
			// selectedItems, so the list is still null on that first call.
			if(selectedItems != null)
			{
				ClearSelectedItems();
			}

			moving = false;
			selecting = false;
		}

		public override void Clear()
		{
			if(selectedItems != null)
			{
				ClearSelectedItems();
			}
			
			moving = false;
			selecting = false;
		}


		/// <summary>
		/// Gets it's items from the leaves in range of the camera.
		/// </summary>
		public override List<WorldObject> OnGetRenderables(Camera cam, WorldNode world)
		{
			var leaves = new List<WorldNodeLeaf>();

			// A margin of 10 world units around the view makes objects that straddle the view's
			// edge still come back.
			world.GetNodesWithin(leaves, new System.Drawing.RectangleF(cam.X - 10, cam.Y - 10, cam.W + 20, cam.H + 20));

			var ret = new List<WorldObject>();
			foreach(var leaf in leaves)
			{
				foreach(var item in leaf.Items)
				{
					if(IsValidItem(item))
					{
						ret.Add(item);
					}
				}
			}

			return ret;
		}

		public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
		{
			// Every overlay is drawn in the BeforeParallaxes pass; other passes draw nothing here.
			if(drawState != DrawState.BeforeParallaxes)
			{
				return;
			}

			drawer.Begin(null, BlendMode.AlphaBlend);

			foreach(var i in selectedItems)
			{
				Sprite sp = i.Sprite;
				// Position minus Size gives the top-left corner, and the box is sized from the
				// sprite frame times the sprite scale; each selected sprite is drawn again, tinted
				// gray.
				var pos = new Vector2(i.Position.X - i.Size.X, i.Position.Y - i.Size.Y);
				var width = sp.Frame.Width * sp.Scale;
				var height = sp.Frame.Height * sp.Scale;
				drawer.DrawSprite(sp.Texture, new System.Drawing.RectangleF(pos.X, pos.Y, width, height), sp.Frame, System.Drawing.Color.Gray);
			}

			drawer.End();

			drawer.Begin(null, BlendMode.AlphaBlend);

			foreach(var i in selectedItems)
			{
				var selpos = new Vector2(i.Position.X - i.Size.X, i.Position.Y - i.Size.Y);
				drawer.DrawRectangle(selpos, i.Sprite.Frame.Width * i.Sprite.Scale, i.Sprite.Frame.Height * i.Sprite.Scale, 1, System.Drawing.Color.LimeGreen);
			}

			foreach(var i in selectedItems)
			{
				// A small red cross, 0.25 world units wide, marks each object's Position.
				drawer.DrawLine(new Vector2(i.Position.X - 0.125f, i.Position.Y), new Vector2(i.Position.X + 0.125f, i.Position.Y), 1, System.Drawing.Color.Red);
				drawer.DrawLine(new Vector2(i.Position.X, i.Position.Y - 0.125f), new Vector2(i.Position.X, i.Position.Y + 0.125f), 1, System.Drawing.Color.Red);
			}

			drawer.End();

			drawer.Begin(null, BlendMode.AlphaBlend);

			if(mouseState.LeftDown && Active && !moving)
			{
				// This is the rubber-band rectangle, shown while the left button is held on the
				// active layer and no move is under way; Min and Max normalise it so that dragging
				// up or left still gives a positive width and height.
				float x = Math.Min(pressPos.X, mouseState.WorldPos.X),
					  y = Math.Min(pressPos.Y, mouseState.WorldPos.Y),
					  width = Math.Max(pressPos.X, mouseState.WorldPos.X) - x,
					  height = Math.Max(pressPos.Y, mouseState.WorldPos.Y) - y;

				drawer.DrawRectangle(new Vector2(x, y), width, height, 2, System.Drawing.Color.LimeGreen);
			}

			drawer.End();
		}


		/// <summary>
		/// Determines if a certain point is located inside an item.
		/// </summary>
		protected bool ItemClicked(Vector2 mousePos, WorldObject obj)
		{
			if(obj.Hidden)
			{
				return false;
			}

			// The point is converted to 0..1 coordinates over the object's box: adding Size moves
			// the origin to the top-left corner, and dividing by Width and Height normalises. E.g.
			// with Position (10,10), Size X, Y, Width and Height all 2, the point (9,11) gives
			// (0.5, 1.5), which is outside on Y.
			var inItemPos = mousePos - obj.Position;

			inItemPos += new Vector2(obj.Size.X, obj.Size.Y);
			inItemPos.X /= obj.Size.Width;
			inItemPos.Y /= obj.Size.Height;

			if(inItemPos.X < 0 || inItemPos.X > 1 || inItemPos.Y < 0 || inItemPos.Y > 1)
			{
				return false;
			}

			Sprite sp = obj.Sprite;

			if(obj is BaseScriptNode)
			{
				return true;
			}
			else
			{
				// in our editor world we currently don't support hit-detection
				return !TiltedEditorForm.Instance.KeyFilter.IsKeyPressed(Keys.Q) || true;
			}
		}


		/// <summary>
		/// Both collections are cleared together, so no stale start positions survive a change of
		/// selection.
		/// </summary>
		protected void ClearSelectedItems()
		{
			selectedItems.Clear();
			selectedItemsRealPos.Clear();
		}


		/// <summary>
		/// Replaces the selection with the valid items of objs; objects of other kinds and hidden
		/// objects are dropped.
		/// </summary>
		public override void SelectObjects(IEnumerable<WorldObject> objs)
		{
			ClearSelectedItems();
			foreach(var obj in objs)
			{
				if(IsValidItem(obj))
				{
					selectedItems.Add(obj);
				}
			}
		}

		public override void SelectObject(object obj)
		{
			// A non-null obj that is not an IWorldItemProducer throws InvalidCastException here.
			SelectItemType((IWorldItemProducer)obj);
		}

		public override IList<WorldObject> GetSelectedObjects()
		{
			// Returns the live list and not a copy, so callers see the layer's selection and can
			// change it.
			return selectedItems;
		}


		/// <summary>
		/// Is it valid to work with this node?
		/// </summary>
		public bool IsValidItem(WorldObject obj)
		{
			if(obj.Hidden)
			{
				return false;
			}

			return CheckIsValidItem(obj);
		}

		/// <summary>
		/// Does mouse control, so spawning/deleting/moving/selecting items.
		/// </summary>
		public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world)
		{
			if(!Active)
			{
				return;
			}
			
			// Release is handled first, so on a release frame the drag ends and its history entry
			// is written before anything else reacts.
			if(mouseState.LeftRelease)
			{
				if(moving)
				{
					TiltedEditorForm.Instance.AddHistory("Moved " + ActionObjectName);
				}

				moving = false;
				selecting = false;
				lmbConsumed = false;
				// Forgetting the start positions here makes the next drag start from where the
				// objects now stand.
				selectedItemsRealPos.Clear();
			}
			
			// Ctrl+Alt, or a left press taken by on-screen controls, skips all spawning, selecting
			// and moving.
			if((TiltedEditorForm.Instance.KeyFilter.IsAltPressed() && TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed()) || lmbConsumed)
			{
				// Concentrate on adjusting the camera.
				return;
			}

			if(mouseState.RightPress)
			{
				// Spawn a new object

				var ret = SpawnItem();
				// Nothing happens when SpawnItem returns null; otherwise the new object becomes
				// the only selection and is placed in the world.
				if(ret != null)
				{
					ClearSelectedItems();
					selectedItems.Add(ret);
					WorldManagement.Instance.AddItem(this, ret);
					WorldManagement.Instance.SelectItems(selectedItems);
				}
			}

			if(mouseState.RightDown)
			{
				// Drag of the latest spawned object

				if(selectedItems.Count == 1)
				{
					// While the right button is held, a single selected object, normally the one
					// just spawned, follows the grid-snapped mouse position.
					selectedItems[0].Position = TiltedEditorViewControl.SnapToGrid(mouseState.WorldPos);
				}
			}

			if(mouseState.RightRelease)
			{
				// Drag stop. The spawn is added to the history-stack now.
				TiltedEditorForm.Instance.AddHistory("Spawned " + ActionObjectName);
			}

			if(mouseState.LeftPress)
			{
				pressPos = mouseState.WorldPos;

				// A new selection is assumed at first; the loop below cancels it when the press
				// lands on an already selected item, so that the press starts a move instead. With
				// Ctrl held the check is skipped and the press always selects.
				selecting = true;

				// Check if we're selecting currently selected items, because in such a case
				// we want to move those items, not to deselect

				if(!TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
				{
					foreach(var item in selectedItems)
					{
						if(ItemClicked(mouseState.WorldPos, item))
						{
							selecting = false;
						}
					}
				}

				if(selecting)
				{
					var list = new List<WorldObject>();

					if(TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
					{
						list.AddRange(selectedItems);
					}

					ClearSelectedItems();

					var unsorted = new List<WorldObject>();

					// A zero-sized rectangle picks the objects at the press point.
					world.PickObject(unsorted, new System.Drawing.RectangleF(pressPos.X, pressPos.Y, 0, 0));

					// Sort by layer, then by y, descending
					unsorted.Sort((a, b) =>
					{
						// Higher layers come first, then larger Y within a layer, so the topmost
						// candidate is tested first.
						if(a.Layer == b.Layer)
						{
							return b.Position.Y.CompareTo(a.Position.Y);
						}
						else
						{
							return b.Layer.CompareTo(a.Layer);
						}
					});

					foreach(var item in unsorted)
					{
						// Only the first valid hit counts. With Ctrl it toggles that item in the
						// kept selection; without Ctrl the list is empty, so the item becomes the
						// only selection. Clearing selecting turns the rest of this press into a
						// move.
						if(IsValidItem(item) && ItemClicked(pressPos, item))
						{
							if(list.Contains(item))
							{
								list.Remove(item);
							}
							else
							{
								list.Add(item);
							}
							selecting = false;
							break;
						}
					}

					selectedItems.AddRange(list);
					WorldManagement.Instance.SelectItems(selectedItems);

					// Alt-click also makes the clicked object's producer the current spawn type.
					if(selectedItems.Count > 0 && TiltedEditorForm.Instance.KeyFilter.IsAltPressed())
					{
						SelectItemType(selectedItems[0].Producer);
					}
				}
			}

			if(mouseState.LeftDown)
			{
				if(selecting)
				{
					float x = Math.Min(pressPos.X, mouseState.WorldPos.X),
						  y = Math.Min(pressPos.Y, mouseState.WorldPos.Y),
						  width = Math.Max(pressPos.X, mouseState.WorldPos.X) - x,
						  height = Math.Max(pressPos.Y, mouseState.WorldPos.Y) - y;

					// A drag of less than 0.1 world units from the press counts as a click and not
					// as a box.
					if((pressPos - mouseState.WorldPos).Length < 0.1f)
					{
						// One item, click

						var list = new List<WorldObject>();

						world.PickObject(list, new System.Drawing.RectangleF(x, y, width, height));
						// The largest Y comes first, and only the first valid object is kept.
						list.Sort((a, b) => b.Position.Y.CompareTo(a.Position.Y));

						ClearSelectedItems();

						foreach(var item in list)
						{
							if(IsValidItem(item))
							{
								selectedItems.Add(item);
								break;
							}
						}

						WorldManagement.Instance.SelectItems(selectedItems);
					}
					else
					{
						// Select a whole bunch of items

						var list = new List<WorldObject>();

						// Each frame of a box drag rebuilds the selection from the whole
						// rectangle, which drops any items kept with Ctrl.
						world.PickObject(list, new System.Drawing.RectangleF(x, y, width, height));

						ClearSelectedItems();
						foreach(var item in list)
						{
							if(IsValidItem(item))
							{
								selectedItems.Add(item);
							}
						}

						WorldManagement.Instance.SelectItems(selectedItems);
					}
				}
				else if(!lmbConsumed)
				{
					// offset points from the mouse back to the press point, so subtracting it
					// moves the objects along with the mouse.
					var offset = pressPos - mouseState.WorldPos;

					// Movement under 0.01 world units is ignored, so a plain click does not shift
					// objects.
					if(offset.Length > 0.01f)
					{
						// Move an entire bunch of items

						if(selectedItems.Count == 1)
						{
							var item = selectedItems[0];
							Vector2 orgPos;
							// The start position is stored on the first frame of the drag; later
							// frames recompute from it and not from the already snapped position,
							// so snapping does not build up drift.
							if (!selectedItemsRealPos.TryGetValue(item, out orgPos))
							{
								orgPos = item.Position;
								selectedItemsRealPos[item] = orgPos;
							}
							item.Position = TiltedEditorViewControl.SnapToGrid(orgPos - offset);
						}
						else
						{
							// With several items the offset is snapped instead of each position,
							// so the items keep their spacing to each other even when they are off
							// the grid.
							offset = TiltedEditorViewControl.SnapToGrid(offset);
							foreach(var item in selectedItems)
							{
								Vector2 orgPos;
								if (!selectedItemsRealPos.TryGetValue(item, out orgPos))
								{
									orgPos = item.Position;
									selectedItemsRealPos[item] = orgPos;
								}
								item.Position = orgPos - offset;
							}
						}

						moving = true;
					}
				}
			}
		}

		public override void ShowAll(WorldNode world)
		{
			// Unhides every object of this layer's kind in the whole world, not only those near
			// the camera; CheckIsValidItem is called directly because IsValidItem rejects hidden
			// objects.
			world.ExecuteOnAllChildLeafs(leaf =>
			{
				foreach(var item in leaf.Items)
				{
					if(CheckIsValidItem(item))
					{
						item.Hidden = false;
					}
				}
			});
		}

		public override void HideSelected()
		{
			if(!Active)
			{
				return;
			}

			// Hidden objects are then skipped by IsValidItem and ItemClicked, so they cannot be
			// picked until ShowAll.
			foreach(var item in selectedItems)
			{
				item.Hidden = true;
			}

			ClearSelectedItems();
		}

		public override void Delete(WorldNode world)
		{
			if(!Active || selectedItems.Count == 0)
			{
				return;
			}

			foreach(var item in selectedItems)
			{
				world.Remove(item);
			}

			ClearSelectedItems();

			// Removal takes effect on the next world update; the snapshot must not hold the items.
			TiltedEditorForm.Instance.RefreshWorld();
			TiltedEditorForm.Instance.AddHistory("Deleted " + ActionObjectName);
		}

		public override void Nudge(float x, float y)
		{
			if(!Active || selectedItems.Count == 0)
			{
				return;
			}

			// Nudge changes positions directly, so any stored drag start positions would be stale;
			// the offset is applied without snapping.
			selectedItemsRealPos.Clear();
			var offset = new Vector2(x, y);
			foreach(var item in selectedItems)
			{
				item.Position += offset;
			}

			TiltedEditorForm.Instance.AddHistory("Nudged " + ActionObjectName);
		}

		public override void Save(TiltedEngine.SObject save, WorldNode world)
		{
			// Save keeps every object, while Copy keeps only the selected ones through the same
			// DoSave.
			DoSave(save, world, obj => true);
		}

		public override void Copy(TiltedEngine.SObject save, WorldNode world)
		{
			if (!Active)
			{
				return;
			}

			DoSave(save, world, obj => selectedItems.Contains(obj) );
		}
	}
}
