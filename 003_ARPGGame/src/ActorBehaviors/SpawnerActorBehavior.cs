/*
 * Drives a stationary enemy that periodically spawns other actors toward its current target,
 * running the spawn logic only on the server. The constructor reads the spawn interval, range and
 * a weighted list of actor types from behavior data. Initialize must run before updates, since it
 * sets the actor and the single sprite that sizing depends on. Each DoUpdate counts down a timer,
 * finds a free spot beside the spawner by ray casts, rolls a weighted pick, places the new actor
 * in the world and broadcasts a "SpawnUnit" message so clients can mirror it.
 */
using System;
using System.Collections.Generic;
using TiltedEngine.WorldObjects;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Networking;

namespace ARPGGame.ActorBehaviors
{
	class SpawnerActorBehavior : BaseEnemyBehavior
	{
		/// <summary>
		/// Also copied into lookRange and aggroRange, so detection and aggro distance match the
		/// spawn range.
		/// </summary>
		float spawnRange;

		/// <summary>
		/// Pairs of (weight out of 1000, actor type), kept in descending weight order for the roll
		/// in DoUpdate.
		/// </summary>
		List<Tuple<int, ActorType>> toSpawn;

		int spawnFrequency;
		/// <summary>
		/// Milliseconds left before the next spawn attempt; it may go negative, and the overshoot
		/// carries into the next interval.
		/// </summary>
		int timeUntilSpawn;

		public override Sprite Sprite
		{
			get { return sprites[0]; }
		}

		public override bool IgnoreHitEffects
		{
			get
			{
				return true;
			}
		}

		public override bool IsWalkable
		{
			get
			{
				return false;
			}
		}

		public SpawnerActorBehavior(BehaviorData obj, ResourceBank resBank)
			: base(obj, resBank)
		{
			spawnFrequency = obj.Get("frequency").GetInteger();
			spawnRange = obj.Get("spawn-range").GetFloat();

			lookRange = aggroRange = spawnRange;

			// see if we have multiple spawn types
			toSpawn = new List<Tuple<int, ActorType>>();
			if (obj.Get("spawns").Type == SValueType.Array)
			{
				var arr = obj.Get("spawns").GetArray();
				// The "spawns" array is read as flat pairs: an integer weight followed by an actor
				// name, so it needs an even length.
				for (int i = 0; i < arr.Length; i += 2)
				{
					toSpawn.Add(Tuple.Create(arr[i].GetInteger(), resBank.GetActor(arr[i + 1].GetString())));
				}

				// sort it by spawn percent, so less likely are always after more likely
				toSpawn.Sort((firstPair, secondPair) =>
				{
					return secondPair.Item1.CompareTo(firstPair.Item1);
				});
			}
			else
			{
				// A single actor gets weight 1000, which matches the range of the roll, so every
				// successful spawn picks it.
				toSpawn.Add(Tuple.Create(1000, resBank.GetActor(obj.Get("actor").GetString())));
			}

			// The first spawn waits twice the normal interval.
			timeUntilSpawn = spawnFrequency * 2;
		}

		public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
		{
			this.sprites = new Sprite[1];
			this.sprites[0] = sprites["default"];
			this.actor = actor;
			RefreshSize();
		}

		protected override bool DoUpdate(int ms)
		{
			if (Sprite.Update(ms))
				RefreshSize();

			// logically, should they attack?
			if (Network.IsClient)
				return false;

			Vector2 pos = actor.Position;
			Vector2 dir = new Vector2(this.target.Position.X - pos.X, this.target.Position.Y - pos.Y);

			timeUntilSpawn -= ms;
			if (timeUntilSpawn < 0)
			{
				dir.Normalize();
				// Half the mean of the width and height, used as the offset distance; for a 40x20
				// sprite this is 15 units.
				float fScale = (Size.Width + size.Height) / 4f;
				dir.X *= fScale;
				dir.Y *= fScale;

				// cast a ray to see if there's anything in the way
				Vector2? spawnPos = null;
				// Tries the spot toward the target first, then falls back to -Y, +Y, -X and +X
				// offsets; if every ray is blocked, nothing spawns this cycle.
				if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X + dir.X, pos.Y + dir.Y))
					spawnPos = new Vector2(pos.X + dir.X, pos.Y + dir.Y);
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X, pos.Y - fScale))
					spawnPos = new Vector2(pos.X, pos.Y - fScale);
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X, pos.Y + fScale))
					spawnPos = new Vector2(pos.X, pos.Y + fScale);
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X - fScale, pos.Y))
					spawnPos = new Vector2(pos.X - fScale, pos.Y);
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X + fScale, pos.Y))
					spawnPos = new Vector2(pos.X + fScale, pos.Y);

				if (spawnPos != null)
				{
					// figure out who we're supposed to spawn
					int rand = EnemyHiveMind.Random.Next(1000);
					// Weighted pick: with weights 700 and 300, a roll of 850 leaves 150 after the
					// first entry and -150 after the second, so the second type spawns. If the
					// weights add up to less than 1000, high rolls spawn nothing.
					foreach (var cur in toSpawn)
					{
						rand -= cur.Item1;
						if (rand < 0)
						{
							// spawn this dude
							var obj = cur.Item2.Produce(spawnPos.Value);
							EnemyHiveMind.Instance.BaseWorld.Place(spawnPos.Value.X, spawnPos.Value.Y, obj, true);

							Network.SendToAll("SpawnUnit", cur.Item2.Name, obj.NodeId, spawnPos.Value);

							break;
						}
					}
				}

				// The sound plays whenever the timer fires, even when no spawn point or type was
				// found.
				if (attackSnd != null)
					attackSnd.Play3D(actor.Position);

				// Adding to the timer instead of resetting it keeps the average rate steady; the
				// global multiplier scales the interval.
				timeUntilSpawn += (int)(spawnFrequency * EnemyHiveMind.Instance.SpawnFrequencyMultiplier);
			}
			return false;
		}
	}
}
