/*
 * Defines the editable parameters that script nodes expose, each with a name and a boxed Value. It
 * also defines a path node that links to one other path node. The world-object parameter keeps
 * fixed object references plus whole collections whose members are filtered when enumerated. It
 * saves both kinds as node-id arrays and reloads them through the WorldLoader. PathNode uses a
 * one-object world-object parameter as its "next" link, and FetchPath walks those links to build
 * an ordered list of positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using System.Drawing;
using System.Xml.Linq;
using TiltedEngine.Drawing;

namespace TiltedEngine.WorldObjects.ScriptNodes {
	/// <summary>
	/// This parameter takes a list of pre-defined values.
	/// </summary>
	public class MultiChoiceScriptNodeParameter : IScriptNodeParameter {
		private object _v;
		private string name;

		public string Name { get { return name; } }
		public object Value { get { return _v; } set { _v = value; } }
		public object[] Values { get; set; }

		public MultiChoiceScriptNodeParameter(string name, object value, object[] values) {
			this.name = name;
			this.Value = value;
			this.Values = values;
		}
	}

	/// <summary>
	/// This parameter takes one or more world object references. The amount of objects
	/// it can reference can be specified at construction.
	/// </summary>
	public class WorldObjectScriptNodeParameter : IScriptNodeParameter {
		/// <summary>
		/// Objects added one at a time; AddNode keeps their count within maxAmount.
		/// </summary>
		private List<WorldObject> staticVals;
		/// <summary>
		/// Collections whose members are checked against IsValid only when enumerated.
		/// </summary>
		private List<WorldObjectCollection> dynamicVals;
		private int maxAmount;
		private string name;

		public string Name { get { return name; } }
		/// <summary>
		/// Reading throws and writing is ignored; the referenced objects are reached through
		/// Enumerate instead.
		/// </summary>
		public object Value { get { throw new NotSupportedException(); } set { } }
		public WorldObjectParamValidity IsValid { get; private set; }

		/// <summary>
		/// Yields all static objects first, each one lowering the remaining count. It then yields
		/// valid collection members until the count reaches 0. With a cap of 3, two static objects
		/// and a collection of five valid objects, it yields the two static objects and one member.
		/// </summary>
		public IEnumerable<WorldObject> Enumerate() {
			int amnt = maxAmount;
			foreach (var o in staticVals) {
				amnt--;
				yield return o;
			}
			foreach (var c in dynamicVals) {
				if (amnt <= 0) break;
				foreach (var o in c.Collection) {
					if (amnt <= 0) break;
					if (IsValid(o)) {
						amnt--;
						yield return o;
					}
				}
			}
		}

		public IEnumerable<WorldObject> EnumerateStatic() {
			foreach (var o in staticVals) {
				yield return o;
			}
		}

		public IEnumerable<WorldObjectCollection> EnumerateDynamic() {
			foreach (var c in dynamicVals) {
				yield return c;
			}
		}
		
		public override string ToString() {
			return staticVals.Count + " + " + dynamicVals.Count;
		}

		/// <summary>
		/// The default int.MaxValue leaves the count effectively unlimited.
		/// </summary>
		public WorldObjectScriptNodeParameter(string name, WorldObjectParamValidity clbk, int amount = int.MaxValue) {
			this.name = name;
			this.maxAmount = amount;
			this.staticVals = new List<WorldObject>();
			this.dynamicVals = new List<WorldObjectCollection>();
			this.IsValid = clbk;
		}

		public void AddNode(WorldObject obj) {
			if (obj == null || !IsValid(obj)) return;
			// When full, the oldest entry is dropped, so with a cap of 1 each new add replaces the
			// current link.
			if (maxAmount <= staticVals.Count) staticVals.RemoveAt(0);
			staticVals.Add(obj);
		}
		public void RemoveNode(WorldObject obj) {
			staticVals.Remove(obj);
		}
		/// <summary>
		/// Collections are checked neither against IsValid nor against the cap here; both apply in
		/// Enumerate.
		/// </summary>
		public void AddNode(WorldObjectCollection coll) {
			if (coll == null) return;
			dynamicVals.Add(coll);
		}
		public void RemoveNode(WorldObjectCollection coll) {
			dynamicVals.Remove(coll);
		}

		public void ClearNodes() {
			staticVals.Clear();
			dynamicVals.Clear();
		}

		public static SValue Serialize(WorldObjectScriptNodeParameter param) {
			var obj = new SObject();
			// Keys are written only when non-empty, so a parameter with no references serializes
			// to an empty object.
			if (param.staticVals.Count > 0) {
				var array = new int[param.staticVals.Count];
				for (int i = 0; i < array.Length; i++) array[i] = param.staticVals[i].NodeId;
				obj.Set("static", SValue.FromIntegerArray(array));
			}
			if (param.dynamicVals.Count > 0) {
				// Stored as pairs of owner node id and collection ID; two collections give four
				// integers.
				var array = new int[param.dynamicVals.Count * 2];
				for (int i = 0; i < array.Length; i += 2) {
					array[i] = param.dynamicVals[i/2].Owner.NodeId;
					array[i + 1] = param.dynamicVals[i / 2].ID;
				}
				obj.Set("dynamic", SValue.FromIntegerArray(array));
			}
			return obj;
		}

		/// <summary>
		/// Accepts three shapes: a single integer, a plain integer array of static ids, or an
		/// object with "static" and "dynamic" arrays. Each id goes to the loader, and -1 marks a
		/// static reference.
		/// </summary>
		public static void Deserialize(SValue data, WorldLoader loader, WorldObjectScriptNodeParameter param) {
			if (data == null || data.IsNull()) return;
			if (data.Type == SValueType.Integer) {
				loader.AddScriptNodeObjectParam(param, (int)data.GetInteger(), -1);
				return;
			}
			if (data.Type == SValueType.IntegerArray) {
				var arr = data.GetIntegerArray();
				foreach (int i in arr) {
					loader.AddScriptNodeObjectParam(param, i, -1);
				}
			}
			if (data.Type == SValueType.Object) {
				var obj = data.GetObject();
				var inner = obj.Get("static");
				if (inner.Type == SValueType.IntegerArray) {
					var arr = inner.GetIntegerArray();
					foreach (int i in arr) {
						loader.AddScriptNodeObjectParam(param, i, -1);
					}
				}
				inner = obj.Get("dynamic");
				if (inner.Type == SValueType.IntegerArray) {
					var arr = inner.GetIntegerArray();
					// Reads pairs, so an odd-length array makes arr[i + 1] go past the end and
					// throw.
					for (int i = 0; i < arr.Length; i += 2) {
						loader.AddScriptNodeObjectParam(param, arr[i], arr[i + 1]);
					}
				}
			}
		}
	}

	public class BooleanScriptNodeParameter : IScriptNodeParameter {
		private object _v;
		private string name;

		public string Name { get { return name; } }
		public object Value { get { return _v; } set { _v = value; } }

		public BooleanScriptNodeParameter(string name, bool value) {
			this.name = name;
			this.Value = value;
		}
	}

	public class FloatScriptNodeParameter : IScriptNodeParameter {
		private object _v;
		private string name;

		public string Name { get { return name; } }
		public object Value { get { return _v; } set { _v = value; } }
		public float MaxValue { get; private set; }
		public float MinValue { get; private set; }

		public FloatScriptNodeParameter(string name, float value, float min, float max) {
			this.name = name;
			this.Value = value;
			this.MinValue = min;
			this.MaxValue = max;
		}
	}

	public class IntegerScriptNodeParameter : IScriptNodeParameter {
		private object _v;
		private string name;

		public string Name { get { return name; } }
		public object Value { get { return _v; } set { _v = value; } }
		public int MaxValue { get; private set; }
		public int MinValue { get; private set; }

		public IntegerScriptNodeParameter(string name, int value, int min, int max) {
			this.name = name;
			this.Value = value;
			this.MinValue = min;
			this.MaxValue = max;
		}
	}

	public class BitfieldScriptNodeParameter : IScriptNodeParameter {
		private object _v;
		private string name;

		public string Name { get { return name; } }
		public object Value { get { return _v; } set { _v = value; } }
		public string[] Bits { get; private set; }

		public BitfieldScriptNodeParameter(string name, int value, string[] bits) {
			this.name= name;
			this.Value = value;
			this.Bits = bits;
		}

		/// <summary>
		/// Value must hold a boxed int, or the cast throws; with 5 (binary 101), bit 2 is set and
		/// bit 1 is not.
		/// </summary>
		public bool IsSet(int bit) {
			return (((int)Value >> bit) & 1) != 0;
		}
		/// <summary>
		/// With 5, SetBit(1, true) gives 7 and SetBit(0, false) gives 4.
		/// </summary>
		public void SetBit(int bit, bool val) {
			if (val) {
				Value = (int)Value | (1 << bit);
			} else {
				Value = (int)Value & ~(1 << bit);
			}
		}
	}
	public class StringScriptNodeParameter : IScriptNodeParameter {
		private object _v;
		private string name;

		public string Name { get { return name; } }
		public object Value { get { return _v; } set { _v = value; } }

		public StringScriptNodeParameter(string name, string value) {
			this.name = name;
			this.Value = value;
		}
	}

	#region Other Nodes

	public class PathNode : BaseScriptNode {
		public PathNode(Sprite icon, Color color) : base(icon, color, false) {
			// One slot, capped at a single object and limited by ValidParam to other path nodes,
			// acts as the link to the next node.
			Parameters = new IScriptNodeParameter[] { new WorldObjectScriptNodeParameter("Next path node", ValidParam, 1) };
		}

		private bool ValidParam(WorldObject obj) {
			return obj is PathNode && obj != this;
		}

		public override bool SyncExecution { get { return false; } }

		public override void OnExecute() {
		}
		public override SValue SerializeParameters() {
			return WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]);
		}

		/// <summary>
		/// Follows each node's single "next" link from the given parameter, collecting positions in
		/// order. A cycle between nodes ends the path before the first repeated node.
		/// </summary>
		public static Vector2[] FetchPath(object node) {
			var alist = new List<Vector2>();
			// The path starts at the node the given parameter points to, not at the node that owns
			// the parameter.
			var cur = ((WorldObjectScriptNodeParameter)node).Enumerate().FirstOrDefault();
			var visited = new HashSet<WorldObject>();
			while (cur != null && visited.Add(cur)) {
				// The cast relies on ValidParam having admitted only PathNodes into the link.
				var c = (PathNode)cur;
				alist.Add(new Vector2(c.Position.X, c.Position.Y));
				cur = ((WorldObjectScriptNodeParameter)c.Parameters[0]).Enumerate().FirstOrDefault();
			}
			return alist.ToArray();
		}
	}

	public class PathNodeProducer : BaseScriptProducer {
		public override string Name { get { return "PathNode"; } }

		public PathNodeProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce() {
			return new PathNode(icon, color);
		}
		/// <summary>
		/// The node is built first, then its serialized link is handed to the loader so the
		/// referenced node id can be resolved.
		/// </summary>
		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			var node = new PathNode(icon, color);
			WorldObjectScriptNodeParameter.Deserialize(param, loader, (WorldObjectScriptNodeParameter)node.Parameters[0]);
			return node;
		}
	}
	#endregion
}
