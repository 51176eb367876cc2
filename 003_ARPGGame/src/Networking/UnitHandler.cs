/*
 * Applies incoming network messages about enemy units to the local world. Each public handler
 * takes the sending peer's id first and returns quietly when EnemyHiveMind has no BaseWorld. It
 * then finds the unit by its network node id, checks that the unit's behaviour has the expected
 * type, and forwards the payload to that behaviour. A failed lookup or type check is written to
 * the console and the message is dropped. Damage and hit-effect messages resolve their effect
 * through the sending player's husk behaviour, and SpawnUnit creates a unit under the id the
 * sender chose.
 */
using ARPGGame.ActorBehaviors;
using ARPGGame.ActorBehaviors.HitEffects;
using ARPGGame.ActorBehaviors.Players;
using System;
using TiltedEngine;
using TiltedEngine.WorldObjects;
using OpenTK;

namespace ARPGGame.Networking
{
    static class UnitHandler
    {
		/// <summary>
		/// Hands a path computed elsewhere to the enemy's behaviour through NetFoundPath; the path
		/// arrives as a plain object array and is passed on as is.
		/// </summary>
		public static void PathfindingResult(int peerId, int unitId, object[] path)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			// obj and actor are tested separately only so the log line can tell a missing node
			// apart from a node that is not a WorldActor.
			if (obj == null || actor == null)
			{
				Console.WriteLine("(PathfindingResult) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			BaseEnemyBehavior behaviour = actor.Behaviour as BaseEnemyBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(PathfindingResult) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}
			
			behaviour.NetFoundPath(path);
		}

		public static void SetTarget(int peerId, int unitId, int targetId)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(SetTarget) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			BaseEnemyBehavior behaviour = actor.Behaviour as BaseEnemyBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(SetTarget) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			// targetId is stored before the target is looked up, so it stays set even when that
			// lookup fails and SetTarget is never called; any id of -1 or less clears the target
			// instead.
			behaviour.targetId = targetId;
			if (targetId > -1)
			{
				obj = EnemyHiveMind.Instance.BaseWorld.FindObject(targetId);
				WorldActor target = obj as WorldActor;
				if (obj == null || target == null)
				{
					Console.WriteLine("(SetTarget) Couldn't find target unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (target == null ? "null" : target.ToString()));
					return;
				}

				behaviour.SetTarget(target);
			}
			else
			{
				behaviour.SetTarget(null);
			}
		}

		public static void UnitDamaged(int peerId, int unitId, int dmg)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			// Both damage handlers share the private overload below; this plain variant passes
			// null as the hit effect.
			UnitDamaged(unitId, dmg, null);
		}

		public static void UnitDamagedWithHitEffect(int peerId, int unitId, int dmg, int hitEffect)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			// A hitEffect id of 0 makes GetHitEffect return null, so the message then acts like a
			// plain UnitDamaged.
			UnitDamaged(unitId, dmg, GetHitEffect(peerId, hitEffect));
		}

		public static void UnitHitEffectApplied(int peerId, int unitId, int hitEffect)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(UnitHitEffectApplied) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			BaseEnemyBehavior behaviour = actor.Behaviour as BaseEnemyBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(UnitHitEffectApplied) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			// Nothing is added when GetHitEffect returns null, which happens for id 0 or when the
			// sender has no live player actor.
			IHitEffect effect = GetHitEffect(peerId, hitEffect);
			if (effect != null)
			{
				behaviour.AddHitEffect(effect);
			}
		}

		/// <summary>
		/// Turns an effect id sent by a peer into an effect object from that peer's player. Id 0
		/// means no effect, and a missing or disposed player actor also gives null. Otherwise the
		/// id is resolved by the player's behaviour, which must be a PlayerActorHuskBehavior for
		/// the cast to succeed.
		/// </summary>
		private static IHitEffect GetHitEffect(int peerId, int hitEffect)
		{
			if (hitEffect == 0)
				return null;

			WorldActor player = GameBase.Instance.Players[peerId].Actor;
			if (player == null || player.IsDisposed)
				return null;

			return ((PlayerActorHuskBehavior)player.Behaviour).GetHitEffect(hitEffect);
		}

		/// <summary>
		/// Shared by both damage handlers, whose callers have already checked BaseWorld.
		/// DamagedFromNet gets Vector2.Zero for its vector argument because these messages carry no
		/// vector.
		/// </summary>
		private static void UnitDamaged(int unitId, int dmg, object hitEffect)
		{
			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(UnitDamaged) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			BaseEnemyBehavior behaviour = actor.Behaviour as BaseEnemyBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(UnitDamaged) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			behaviour.DamagedFromNet(dmg, Vector2.Zero, hitEffect);
		}
		
		/// <summary>
		/// Receiving end of the UnitDied message that BombActorBehavior.Attack sends with its node
		/// id; the local copy of the unit is finished through DiedFromNet.
		/// </summary>
		public static void UnitDied(int peerId, int unitId)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(UnitDied) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			BaseEnemyBehavior behaviour = actor.Behaviour as BaseEnemyBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(UnitDied) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			behaviour.DiedFromNet();
		}

		public static void Aggroed(int peerId, int unitId)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;
			
			// The aggro target is the sending peer's own actor, resolved through PlayerHandler. If
			// that peer has none, the message is ignored before the unit is even looked up.
			WorldActor target = PlayerHandler.GetActor(peerId);
			if (target == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(Aggroed) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			BaseEnemyBehavior behaviour = actor.Behaviour as BaseEnemyBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(Aggroed) Unit is no enemy " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			// The behaviour was fetched only to confirm the unit is an enemy; NetAggroed is static
			// and is given the target and the unit actor.
			BaseEnemyBehavior.NetAggroed(target, actor);
		}

		/// <summary>
		/// The arguments match what BombActorBehavior.OnDestroy sends under the same message name.
		/// The sender passes true to Place, while this side passes false.
		/// </summary>
		public static void SpawnUnit(int peerId, string unitName, int unitId, Vector2 pos)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			TiltedEngine.WorldObjects.WorldObjectProducers.ActorType for_real_unit_this_time = unitName != null ? GameBase.Instance.resources.GetActor(unitName) : null;
			if (for_real_unit_this_time == null)
			{
				Console.WriteLine("(SpawnUnit) Couldn't find unit type " + (unitName == null ? "null" : unitName) + " for unit " + unitId);
				return;
			}

			WorldObject newUnit = for_real_unit_this_time.Produce(pos);
			// The node id is overwritten with the sender's id before placing, so later messages
			// such as UnitDied or UnitDamaged that name this id find the local copy.
			newUnit.NodeId = unitId;
			EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, newUnit, false);
		}

		public static void UnitAttack(int peerId, int unitId)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(UnitAttack) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			// Only a WorldActor is required here and no behaviour type is checked, so any actor
			// can be told to attack.
			actor.Attack();
		}

		public static void CasterSpawnUnit(int peerId, int unitId, int spawnedUnitId, Vector2 pos)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(CasterSpawnUnit) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			CasterActorBehavior behaviour = actor.Behaviour as CasterActorBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(CasterSpawnUnit) Unit is not a caster " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			// The summoned unit's id is taken from the message and handed to NetSummonActor
			// together with the position.
			behaviour.NetSummonActor(pos, spawnedUnitId);
		}
		
		public static void CasterBlink(int peerId, int unitId, Vector2 pos)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(CasterBlink) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			CasterActorBehavior behaviour = actor.Behaviour as CasterActorBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(CasterBlink) Unit is not a caster " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			behaviour.NetBlink(pos);
		}

		public static void BossKnightAbility(int peerId, int unitId, Vector2 pos, int ability)
		{
			if (EnemyHiveMind.Instance.BaseWorld == null)
				return;

			WorldObject obj = EnemyHiveMind.Instance.BaseWorld.FindObject(unitId);
			WorldActor actor = obj as WorldActor;

			if (obj == null || actor == null)
			{
				Console.WriteLine("(BossKnightAbility) Couldn't find unit " + unitId + ": " + (obj == null ? "null" : obj.ToString()) + ", " + (actor == null ? "null" : actor.ToString()));
				return;
			}

			BossKnightActorBehavior behaviour = actor.Behaviour as BossKnightActorBehavior;
			if (behaviour == null)
			{
				Console.WriteLine("(BossKnightAbility) Unit is not a knight boss " + unitId + ": " + actor + ", " + (actor.Behaviour == null ? "null" : actor.Behaviour.ToString()));
				return;
			}

			// Ability 1 is a whirlwind and 2 a strike at pos; any other number is ignored without
			// logging.
			if (ability == 1)
				behaviour.NetWhirlwind(pos);
			else if (ability == 2)
				behaviour.NetStrike(pos);
		}
	}
}
