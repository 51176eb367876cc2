/*
 * Places objects that editor layers spawn into the view's world at the objects' own coordinates,
 * then registers each one with the layer it came from. Layers reach it through the static Instance
 * field.
 */
using System.Collections.Generic;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using OpenTK;

namespace TiltedEditor
{
	/// <summary>
	/// Manages all items, actors and projectiles.
	/// </summary>
	public class WorldManagement
	{
		public static WorldManagement Instance;

		TiltedEditorViewControl gameView;

		public WorldManagement(TiltedEditorViewControl gameView)
		{
			this.gameView = gameView;
			Clear();
		}

		public void Clear()
		{
		}

		public void AddItem(EditorLayer layer, WorldObject obj)
		{
			// The object goes into the world at its current Position, so any snapping has to be
			// done before AddItem is called.
			gameView.world.Place(obj.Position.X, obj.Position.Y, obj, false);
			RegisterItem(layer, obj);
		}

		public void RegisterItem(EditorLayer layer, WorldObject obj)
		{
		}

		public void SelectItems(List<WorldObject> selectedItems)
		{
		}

	}
}
