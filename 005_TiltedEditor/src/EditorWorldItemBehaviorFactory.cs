/*
 * Supplies the behaviors that world objects get inside the editor: items get a neutral behavior,
 * actors get an editor behavior that only reads an optional range marker from their data, and
 * projectiles get none. The same file holds the editor camera behavior. It pans the camera with
 * W/A/S/D, scaled by elapsed time and zoom. It zooms with the mouse wheel while keeping the world
 * point under the cursor fixed.
 */
using System;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldItemBehaviors;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Drawing;

namespace TiltedEditor
{
	/// <summary>
	/// Basically a mock implementation of a WorldItemBehaviorFactory, which is
	/// only meant to provide realistic results for Editor purposes.
	/// An editor can safely assume that any items, actors or projectiles are 
	/// already spawned and are already constructed.
	/// </summary>
	public class EditorWorldItemBehaviorFactory : IWorldObjectBehaviorFactory
	{
		#region Implementation of IWorldItemBehaviorProducer
		public IWorldItemBehavior ProduceItemBehavior(string id, BehaviorData data)
		{
			return new WorldItemNeutralBehavior(id, data);
		}
		#endregion
		#region Implementation of IWorldActorBehaviorProducer
		public IActorBehaviour ProduceActorBehavior(string id, BehaviorData data)
		{
			// The id is ignored, so every actor gets the same editor behavior, built only from its
			// data.
			return new EditorActorBehaviour(data);
		}
		#endregion
		#region Implementation of IWorldProjectileProducer
		/// <summary>
		/// Implements IWorldProjectileProducer.ProduceProjectileBehaviour.
		/// </summary>
		public IProjectileBehavior ProduceProjectileBehavior(string id, BehaviorData behavior)
		{
			return null;
		}
		#endregion
	}


	class EditorActorBehaviour : PassiveActorBehaviour
	{
		public readonly float RangeMarker;
		public EditorActorBehaviour(BehaviorData param) : base(1)
		{
			var rangeMarker = param.Get("editor-range-marker");
			// A missing editor-range-marker entry yields 0; otherwise the stored float is used as
			// is.
			RangeMarker = rangeMarker.IsNull() ? 0 : rangeMarker.GetFloat();
		}
	}

	class EditorCameraBehaviour : ICameraBehaviour
	{
		public void Update(int ms, TiltedEngine.Camera camera)
		{
			var keys = TiltedEditorForm.Instance.KeyFilter;
			// While Ctrl is held, both panning and wheel zoom are skipped for this update.
			if (keys.IsCtrlPressed())
			{
				return;
			}
			
			var move = OpenTK.Vector2.Zero;
			// W wins over S and A wins over D when both keys of a pair are held, so each axis
			// moves by -1, 0 or +1.
			if (keys.IsKeyPressed(System.Windows.Forms.Keys.W)) move.Y -= 1;
			else if (keys.IsKeyPressed(System.Windows.Forms.Keys.S)) move.Y += 1;
			if (keys.IsKeyPressed(System.Windows.Forms.Keys.A)) move.X -= 1;
			else if (keys.IsKeyPressed(System.Windows.Forms.Keys.D)) move.X += 1;

			const float scrollSpeed = 1.5f;
			const float baseScale = 2;
			// The pan speed is ms / 1.5 world units at ScaleFact 2 and shrinks as zoom grows; e.g.
			// holding D for 30 ms at ScaleFact 4 moves X by 30 / 1.5 / 2 = 10.
			camera.X += move.X * ms / scrollSpeed / (camera.ScaleFact / baseScale);
			camera.Y += move.Y * ms / scrollSpeed / (camera.ScaleFact / baseScale);

			if (TiltedEditorForm.Instance.MouseState.WheelDelta != 0)
			{
				// This is the world point under the cursor before zooming: the screen position
				// divided by the scale, plus the camera origin.
				var oldMouseX = TiltedEditorForm.Instance.MouseState.Pos.X / camera.ScaleFact + camera.X;
				var oldMouseY = TiltedEditorForm.Instance.MouseState.Pos.Y / camera.ScaleFact + camera.Y;
				// W and H times ScaleFact give the view size in screen units, which is kept fixed
				// so the world-space size can be recomputed after the scale changes.
				var diagX = camera.W * camera.ScaleFact;
				var diagY = camera.H * camera.ScaleFact;

				// Each wheel step changes the scale by a tenth of itself, clamped to 1..128; e.g.
				// ScaleFact 10 becomes 11 with delta 1 and 9 with delta -1.
				camera.ScaleFact = Math.Min(Math.Max(camera.ScaleFact +
					TiltedEditorForm.Instance.MouseState.WheelDelta * camera.ScaleFact / 10, 1), 128);

				camera.W = diagX / camera.ScaleFact;
				camera.H = diagY / camera.ScaleFact;

				var newMouseX = TiltedEditorForm.Instance.MouseState.Pos.X / camera.ScaleFact + camera.X;
				var newMouseY = TiltedEditorForm.Instance.MouseState.Pos.Y / camera.ScaleFact + camera.Y;
				// Shifting the camera by the difference keeps the world point under the cursor in
				// place, so the zoom centres on the mouse.
				camera.X += oldMouseX - newMouseX;
				camera.Y += oldMouseY - newMouseY;
			}
		}
	}
}
