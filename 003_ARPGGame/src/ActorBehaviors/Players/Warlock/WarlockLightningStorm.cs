/*
 * A lightning storm that follows its owner and ends when its duration runs out. It has no sprite
 * or physics body; its light comes from PlayerWarlockActorBehavior.stormLight. Each frame it
 * spawns cloud particles above the owner. At random intervals each strike picks the cheapest enemy
 * target, damages everything in a small square around it, and sends the strike to all network
 * peers. The looping sound started in the constructor moves with the storm and is stopped in
 * OnDestroy.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using OpenTK;
using FarseerPhysics.Dynamics;
using TiltedEngine;
using TiltedEngine.Audio;
using TiltedEngine.Networking;
using TiltedEngine.WorldObjects;

namespace ARPGGame.ActorBehaviors.Players.Warlock
{
	class WarlockLightningStorm : WorldObject
	{
		private RectangleF sz;
		private Vector2 position;
		private WorldActor owner;

		private Sprite[] stormParticles;
		private Sprite lightningParticle;
		private SoundInstance stormSoundI;

		private int stormDmg;
		private int stormTimer;
		private int stormStrikeTimer;

		public override Vector2 Position
		{
			get { return position; }
			set { position = value; }
		}
        public override RectangleF Size
        {
            get { return sz; }
        }

        public override RectangleF Bounds
        {
            get { return sz; }
        }

        public override Sprite Sprite
        {
            get { return null; }
        }

        public override Color SpriteColor
        {
            get { return Color.White; }
        }

        public override ShadowShape[] Shadows
        {
            get { return null; }
        }

        public override Body PhysicsBody
        {
            get { return null; }
        }

        public override Light Light
        {
            get { return PlayerWarlockActorBehavior.stormLight; }
        }

        public override int Layer
        {
            get { return 100; }
        }

		public WarlockLightningStorm(Vector2 pos, WorldActor owner, Sprite lightningParticle, int duration, int dmg) : base()
		{
			position = pos;
			this.owner = owner;
			stormTimer = duration;
			stormStrikeTimer = 0;
			stormDmg = dmg;
			this.lightningParticle = lightningParticle;

			ResourceBank res = GameBase.Instance.resources;

			List<Sprite> cSpr = new List<Sprite>();
			// Loads cloud_1, cloud_2 and so on, stopping at the first name GetSprite does not
			// find.
			for (Sprite s; ((s = res.GetSprite("effects/warlock_storm.xml:cloud_" + (cSpr.Count + 1))) != null); )
				cSpr.Add(s);
			stormParticles = cSpr.ToArray();

			Sound snd = res.GetSound("sound/players.xml:warlock_storm");
			stormSoundI = snd.Play3D(pos, true);

			sz = new RectangleF();
			sz = WorldDoodad.SetBounds(this.sz, sz, null, PlayerWarlockActorBehavior.stormLight);
		}

		protected override void OnDestroy(WorldNodeLeaf worldNode)
		{
			if (stormSoundI != null)
				stormSoundI.Stop();

			base.OnDestroy(worldNode);
		}

		public override bool Update(int ms, WorldNodeLeaf worldNode)
		{
			// The storm follows the owner every frame, and its looping sound follows the storm.
			Position = owner.Position;
			if (stormSoundI != null)
				stormSoundI.Position = this.Position;

			// Particles spawn when the timer's remainder mod 25 is smaller than the frame time.
			// For example, timer 1010 and ms 16 give 10 - 16 < 0, so they spawn; a frame of 25 ms
			// or more always spawns.
			if ((stormTimer % 25) - ms < 0)
			{
				for (int i = 0; i < 4; i++)
				{
					float distDev = 1.5f;
					float vertDev = 0.2f;

					Random r = EnemyHiveMind.Random;
					// Offsets fall in x [-1.5, 1.5) and y [-4.5, -1.5), placing the clouds above
					// the owner on layer 101, one above the storm's layer.
					Vector2 pPos = position + new Vector2((float)r.NextDouble() - 0.5f, (float)r.NextDouble() - 1.5f) * 2 * distDev;
					Vector2 pVel = new Vector2((float)r.NextDouble() - 0.5f, (float)r.NextDouble() - 0.5f) * 2 * vertDev;
					worldNode.Place(pPos.X, pPos.Y, new Particle(pPos, pVel, stormParticles[r.Next(stormParticles.Length)].Copy(), 101));
				}
			}

			if (stormTimer > 0)
			{
				stormTimer -= ms;

				stormStrikeTimer -= ms;
				if (stormStrikeTimer <= 0)
				{
					// The next strike comes 200 to 449 ms later, and the leftover overshoot is
					// kept.
					stormStrikeTimer += EnemyHiveMind.Random.Next(200, 450);

					float querySize = 8;

					const int strikeAmount = 1;
					// Next with an exclusive upper bound gives 1 to 5 strikes.
					int numStrikes = EnemyHiveMind.Random.Next(strikeAmount, strikeAmount + 5);
					for (int i = 0; i < numStrikes; i++)
					{
						WorldObject bestObj = null;
						float objCost = float.MaxValue;
						
						Vector2 pos = this.Position;
						// The strike origin is jittered by up to 1 unit in x and placed between
						// 1.25 and 0.25 units above the storm in y.
						pos.X += ((float)EnemyHiveMind.Random.NextDouble() - 0.5f) * 2;
						pos.Y += ((float)EnemyHiveMind.Random.NextDouble() - 1.25f);

						PhysicsSystem.QueryRect(new RectangleF(pos.X - querySize / 2, pos.Y - querySize / 2, querySize, querySize), obj => {
							WorldActor a = obj as WorldActor;

							if (a != null && a.Category != owner.Category)
							{
								// Cost is distance times a random 0.8 to 1.0. It is multiplied by
								// 5 when the raycast first hits a different body, so visible
								// enemies are preferred, and the lowest cost wins.
								float hp = (pos - a.Position).LengthFast;
								hp *= (float)EnemyHiveMind.Random.NextDouble() * 0.2f + 0.8f;

								if (PhysicsSystem.RayCastTo(pos.X, pos.Y, a.Position.X, a.Position.Y).HitBody != a.PhysicsBody)
									hp *= 5;

								if (hp < objCost)
								{
									objCost = hp;
									bestObj = a;
								}
							}
						});

						// The search square shrinks each strike: 8, 4, 2, 1, 0.5. Once no enemy is
						// found, the remaining strikes in this burst are skipped.
						querySize /= 2;

						if (bestObj == null)
							break;

						Vector2 destPos = bestObj.Position;

						PlayerWarlockActorBehavior wab = owner.Behaviour as PlayerWarlockActorBehavior;

						List<WorldObject> worldObjs = new List<WorldObject>();
						// Damage covers a 2.5 by 2.5 square centred on the chosen target.
						RectangleF area = new RectangleF(destPos.X - 1.25f, destPos.Y - 1.25f, 2.5f, 2.5f);
						PhysicsSystem.QueryRect(area, worldObjs.Add);
						foreach (WorldObject wo in worldObjs)
						{
							if (wo is WorldProjectile)
								continue;

							bool isActor = wo is WorldActor;
							if (isActor && ((WorldActor)wo).Category == owner.Category)
								continue;

							// Projectiles and the owner's allies are skipped. A kill credits the
							// owner only when the hit object is an actor and the owner is a
							// warlock.
							if (wo.Hit(owner, stormDmg, null))
								if (isActor && wab != null)
									wab.OnKill();
						}
						
						// The strike is broadcast with its origin and target, then the line and
						// impact particles are drawn locally.
						Network.SendToAll("WarlockLightningStrike", true, pos, destPos);
						ParticleSystem.Instance.SpawnParticleLine(pos, destPos, lightningParticle, 10, 0.2f, 0.1f, 100);
						ParticleSystem.Instance.SpawnParticleSpawner(destPos, 0.2f, lightningParticle, Vector2.Zero, 2, 0.7f, 125, 3, 100, PlayerWarlockActorBehavior.stormStrikeLight);
					}
				}
			}
			return stormTimer <= 0;
		}

        public override void Activate()
        {
        }

        public override void Deactivate()
        {
        }

        public override void Dispose()
        {
        }
	}
}
