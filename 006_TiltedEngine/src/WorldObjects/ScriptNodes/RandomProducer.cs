/*
 * Produces Random nodes with Run one off by default. A loaded node reads run-one, treating a
 * missing field as false, then restores its linked nodes from the nodes field through the loader.
 */
using System.Drawing;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class RandomProducer : BaseScriptProducer {
		public override string Name { get { return "Random"; } }

		public RandomProducer(Sprite sprite, Color color)
			: base(sprite, color) {
		}

		public override WorldObject DoProduce() {
			return new Random(icon, color, false);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			var p = param.GetObject();
			var runOne = p.Get("run-one");
			Random o = new Random(icon, color, !runOne.IsNull() && runOne.GetBoolean());
			WorldObjectScriptNodeParameter.Deserialize(p.Get("nodes"), loader, (WorldObjectScriptNodeParameter)o.Parameters[0]);
			return o;
		}
	}
}
