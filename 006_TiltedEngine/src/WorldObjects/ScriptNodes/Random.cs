/*
 * Script node that triggers other script nodes at random. With Run one set, it collects the linked
 * nodes that report themselves triggerable and executes exactly one of them, picked uniformly.
 * Otherwise it executes each linked node with a one-in-two chance, without checking IsTriggerable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class Random : BaseScriptNode {
		private static readonly System.Random rnd = new System.Random();
		
		public Random(Sprite icon, Color color, bool runOne)
			: base(icon, color, true) {

			Parameters = new IScriptNodeParameter[] {
				new WorldObjectScriptNodeParameter("Nodes", ValidParam, int.MaxValue),
				new BooleanScriptNodeParameter("Run one", runOne)
			};
		}

		public override bool SyncExecution { get { return false; } }

		public override void OnExecute() {
			if ((bool)Parameters[1].Value) {
				List<BaseScriptNode> cNodes = new List<BaseScriptNode>();
				foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate()) {
					var sn = obj as BaseScriptNode;
					if (sn != null && sn.IsTriggerable()) cNodes.Add(sn);
				}
				if (cNodes.Count > 0) {
					cNodes[rnd.Next(cNodes.Count)].Execute();
				}
			}
			else {
				foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate()) {
					// The cast is not checked here; ValidParam, passed to the parameter, accepts
					// only BaseScriptNode objects.
					if (rnd.Next(2) == 0) ((BaseScriptNode)obj).Execute();
				}
			}
		}

		private bool ValidParam(WorldObject obj) {
			return obj is BaseScriptNode;
		}

		/// <summary>
		/// Saved as the nodes and run-one fields, the names RandomProducer reads back.
		/// </summary>
		public override SValue SerializeParameters() {
			var o = new SObject();
			o.Set("nodes", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
			o.Set("run-one", (bool)Parameters[1].Value);
			return o;
		}
	}
}
