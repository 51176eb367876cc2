
/*
 * Implements a hit effect that tints the host light sky blue and reports a speed modifier equal to
 * the slow factor. While active, it drops a small downward particle spawner on the host every 100
 * ms. The effect expires when its time-to-live runs out.
 */
namespace ARPGGame.ActorBehaviors.HitEffects
{
    /// <summary>
    /// Slows the Host Actor
    /// </summary>
    public class FrostHitEffect : IHitEffect
    {

        private int ttl;
        private float slowFact;
        /// <summary>
        /// Starting at zero makes the first update spawn particles at once.
        /// </summary>
        private int particleCounter = 0;
        private TiltedEngine.Sprite particle;


        public System.Drawing.Color ColorModifier { get { return System.Drawing.Color.LightSkyBlue; } }

        /// <summary>
        /// The factor is passed on unchanged; whatever consumes it decides how it scales movement.
        /// </summary>
        public float SpeedModifier { get { return this.slowFact; } }

        public bool Stunned { get { return false; } }

        public int EffectId { get { return 2; } }


        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="time">duration of effect</param>
        /// <param name="slow">relative slowness factor (percentage as in 0.0-1.0 inclusive)</param>
        public FrostHitEffect(int time, float slow, TiltedEngine.Sprite particle)
        {
            this.ttl = time;
            this.slowFact = slow;
            this.particle = particle;
        }


        #region IHitEffect implementation

        public bool Update(int ms, TiltedEngine.WorldObjects.WorldActor worldActor)
        {
            particleCounter -= ms;
            if (particleCounter <= 0)
            {
                // The counter is advanced by a fixed 100 rather than reset. After a long frame of,
                // say, 250 ms it is still negative, so the next frame spawns again to catch up.
                particleCounter += 100;
                ParticleSystem.Instance.SpawnParticleSpawner(worldActor.Position, 0.5f, this.particle, new OpenTK.Vector2(0, -0.5f), 0f, 0.1f, 75, 75, 25);
            }

            this.ttl -= ms;
            // True keeps the effect alive. For example, time 3000 with 16 ms frames stays active
            // for 188 updates.
            return this.ttl > 0 ? true : false;
        }

        public void Add(TiltedEngine.WorldObjects.WorldActor actor)
        {
            //do nothing
        }


        public void Remove(TiltedEngine.WorldObjects.WorldActor actor)
        {
            //do nothing
        }

        #endregion
    }
}
