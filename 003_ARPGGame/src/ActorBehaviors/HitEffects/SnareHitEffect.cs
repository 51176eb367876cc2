/*
 * Root effect: while active it holds the actor's body static, Add places a world effect at the
 * actor, and Remove frees the body and stops that effect.
 */
namespace ARPGGame.ActorBehaviors.HitEffects
{
	using OpenTK;
	using TiltedEngine;
	using TiltedEngine.WorldObjects;

	public class SnareHitEffect : IHitEffect
	{
		private int ttl;
		private Sprite effect;
		private WorldEffect worldEffect;
		public System.Drawing.Color ColorModifier { get { return System.Drawing.Color.White; } }
		public float SpeedModifier { get { return 0.0f; } }
		public bool Stunned { get { return false; } }

		public int EffectId { get { return 3; } }

		public SnareHitEffect(int time, Sprite effect)
		{
			ttl = time;
			this.effect = effect;
		}

		public bool Update(int ms, WorldActor worldActor)
		{
			ttl -= ms;
			// This is set on every update, not once, and stays set until Remove clears it.
			worldActor.PhysicsBody.IsStatic = true;
			return ttl > 0;
		}

		public void Add(WorldActor actor)
		{
			Vector2 pos = actor.Position + new Vector2(0.0f, 0.01f);

			worldEffect = new WorldEffect(pos, effect.Copy(), actor.Layer);
			EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, worldEffect);
		}

		public void Remove(WorldActor actor)
		{
			actor.PhysicsBody.IsStatic = false;
			// worldEffect is still null if Add was never called.
			if (null != worldEffect) worldEffect.Stop();
		}
	}
}
