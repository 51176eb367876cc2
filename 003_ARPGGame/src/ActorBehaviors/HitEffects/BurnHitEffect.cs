/*
 * Damage-over-time effect: each Update spawns a particle spawner on the actor every 100 ms, deals
 * half the constructor damage every 500 ms, and returns whether time remains. Add and Remove do
 * nothing.
 */
namespace ARPGGame.ActorBehaviors.HitEffects
{
	using global::ARPGGame.ActorBehaviors.Players;
	using OpenTK;
	using TiltedEngine;
	using TiltedEngine.WorldObjects;

	public class BurnHitEffect : IHitEffect
	{
		private WorldActor owner;
		private int ttl;
		private int dmgCounter;
		private int dmg;
		/// <summary>
		/// Starts at 0, so the first update spawns particles at once.
		/// </summary>
		private int particleCounter;
		private Sprite particle;
		public System.Drawing.Color ColorModifier { get { return System.Drawing.Color.Orange; } }
		public float SpeedModifier { get { return 1.0f; } }
		public bool Stunned { get { return false; } }

		public int EffectId { get { return 1; } }

		public BurnHitEffect(WorldActor owner, int time, int damage, Sprite particle)
		{
			this.owner = owner;
			this.ttl = time;
			// Example: time 3000 and damage 20 give 10 per tick; with steady 100 ms updates, ticks
			// land at 500 through 3000 ms, six ticks before ttl hits zero. Damage 1 halves to 0
			// and never hits.
			this.dmg = damage / 2;
			this.dmgCounter = 500;
			this.particle = particle;
		}

		public bool Update(int ms, WorldActor worldActor)
		{
			particleCounter -= ms;
			if (particleCounter <= 0)
			{
				particleCounter += 100;
				ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, particle, new Vector2(0.0f, -0.5f), 0.0f, 0.1f, 75, 75, 25);
			}

			dmgCounter -= ms;
			if (dmgCounter <= 0)
			{
				dmgCounter += 500;
				if (dmg > 0 && worldActor.Hit(owner, dmg, null))
				{
					if (null != owner)
					{
						PlayerActorBehavior attackerBehaviour = owner.Behaviour as PlayerActorBehavior;
						if (null != attackerBehaviour)
							attackerBehaviour.ComboKill();
					}
				}
			}

			ttl -= ms;
			return ttl > 0;
		}

		public void Add(WorldActor actor)
		{
		}

		public void Remove(WorldActor actor)
		{
		}
	}
}
