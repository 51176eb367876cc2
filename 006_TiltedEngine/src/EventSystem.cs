/*
 * Runs named events and timers on a millisecond clock that Update advances. Event names are fixed
 * at construction, and callbacks subscribe to them under increasing ids. Delayed callbacks and
 * delayed script executions sit in two lists sorted by due time. Pending script executions can be
 * saved as remaining delays and restored later. The newest instance is kept in Instance.
 */
using System;
using System.Collections.Generic;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.ScriptNodes;
namespace TiltedEngine {
	internal struct DelayedCallback {
		public int Time;
		public Action Callback;
		public DelayedCallback(int time, Action clbk) {
			this.Time = time;
			this.Callback = clbk;
		}
	}

	internal struct DelayedScriptExecution {
		public int Time;
		public BaseScriptNode ScriptNode;
		public DelayedScriptExecution(int time, BaseScriptNode sNode) {
			this.Time = time;
			this.ScriptNode = sNode;
		}
	}

	public class EventSystem {
		public static EventSystem Instance;
		public readonly string[] GameEvents;

		private int currId;
		private int time;
		private List<DelayedCallback> delayedCallbacks;
		private List<DelayedScriptExecution> delayedScripts;
		private Dictionary<string, List<Tuple<int, Action>>> callbacks;

		public EventSystem(string[] events) {
			Instance = this;
			this.currId = 1;
			this.time = 0;
			this.delayedCallbacks = new List<DelayedCallback>();
			this.delayedScripts = new List<DelayedScriptExecution>();

			GameEvents = events;
			callbacks = new Dictionary<string, List<Tuple<int, Action>>>();
			foreach (string s in events)
				callbacks.Add(s, new List<Tuple<int, Action>>());
		}

		public void Clear() {
			this.delayedCallbacks.Clear();
			this.delayedScripts.Clear();
			foreach (var v in this.callbacks.Values)
				v.Clear();
			this.currId = 1;
			this.time = 0;
		}

		/// <summary>
		/// An unknown event name gives -1; ids start at 1 and restart at 1 after Clear.
		/// </summary>
		public virtual int Subscibe(string eventId, Action clbk) {
			List<Tuple<int, Action>> l;
			if (!callbacks.TryGetValue(eventId, out l)) return -1;

			int id = this.currId++;
			l.Add(new Tuple<int, Action>(id, clbk));
			return id;
		}

		/// <summary>
		/// Removes the first entry with that id; an unknown name or id does nothing.
		/// </summary>
		public virtual void Unsubscribe(string eventId, int callbackId) {
			List<Tuple<int, Action>> l;
			if (!callbacks.TryGetValue(eventId, out l)) return;

			foreach (Tuple<int, Action> t in l) {
				if (t.Item1 == callbackId) {
					l.Remove(t);
					break;
				}
			}
		}

		public void FireEvent(string eventId) {
			// The indexer throws for a name not given to the constructor. The loop runs over a
			// copy, so a callback may subscribe or unsubscribe while the event fires.
			List<Tuple<int, Action>> l = callbacks[eventId];
			foreach (Tuple<int, Action> f in l.ToArray()) {
				f.Item2();
			}
		}

		/// <summary>
		/// Inserts before the first entry due strictly later, which keeps the list sorted and keeps
		/// equal times in insertion order. Example: at time 0 with entries due at 100 and 300, a
		/// delay of 200 lands between them.
		/// </summary>
		public void AddDelayedCallback(int delay, Action clbk) {
			int execTime = this.time + delay;
			DelayedCallback c = new DelayedCallback(execTime, clbk);
			for (int i = 0; i < this.delayedCallbacks.Count; i++) {
				if (this.delayedCallbacks[i].Time > execTime) {
					this.delayedCallbacks.Insert(i, c);
					return;
				}
			}
			this.delayedCallbacks.Add(c);
		}

		public void AddDelayedScriptExecution(int delay, BaseScriptNode scriptNode) {
			int execTime = this.time + delay;
			DelayedScriptExecution c = new DelayedScriptExecution(execTime, scriptNode);
			for (int i = 0; i < this.delayedScripts.Count; i++) {
				if (this.delayedScripts[i].Time > execTime) {
					this.delayedScripts.Insert(i, c);
					return;
				}
			}
			this.delayedScripts.Add(c);
		}

		/// <summary>
		/// Because both lists are sorted, each loop runs the entries due at or before the new clock
		/// and stops at the first later one, then removes all the entries it ran in one step.
		/// </summary>
		public void Update(int ms) {
			this.time += ms;
			int i = 0;
			for (; i < this.delayedCallbacks.Count; i++) {
				if (this.delayedCallbacks[i].Time > this.time) break;
				this.delayedCallbacks[i].Callback();
			}
			if (i > 0) this.delayedCallbacks.RemoveRange(0, i);

			i = 0;
			for (; i < this.delayedScripts.Count; i++) {
				if (this.delayedScripts[i].Time > this.time) break;
				this.delayedScripts[i].ScriptNode.Execute();
			}
			if (i > 0) this.delayedScripts.RemoveRange(0, i);
		}

		/// <summary>
		/// Stores the node id and the remaining delay, so a load at any clock value keeps the same
		/// time left.
		/// </summary>
		public SValue SaveDelayedScriptExecution() {
			List<SValue> serDelayedScripts = new List<SValue>();
			foreach (DelayedScriptExecution del in this.delayedScripts) {
				SObject o = new SObject();
				o.Set("node", del.ScriptNode.NodeId);
				o.Set("delay", del.Time - this.time);
				serDelayedScripts.Add(o);
			}
			return serDelayedScripts.ToArray();
		}

		/// <summary>
		/// Skips data that is not an array, ids missing from allObjects and objects that are not
		/// script nodes; each delay is added to the current clock.
		/// </summary>
		public void LoadDelayedScriptExecution(SValue data, Dictionary<int, WorldObject> allObjects) {
			if (data.Type != SValueType.Array) return;
			SValue[] arr = data.GetArray();
			foreach (SValue v in arr) {
				SObject o = v.GetObject();
				WorldObject obj;
				if (allObjects.TryGetValue(o.Get("node").GetInteger(), out obj)) {
					var sn = obj as BaseScriptNode;
					if (sn != null) {
						AddDelayedScriptExecution(o.Get("delay").GetInteger(), sn);
					}
				}
			}
		}
	}

	/// <summary>
	/// Subscibe stores nothing and returns 0, and Unsubscribe does nothing, so events fired here
	/// reach no callbacks; timers still run through the base class.
	/// </summary>
	public class EditorEventSystem : EventSystem {
		public EditorEventSystem(string[] events) : base(events) { }

		public override int Subscibe(string eventId, Action clbk) {
			return 0;
		}

		public override void Unsubscribe(string eventId, int callbackId) {
		}
	}
}
