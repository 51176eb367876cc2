/*
 * Player behavior for a bow class with four actions: a basic arrow, a planted bomb, a root that
 * snares nearby enemies, and a channelled spread that fires arrows around a circle in waves.
 * RefreshTweakData loads every number from tweak data and must run before DoUpdate uses them.
 * DoUpdate reads controls only when neither attacking nor channelling, spends mana, places objects
 * and broadcasts each action. Damaged puts a random dodge in front of the base damage handling.
 */
namespace ARPGGame.ActorBehaviors.Players.Ranger
{
	using global::ARPGGame.ActorBehaviors.HitEffects;
	using global::ARPGGame.WorldItemBehaviors;
	using FarseerPhysics.Dynamics;
	using OpenTK;
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using TiltedEngine;
	using TiltedEngine.Audio;
	using TiltedEngine.Networking;
	using TiltedEngine.WorldObjects;
	using TiltedEngine.WorldObjects.WorldObjectProducers;

	class PlayerRangerActorBehavior : PlayerActorBehavior
	{
		private Sprite channelingSprite;

		private int dmg;
		private int penetration;

		private int bombDmg;
		private float bombSplash;
		private int bombCost;
		private Sound bombSnd;
		private ItemType bombItem;

		private bool growthEnabled;
		private float growthRange;
		private int growthDuration;
		private int growthCost;
		private Sound growthSnd;
		private Sprite growthEffect;

		private bool spreadEnabled;
		private int spreadArrows;
		private int spreadWaves;
		private int spreadWaveCount;
		private int spreadWaveCounter;
		private int spreadCost;
		private Sound spreadSnd;

		private float critChance;
		private float dodgeChance;
		private float dodgeEffectColor;
		private Sound dodgeSnd;

		private ProjectileType projectile;
		private Sound attackSnd;
		private Sound hitSnd;

		public override System.Drawing.Color SpriteColor
		{
			get
			{
				// The colour is lerped twice: from white toward red by hitColor, then toward black
				// by dodgeEffectColor, so a fresh dodge at 1.0 renders fully black.
				return BaseEnemyBehavior.ColorLerp(BaseEnemyBehavior.ColorLerp(System.Drawing.Color.White, System.Drawing.Color.Red, hitColor), System.Drawing.Color.Black, dodgeEffectColor);
			}
		}

		public override TiltedEngine.Sprite Sprite
		{
			get
			{
				// While spread arrows remain, the channelling animation replaces the normal
				// sprite, so DoUpdate advances and sizes this one.
				if (spreadWaveCount > 0) return channelingSprite;
				return base.Sprite;
			}
		}

		public PlayerRangerActorBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir)
			: base(player, resBank, lookDir)
		{
			growthEffect = resBank.GetSprite("effects/misc.xml:snare");
			attackSnd = resBank.GetSound("sound/players.xml:ranger_shoot");
			hitSnd = resBank.GetSound("sound/players.xml:ranger_hit");
			dodgeSnd = resBank.GetSound("sound/players.xml:ranger_dodge");
			bombSnd = resBank.GetSound("sound/players.xml:ranger_plant_bomb");
			spreadSnd = resBank.GetSound("sound/players.xml:ranger_spread");
			growthSnd = resBank.GetSound("sound/players.xml:ranger_overgrowth");
			dodgeEffectColor = 0.0f;
		}

		public override void Initialize(WorldActor actor, Dictionary<string,Sprite> sprites)
		{
			base.Initialize(actor, sprites);
			// The sprites must include a "channeling" entry, or the dictionary indexer throws.
			channelingSprite = sprites["channeling"];
		}

		public override void RefreshTweakData(ResourceBank resBank)
		{
			base.RefreshTweakData(resBank);

			dmg = PlayerInfo.TweakData.Get("bow-dmg").GetInteger();
			penetration = PlayerInfo.TweakData.Get("bow-penetration").GetInteger();
			projectile = resBank.GetProjectile(PlayerInfo.TweakData.Get("bow-projectile").GetString());

			bombItem = resBank.GetItem(PlayerInfo.TweakData.Get("bomb-item").GetString());
			bombSplash = PlayerInfo.TweakData.Get("bomb-splash").GetFloat();
			bombDmg = PlayerInfo.TweakData.Get("bomb-dmg").GetInteger();
			bombCost = PlayerInfo.TweakData.Get("bomb-mana-cost").GetInteger();

			growthEnabled    = PlayerInfo.TweakData.Get("growth").GetBoolean();
			growthRange      = PlayerInfo.TweakData.Get("growth-range").GetFloat();
			// The tweak value is in seconds; for example, 1.5 becomes 1500 ms.
			growthDuration   = (int)(PlayerInfo.TweakData.Get("growth-duration").GetFloat() * 1000);
			growthCost       = PlayerInfo.TweakData.Get("growth-mana-cost").GetInteger();

			spreadEnabled    = PlayerInfo.TweakData.Get("spread").GetBoolean();
			spreadArrows     = PlayerInfo.TweakData.Get("spread-arrows").GetInteger();
			spreadWaves      = PlayerInfo.TweakData.Get("spread-waves").GetInteger();
			spreadCost       = PlayerInfo.TweakData.Get("spread-mana-cost").GetInteger();
			// Resetting the count cancels any spread channel in progress.
			spreadWaveCount  = 0;

			// Chances are stored as whole percents: 25 becomes 0.25.
			critChance = PlayerInfo.TweakData.Get("crit-chance").GetInteger() / 100.0f;
			dodgeChance = PlayerInfo.TweakData.Get("dodge-chance").GetInteger() / 100.0f;
		}

		protected override bool DoUpdate(int ms)
		{
			if (Sprite.Update(ms))
			{
				RefreshSize();
			}

			if (dodgeEffectColor > 0.0f)
			{
				// The dodge tint fades linearly from 1 to 0 over 500 ms; a 16 ms frame removes
				// 0.032.
				dodgeEffectColor = Math.Max(0.0f, dodgeEffectColor - ms / 500.0f);
			}

			Vector2 moveDir = new Vector2(0.0f, 0.0f);
			// At most one action fires per update, checked in the order root, spread, arrow, bomb.
			if (!actor.Attacking && spreadWaveCount <= 0)
			{
				moveDir = PlayerInfo.Controls.Direction;

				if (PlayerInfo.Controls.Attack3Press && growthEnabled && CheckMana(growthCost))
				{
					attacking = 3;
					attacking = Sprite.Length;
					Sprite.Reset();
					int numGrown = 0;
					// The query covers a square around the actor; the distance check below trims
					// it to a circle of radius growthRange.
					PhysicsSystem.QueryRect(new RectangleF(actor.Position.X - growthRange, actor.Position.Y - growthRange, growthRange * 2.0f, growthRange * 2.0f), delegate(WorldObject obj)
					{
						WorldActor worldActor = obj as WorldActor;
						if (null != worldActor && (worldActor.Category != Category))
						{
							BaseEnemyBehavior enemyBehavior = worldActor.Behaviour as BaseEnemyBehavior;

							// Only enemies with a BaseEnemyBehavior that accepts hit effects can
							// be snared.
							if (null == enemyBehavior || enemyBehavior.IgnoreHitEffects)
							{
								return;
							}

							if ((actor.Position - worldActor.Position).LengthSquared > growthRange * growthRange)
							{
								return;
							}

							SnareHitEffect effect = new SnareHitEffect(growthDuration, growthEffect);
							if (enemyBehavior.AddHitEffect(effect))
							{
								Network.SendToAll("UnitHitEffectApplied", worldActor.NodeId, effect.EffectId);
							}
							// An enemy is counted even when AddHitEffect rejects the effect; only
							// the broadcast depends on acceptance.
							++numGrown;
						}
					});
					// Mana and sound are charged only when at least one enemy was counted, so a
					// cast with nobody in range is free.
					if (numGrown > 0)
					{
						growthSnd.Play3D(actor.Position);
						PlayerInfo.Mana -= growthCost;
					}
				}
				else if (PlayerInfo.Controls.Attack4Press && spreadEnabled && CheckMana(spreadCost))
				{
					PlayerInfo.Mana -= spreadCost;
					// Example: 2 waves of 8 arrows with an 800 ms channelling sprite queue 16
					// arrows, one every 100 ms by integer division.
					spreadWaveCount = spreadWaves * spreadArrows;
					spreadWaveCounter = channelingSprite.Length / spreadArrows;
					Network.SendToAll("RangerSpread", actor.Position);
				}
				else if (PlayerInfo.Controls.Attack1Press)
				{
					actor.Attack();
				}
				else if (PlayerInfo.Controls.Attack2Press && CheckMana(bombCost))
				{
					PlayerInfo.Mana -= bombCost;
					// The produced object and its behavior are cast without null checks, so the
					// bomb item type must yield a WorldItem with a WorldItemBombBehavior.
					WorldItem bombItem = this.bombItem.Produce(actor.Position) as WorldItem;
					(bombItem.Behavior as WorldItemBombBehavior).Configure(actor, (int)(bombDmg * damageMul), bombSplash);
					EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, bombItem);
					bombSnd.Play3D(actor.Position);
					Network.SendToAll("RangerPlantBomb", actor.Position);
				}
			}
			else if (spreadWaveCount > 0)
			{
				// Each time the countdown expires, one arrow fires, and the leftover time carries
				// into the next interval.
				spreadWaveCounter -= ms;
				if (spreadWaveCounter <= 0)
				{
					spreadWaveCounter += channelingSprite.Length / spreadArrows;
					--spreadWaveCount;

					spreadSnd.Play3D(actor.Position);

					int angleOffset = 0;
					// The direction comes from the remaining count: with 8 arrows and 15 left, the
					// index is 7 and the angle is 7π/4, so successive arrows step backwards around
					// the circle.
					int angleIndex = spreadWaveCount % spreadArrows;
					float angle = (2 * (float)Math.PI / spreadArrows) * angleIndex + angleOffset;
					ShootArrow(new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)));
				}
			}

			Body body = actor.PhysicsBody;

			if (moveDir.LengthSquared > 0)
			{
				// If the actor is attacking by this point, it is halted but still turns toward
				// moveDir.
				if (!actor.Attacking)
				{
					PhysicsSystem.ApplyLinearVelocity(body, speedMul * moveDir.X * speed * PhysicsSystem.SpeedMultiplier, speedMul * moveDir.Y * speed * PhysicsSystem.SpeedMultiplier);
				}
				else
				{
					PhysicsSystem.ApplyLinearVelocity(body, 0.0f, 0.0f);
				}

				SetLookDir(moveDir);
			}
			else
			{
				// With no movement input, including while channelling, the body is stopped on
				// every update.
				PhysicsSystem.ApplyLinearVelocity(body, 0.0f, 0.0f);
			}

			return PlayerInfo.Dead;
		}
		public override bool Damaged(WorldObject attacker, int dmg, object hitEffect)
		{
			// NextDouble lies in [0,1), so a chance of 0 never dodges and 1 always does.
			bool dodged = EnemyHiveMind.Random.NextDouble() < dodgeChance;
			if (dodged)
			{
				dodgeEffectColor = 1.0f;
				dodgeSnd.Play3D(actor.Position);
				Network.SendToAll("RangerDodged");
				return false;
			}
			return base.Damaged(attacker, dmg, hitEffect);
		}

		public override void Attack(WorldActor actor)
		{
			attacking = 1;
			attacking = Sprite.Length;
			Sprite.Reset();

			attackSnd.Play3D(actor.Position);

			// Both the arrow and the broadcast use the current lookDir.
			ShootArrow(lookDir);
			
			Network.SendToAll("PlayerAttack", lookDir);
		}

		private void ShootArrow(Vector2 dir)
		{
			// Damage is scaled by damageMul and truncated: 10 × 1.25 = 12.5 becomes 12. Arrows
			// from this behavior pass husk as false.
			WorldProjectile projectile = ProduceProjectile(actor, actor.Position, this.projectile, (int)(dmg * damageMul), penetration, hitSnd, critChance, false);
			projectile.SetDirection(dir.X, dir.Y);
			TiltedEngine.EnemyHiveMind.Instance.BaseWorld.Place(projectile.Position.X, projectile.Position.Y, projectile);
		}

		public static WorldProjectile ProduceProjectile(WorldActor owner, Vector2 pos, ProjectileType projectile, int dmg, int penetration, Sound hitSnd, float critChance, bool husk)
		{
			// Sprites come from Copy on each type sprite; null destroy-sprite slots stay null,
			// while Sprites entries are not null-checked.
			Sprite[] sprites = new Sprite[projectile.Sprites.Length];
			for (int i = 0; i < projectile.Sprites.Length; i++)
			{
				sprites[i] = projectile.Sprites[i].Copy();
			}
			Sprite[] destroySprites = new Sprite[projectile.DestroySprites.Length];
			for (int i = 0; i < projectile.DestroySprites.Length; i++)
			{
				if (null != projectile.DestroySprites[i])
				{
					destroySprites[i] = projectile.DestroySprites[i].Copy();
				}
			}
			return new RangerProjectile(husk, sprites, destroySprites, dmg, projectile.Speed, owner, projectile.CollisionSize, penetration, hitSnd, critChance)
			{
				Position = pos,
			};
		}
	}
}
