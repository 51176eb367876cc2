/*
 * Produces SpawnObject nodes: a new node has an empty object name, and a loaded node reads the
 * name from a plain string, matching SpawnObject's SerializeParameters.
 */
using System.Drawing;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class SpawnObjectProducer : BaseScriptProducer {
		private ResourceBank res;
		
		public override string Name { get { return "SpawnObject"; } }

		public SpawnObjectProducer(Sprite sprite, Color color, ResourceBank res)
			: base(sprite, color) {
			this.res = res;
		}

		public override WorldObject DoProduce() {
			return new SpawnObject(icon, color, res, "");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			return new SpawnObject(icon, color, res, param.GetString());
		}
	}
}
