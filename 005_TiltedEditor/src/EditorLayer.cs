using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.WorldObjects.ScriptNodes;
using static TiltedEngine.WorldSaver;
using OpenTK;

namespace TiltedEditor
{
	/// <summary>
	/// Default layer. Some basic functionality defined here.
	/// </summary>
	abstract public class EditorLayer
	{
		public TabPage TabPage { get; private set; }

		private ToolStripMenuItem activateMenuItem;

		private bool rendered;
		public bool Rendered { get { return rendered; } }
		protected bool Active;

		public EditorLayer(ToolStripMenuItem renderedMenuItem,
							ToolStripMenuItem activateMenuItem, TabPage tabPage)
		{
			TabPage = tabPage;

			// Layers start visible, matching the checked menu item.
			rendered = true;

			renderedMenuItem.Checked = true;
			renderedMenuItem.Click += (o, e) =>
				{
				   // GetRenderables and Draw skip the layer while this is false.
				   rendered = !rendered;
				   renderedMenuItem.Checked = rendered;
				};

			this.activateMenuItem = activateMenuItem;
			this.activateMenuItem.Click += (object o, EventArgs e) =>
				{
					// This only switches the tab and does not itself call Selected.
					TiltedEditorForm.Instance.layerTabControl.SelectedTab = tabPage;
				};

			// A virtual call from the base constructor runs any override before the subclass
			// constructor body. Overrides must cope with unset fields, which is why ObjectLayer
			// tests selectedItems for null.
			Deselected();
		}

		public virtual void Selected()
		{
			activateMenuItem.Checked = true;
			TiltedEditorForm.Instance.layerTabControl.SelectedTab = TabPage;
			Active = true;
		}

		public virtual void Deselected()
		{
			activateMenuItem.Checked = false;
			Active = false;
		}

		abstract public void Initialize();


		/// <summary>
		/// Gets the objects of this layer that are to be rendered.
		/// </summary>
		abstract public List<WorldObject> OnGetRenderables(Camera cam, WorldNode world);

		/// <summary>
		/// Gets the renderables.
		/// </summary>
		public List<WorldObject> GetRenderables(Camera cam, WorldNode world)
		{
			if(rendered)
			{
				return OnGetRenderables(cam, world);
			}

			// Hidden layers return null rather than an empty list, so callers must check for it.
			return null;
		}

		/// <summary>
		/// Called when needing to draw this layer. Can't be relied to draw world nodes!
		/// </summary>
		abstract public void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState);

		/// <summary>
		/// Draw this instance. THIS METHOD SHOULD NOT BE EXPECTED TO DRAW WORLDNODES CONTENT!
		/// </summary>
		public void Draw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
		{
			if(rendered)
			{
				OnDraw(cam, world, mouseState, drawState);
			}
		}

		/// <summary>
		/// Updates the layer with a given time passed, camera, mouse state and world.
		/// </summary>
		abstract public void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world);

		/// <summary>
		/// Deletes the selected objects of this layer
		/// </summary>
		virtual public void Delete(WorldNode world)
		{
		}

		/// <summary>
		/// Nudges the selected objects of this layer
		/// </summary>
		virtual public void Nudge(float x, float y)
		{
		}

		/// <summary>
		/// Notification of a resized editor area.
		/// </summary>
		virtual public void Resize(int w, int h)
		{
		}

		/// <summary>
		/// Makes all objects within this layer visible.
		/// </summary>
		public virtual void ShowAll(WorldNode world)
		{
		}

		/// <summary>
		/// Makes all selected objects of this layer invisible.
		/// </summary>
		virtual public void HideSelected()
		{
		}

		/// <summary>
		/// Saves this layer.
		/// </summary>
		abstract public void Save(SObject save, WorldNode world);

		/// <summary>
		/// Copies this selected.
		/// </summary>
		virtual public void Copy(SObject save, WorldNode world)
		{
		}

		/// <summary>
		/// Clears stuff.
		/// </summary>
		abstract public void Clear();

		/// <summary>
		/// Loads stuff.
		/// </summary>
		abstract public void Load(WorldLoader loader, SObject save, WorldNode world);


		/// <summary>
		/// Gets all objects that are theoretically selectable by the user.
		/// Enumeration of EditorEntities, other objects may also be returned.
		/// Note: unlike other methods here, this one might be slow.
		/// </summary>
		virtual public IEnumerable GetSelectableObjects()
		{
			// Layers without selectable objects return null, not an empty sequence.
			return null;
		}

		/// <summary>
		/// Gets the objects that are currently selected
		/// </summary>
		/// <returns>The selected objects.</returns>
		public virtual IList<WorldObject> GetSelectedObjects()
		{
			return null;
		}

		/// <summary>
		/// Retrieves from the layer the object associated with the specified
		/// 'obj' and sets it to be selected.
		/// 'obj' is an implementation-specific value. Object layers expect
		/// 'obj' to be a WorldObjectProducers.IWorldItemProducer.
		/// </summary>
		virtual public void SelectObject(object obj)
		{
			// Layers that don't override this throw on any SelectObject call.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Selects a list of objects.
		/// </summary>
		/// <param name="objs">The objects to select. Pass a null value to unselect all.</param>
		virtual public void SelectObjects(IEnumerable<WorldObject> objs)
		{
		}
	}
}
