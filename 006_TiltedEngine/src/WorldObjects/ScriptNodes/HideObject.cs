/*
 * Sets the Hidden flag of chosen world objects, forcing it on or off or inverting it. The node has
 * two parameters: a state choice first, then the target objects. Execution and serialization both
 * reach them by position. The state is saved as an integer that HideObjectProducer later passes
 * back in.
 */
using System.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes {
	/// <summary>
	/// Hides, shows or toggles the Hidden flag of the objects it is given.
	/// </summary>
	public class HideObject : BaseScriptNode {
		/// <summary>
		/// The index in this array is the saved integer state: 0 Hide, 1 Show, 2 Toggle.
		/// </summary>
		public static readonly string[] states = new string[] {
			"Hide", "Show", "Toggle"
		};

		public HideObject(Sprite icon, Color color, int state)
			: base(icon, color, true) {

			Parameters = new IScriptNodeParameter[] {
				new MultiChoiceScriptNodeParameter("State", states[state], states),
				new WorldObjectScriptNodeParameter("Object", ValidParam, int.MaxValue),
			};
		}

		private bool ValidParam(WorldObject obj) {
			// Script nodes cannot be chosen as targets.
			return !(obj is BaseScriptNode);
		}

		public override bool SyncExecution { get { return true; } }

		public override void OnExecute() {
			string state = (string)Parameters[0].Value;
			foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate()) {
				// Toggle flips each object's flag; otherwise Hide gives true and Show gives false.
				obj.Hidden = state == "Toggle" ? !obj.Hidden : state == "Hide";
			}
		}

		public override void OnClientExecute() {
			OnExecute();
		}

		public override SValue SerializeParameters() {
			SObject data = new SObject();
			// The state name is turned back into its index in states, which is what the
			// constructor expects.
			data.Set("state", TogglePhysics.StateFromString((string)Parameters[0].Value, states));
			data.Set("object", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));

			return data;
		}
	}
}
