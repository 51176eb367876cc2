/*
 * Produces PlaySound nodes. A new node has no sound, no loop, 2D playback and range 5. A loaded
 * node treats missing loop and play3d fields as false and a missing range3d as 7, so saves lacking
 * those fields still load.
 */
using System.Drawing;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class PlaySoundProducer : BaseScriptProducer {
		private ResourceBank res;

		public override string Name { get { return "PlaySound"; } }

		public PlaySoundProducer(Sprite sprite, Color color, ResourceBank res)
			: base(sprite, color) {
			this.res = res;
		}

		public override WorldObject DoProduce() {
			return new PlaySound(icon, color, res, "", false, false, 5);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			var p = param.GetObject();
			bool loop = !p.Get("loop").IsNull() && p.Get("loop").GetBoolean();
			bool play3d = !p.Get("play3d").IsNull() && p.Get("play3d").GetBoolean();
			float range3d = p.Get("range3d").IsNull() ? 7 : p.Get("range3d").GetFloat();
			return new PlaySound(icon, color, res, p.Get("sound").GetString(), loop, play3d, range3d);
		}
	}
}
