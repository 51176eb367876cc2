/*
 * Produces PlayEffect script nodes. A new node gets an empty effect name and layer 20, while a
 * loaded node reads its effect and layer fields from the saved object.
 */
using System.Drawing;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class PlayEffectProducer : BaseScriptProducer {
		private ResourceBank res;

		public override string Name { get { return "PlayEffect"; } }

		public PlayEffectProducer(Sprite sprite, Color color, ResourceBank res)
			:base(sprite, color) {
			this.res = res;
		}

		public override WorldObject DoProduce() {
			return new PlayEffect(icon, color, res, "", 20);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			var p = param.GetObject();
			return new PlayEffect(icon, color, res, p.Get("effect").GetString(), p.Get("layer").GetInteger());
		}
	}
}
