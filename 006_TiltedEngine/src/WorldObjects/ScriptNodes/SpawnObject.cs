/*
 * Script node that spawns a doodad, item or actor, chosen by name, at its own position. Initialize
 * keeps the world node and resolves the name against doodads, then items, then actors, and the
 * first match wins. On the server each spawn is broadcast with the new object's id, and
 * OnClientExecute repeats the spawn with that id so both sides share it. The latest spawn backs
 * the Last spawned collection and is saved by node id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Networking;
namespace TiltedEngine.WorldObjects.ScriptNodes {
	public class SpawnObject : BaseScriptNode {
		private WorldObject lastSpawned;
		private ResourceBank res;
		private IWorldItemProducer objProd;
		private WorldNode worldNode;

		/// <summary>
		/// Yields one item, which is null until something has been spawned or loaded.
		/// </summary>
		private IEnumerable<WorldObject> GetLastSpawned() {
			yield return this.lastSpawned;
		}

		public SpawnObject(Sprite icon, Color color, ResourceBank res, string obj)
			: base(icon, color, true) {

			this.res = res;

			List<string> objs = new List<string>();
			objs.AddRange(res.GetAllDoodadNames());
			objs.AddRange(res.GetAllItemNames());
			objs.AddRange(res.GetAllActorNames());

			Parameters = new IScriptNodeParameter[] {
				new MultiChoiceScriptNodeParameter("Object", obj, objs.ToArray())
			};

			this.WorldObjectCollections = new WorldObjectCollection[] {
				new WorldObjectCollection(0, this, "Last spawned", GetLastSpawned)};
		}

		public override void Initialize(WorldNode world) {
			worldNode = world;
			string sel = (string)Parameters[0].Value;
			this.objProd = res.GetDoodad(sel);
			if (this.objProd == null) this.objProd = res.GetItem(sel);
			if (this.objProd == null) this.objProd = res.GetActor(sel);
		}

		public override bool SyncExecution { get { return false; } }

		/// <summary>
		/// The loop before producing climbs to the root and stores it in worldNode, so placement
		/// goes into the top node and later calls start from there.
		/// </summary>
		public override void OnExecute() {
			while (worldNode.Parent != null) worldNode = worldNode.Parent;
			var obj = this.objProd.Produce(this.Position);
			this.worldNode.Place(
				(float)this.Position.X, (float)this.Position.Y,
				obj, false);
			this.lastSpawned = obj;

			if (Network.IsServer) Network.SendToAll("ExecuteSpawnObjectScriptNode", NodeId, obj.NodeId);
		}

		public void OnClientExecute(int objectId) {
			while (worldNode.Parent != null) worldNode = worldNode.Parent;
			var obj = this.objProd.Produce(this.Position);
			obj.NodeId = objectId;
			this.worldNode.Place(
				(float)this.Position.X, (float)this.Position.Y,
				obj, false);
			this.lastSpawned = obj;
		}

		public override SValue SerializeParameters() {
			return (string)Parameters[0].Value;
		}

		/// <summary>
		/// The key is written only once something has been spawned; DoLoad then resolves the id
		/// through the base world.
		/// </summary>
		public override void DoSave(SObject save) {
			if (this.lastSpawned != null) {
				save["last-spawned"] = this.lastSpawned.NodeId;
			}
		}

		public override void DoLoad(SObject save) {
			SValue v = save["last-spawned"];
			if (v.Type == SValueType.Integer) {
				this.lastSpawned = TiltedEngine.EnemyHiveMind.Instance.BaseWorld.FindObject(v.GetInteger());
			}
		}
	}
}
