/*
 * Produces PlayMusic nodes: a new node starts with an empty track name, and a loaded node takes
 * its name from the saved value, which is a plain string.
 */
using System.Drawing;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class PlayMusicProducer : BaseScriptProducer {
		private ResourceBank res;

		public override string Name { get { return "PlayMusic"; } }

		public PlayMusicProducer(Sprite sprite, Color color, ResourceBank res)
			: base(sprite, color) {
			this.res = res;
		}

		public override WorldObject DoProduce() {
			return new PlayMusic(icon, color, res, "");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			return new PlayMusic(icon, color, res, param.GetString());
		}
	}
}
