/*
 * Behavior for a walkable, colliding world item that breaks on any hit. OnHit broadcasts its
 * removal and destroys it; OnDestroy spawns particles, plays a sound, and drops loot only
 * off-client.
 */
namespace ARPGGame.WorldItemBehaviors
{
	using OpenTK;
	using System;
	using System.Text;
	using TiltedEngine;
	using TiltedEngine.WorldObjects;
	using TiltedEngine.WorldObjects.WorldItemBehaviors;
	using TiltedEngine.WorldObjects.WorldObjectProducers;

	class WorldItemBreakableBehavior : IWorldItemBehavior
	{
		private TiltedEngine.Audio.Sound destroySnd;
		private Sprite destroySprite;
		private LootTable loot;

		public int Layer { get { return 20; } }

		public bool IsWalkable { get { return true; } }
		public bool CollisionResponse { get { return true; } }

		public WorldItemBreakableBehavior(BehaviorData p, ResourceBank resBank)
		{
			this.destroySnd = resBank.GetSound(p.Get("destroy-snd").GetString());
			this.destroySprite = resBank.GetSprite(p.Get("destroy-particle").GetString());
			SValue val = p.Get("loot");
			// The loot table is optional; without a "loot" array it stays null and nothing drops.
			if (val.Type == SValueType.Array)
			{
				loot = new LootTable(val.GetArray(), resBank);
			}
		}

		public bool OnCollision(WorldActor actor, WorldItem worldItem)
		{
			return true;
		}

		public void OnSeparation(WorldActor actor, WorldItem worldItem)
		{
		}

		/// <summary>
		/// The attacker and damage are ignored, so a single hit of any size breaks the item.
		/// </summary>
		public bool OnHit(WorldObject attacker, WorldItem item, int dmg)
		{
			TiltedEngine.Networking.Network.SendToAll("RemoveItem", item.NodeId);
			item.Destroy();
			return true;
		}

		public void OnDestroy(WorldNodeLeaf worldNode, WorldItem worldItem)
		{
			ParticleSystem.Instance.SpawnParticleSpawner(worldItem.Position, 0.33f, destroySprite, Vector2.Zero, 1.0f, 0.125f, 150, 30, 25);
			destroySnd.Play3D(worldItem.Position);

			// Loot spawns only where Network.IsClient is false, so clients get the particles and
			// sound but spawn no loot themselves.
			if (null != loot && (!TiltedEngine.Networking.Network.IsClient))
				loot.SpawnLoot(worldNode, worldItem.Position);
		}

		public bool OnUpdate(int ms, WorldNodeLeaf worldNode, WorldItem worldItem)
		{
			return false;
		}
	}
}
