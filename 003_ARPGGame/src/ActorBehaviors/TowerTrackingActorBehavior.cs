/*
 * Turns a tower to face its target and, on the server, makes it attack at a fixed rate while the
 * target is within aggro range. The constructor reads how many facing sprites exist, and
 * Initialize loads them under the keys "0" through dirs-1. TowerUpdate selects the sprite for the
 * target's bearing, and DoAttack fires a projectile at the target.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;
using TiltedEngine.Networking;

namespace ARPGGame.ActorBehaviors
{
	class TowerTrackingActorBehavior : BaseTowerActorBehavior
	{
		// just uses target info

		int dirs;

		public override Sprite Sprite
		{
			get { return sprites[direction]; }
		}

		public TowerTrackingActorBehavior(BehaviorData obj, ResourceBank resBank) : base(obj, resBank)
		{
			dirs = obj.Get("directions").GetInteger();
		}

		public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
		{
			this.actor = actor;
			this.sprites = new Sprite[dirs];

			for (int i = 0; i < dirs; i++)
			{
				this.sprites[i] = sprites[i.ToString()];
			}

			RefreshSize();
		}

		public override void TowerUpdate(int ms)
		{
			// get our target
			float dx = this.target.Position.X - actor.Position.X;
			float dy = this.target.Position.Y - actor.Position.Y;

			// based on the target determine our direction
			float angle = (float)Math.Atan2(dy, dx) + 3.14159265359f;
			// Rounds the bearing to the nearest sector. With 8 directions and the target on the +X
			// side, angle is π, giving 4.5 and index 4; on the -X side, angle is 2π, giving 8.5,
			// which wraps to 0.
			direction = ((int)(angle / (6.28318531f / dirs) - 0.5f + 1f)) % dirs; // half a tick leeway

			// logically, should they attack?
			if (Network.IsClient)
				return;

			float distSq = dx * dx + dy * dy;
			if (distSq < aggroRange * aggroRange)
			{
				countdown -= ms;
				if (countdown <= 0)
				{
					// The attack countdown runs only while the target stays in range; leaving
					// range resets it, so re-entering waits a full period.
					countdown = freq;
					actor.Attack();
				}
			}
			else
			{
				countdown = freq;
			}
		}


		public override void DoAttack(WorldActor actor)
		{
			// Damage scales by the global enemy damage multiplier, and the projectile is aimed at
			// the target's position at the moment of firing.
			var proj = projectile.Produce(actor, actor.Position, EnemyHiveMind.Instance.EnemyDamageMultiplier);

			proj.SetDirection(this.target.Position.X - actor.Position.X, this.target.Position.Y - actor.Position.Y);

			// associate it with us
			EnemyHiveMind.Instance.BaseWorld.Place(proj.Position.X, proj.Position.Y, proj, false);
		}
	}
}
