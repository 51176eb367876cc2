/*
 * World object that carries only a light: it has no sprite, shadows or physics body, sits on layer
 * 20, and does nothing on update, activation or disposal.
 */
using System.Drawing;
using FarseerPhysics.Dynamics;
using OpenTK;
namespace TiltedEngine.WorldObjects {
	public class WorldLight : WorldObject {
		private RectangleF size;
		private Light light;

		public override RectangleF Size { get { return size; } }
		public override RectangleF Bounds { get { return size; } }
		public override int Layer { get { return 20; } }

		public override Color SpriteColor { get { return Color.White; } }
		public override Vector2 Position { get; set; }
		public override Sprite Sprite { get { return null; } }

		public override ShadowShape[] Shadows { get { return null; } }
		public override Body PhysicsBody { get { return null; } }
		public override Light Light { get { return light; } }


		public WorldLight(Light light) {
			// Outside the editor, the bounds come from WorldDoodad.SetBounds, starting from an
			// empty rectangle and the light. In the editor, a fixed one-by-one rectangle at 0.5,
			// 0.5 is used instead, and both Size and Bounds return it.
			if (!TiltedEngine.EnemyHiveMind.InEditor) {
				this.size = new RectangleF(0, 0, 0, 0);
				this.size = WorldDoodad.SetBounds(this.size, this.size, null, light);
			}
			else {
				this.size = new RectangleF(0.5f, 0.5f, 1, 1);
			}

			this.light = light;
		}

		public override void Activate() { }

		public override void Deactivate() { }

		public override void Dispose() { }

		public override bool Update(int ms, WorldNodeLeaf worldNode) { return false; }
	}
}
