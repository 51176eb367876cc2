/*
 * A fired projectile that damages what it touches and loses one damage point at a fixed interval.
 * Each hit on an actor or a breakable item uses up one penetration and cuts damage by a quarter;
 * any other hit stops it. The base class reports a collision through Finished, which Update
 * handles once and then clears. The projectile ends when penetration or ttl runs out.
 */
using System;

using OpenTK;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.WorldObjects;
using ARPGGame.ActorBehaviors.HitEffects;

namespace ARPGGame.ActorBehaviors.Players.Ranger
{
	public class RangerProjectile : WorldProjectile
	{
		private int penetration;
		private int damage;
		private WorldObject lastHit;
		private WorldActor owner;
		private Sound hitSound;
		private float critChance;
		private int dmgReductionCounter;
		private int dmgReductionCounterMaxTime;
		private bool husk;

		public RangerProjectile(bool husk, Sprite[] sprites, Sprite[] destroySprites, int damage, float speed, WorldActor owner, float collisionSize, int penetration, Sound hitSnd, float critChance)
			: base(husk, sprites, destroySprites, 0, speed, owner, collisionSize, null, null, null)
		{
			this.husk = husk;
			this.penetration = penetration;
			this.damage = damage;
			this.owner = owner;
			this.hitSound = hitSnd;
			this.critChance = critChance;

			ttl = 1750;

			if (!husk)
			{
				// Integer division sets how often damage drops: damage 10 gives 130 ms per point,
				// and the first drop comes after 150 + 130 = 280 ms.
				dmgReductionCounterMaxTime = (int)(1300 / damage);
				dmgReductionCounter = 150 + dmgReductionCounterMaxTime;
			}
			else
			{
				dmgReductionCounterMaxTime = 10000; // doesn't matter 
			}
		}

		public override bool Update(int ms, WorldNodeLeaf worldNode)
		{
			base.Update(ms, worldNode);

			dmgReductionCounter -= ms;
			// Adding the interval instead of resetting keeps leftover time, and damage never falls
			// below 1.
			if (dmgReductionCounter <= 0)
			{
				dmgReductionCounter += dmgReductionCounterMaxTime;
				damage = Math.Max(1, damage - 1);
			}

			if (Finished != null)
			{
				// A collision with the same object as the last one reported is skipped, so one
				// target is not damaged again on back-to-back reports.
				if (Finished != lastHit)
				{
					if (!husk)
					{
						// Crit is rolled separately for each hit.
						bool isCrit = (EnemyHiveMind.Random.NextDouble() < critChance);
						CritHitEffect crit = isCrit ? new CritHitEffect(2) : null;
						if (Finished.Hit(owner, damage, crit))
						{
							if (Finished is WorldActor)
								((PlayerActorBehavior)(object)owner.Behaviour).ComboKill();
						}
					}

					if (Finished is WorldActor || (Finished is WorldItem && ((WorldItem)Finished).Behavior is global::ARPGGame.WorldItemBehaviors.WorldItemBreakableBehavior))
					{
						hitSound.Play3D(this.Position);
						penetration--;
						// For example, damage 10 becomes 7 after one hit.
						damage = Math.Max(1, (int)(damage * 0.75f));
					}
					else
					{
						penetration = 0;
					}
				}

				lastHit = Finished;
				Finished = null;
			}
			return penetration <= 0 || ttl <= 0;
		}
	}
}
