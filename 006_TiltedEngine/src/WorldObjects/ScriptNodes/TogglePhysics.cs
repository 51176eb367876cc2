/*
 * Script node that turns physics on or off, or flips it, for a set of linked doodads. The mode is
 * one of the three names in states and is saved as its index. The doodad links are saved through
 * WorldObjectScriptNodeParameter.
 */
using System.Drawing;
using TiltedEngine.Networking;

namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class TogglePhysics : BaseScriptNode {
		/// <summary>
		/// The order fixes the saved index: 0 is Enable, 1 Disable and 2 Toggle. The constructor
		/// indexes this array with state, so a value outside 0 to 2 throws.
		/// </summary>
		public static readonly string[] states = new string[] {
			"Enable", "Disable", "Toggle"
		};

		public TogglePhysics(Sprite icon, Color color, int state)
			: base(icon, color, true) {

			Parameters = new IScriptNodeParameter[] {
				new MultiChoiceScriptNodeParameter("State", states[state], states),
				new WorldObjectScriptNodeParameter("Doodad", ValidParam, int.MaxValue),
			};
		}

		private bool ValidParam(WorldObject obj) {
			return obj is WorldDoodad;
		}

		public override bool SyncExecution { get { return true; } }

		public override void OnExecute() {
			switch ((string)Parameters[0].Value) {
				case "Enable":
					foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate()) {
						((WorldDoodad)obj).PhysicsEnabled = true;
					}
					break;
				case "Disable":
					foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate()) {
						((WorldDoodad)obj).PhysicsEnabled = false;
					}
					break;
				case "Toggle":
					foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate()) {
						((WorldDoodad)obj).PhysicsEnabled = !((WorldDoodad)obj).PhysicsEnabled;
					}
					break;
			}
		}

		public override void OnClientExecute() {
			OnExecute();
		}

		public override SValue SerializeParameters() {
			SObject data = new SObject();
			data.Set("state", StateFromString((string)Parameters[0].Value, states));
			data.Set("doodad", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));

			return data;
		}

		/// <summary>
		/// Returns the index of str in states, or 0, the Enable entry, when str is not found.
		/// </summary>
		public static int StateFromString(string str, string[] states) {
			for (int i = 0; i < states.Length; i++)
				if (str == states[i])
					return i;
			return 0;
		}
	}
}
