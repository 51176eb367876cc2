/*
 * Wraps one OpenAL source from the sound engine's pool to play a single preloaded buffer, with
 * optional looping, a randomized pitch and an optional position. The constructor binds the buffer
 * and settings but does not start playback, so Play is called separately. Dispose only stops the
 * source.
 */
using OpenTK;
using OpenTK.Audio.OpenAL;
using System;

namespace TiltedEngine.Audio
{
    public class SoundInstance : IDisposable
    {
        /// <summary>
        /// One generator shared by all instances, used for pitch variation.
        /// </summary>
        private static Random rnd = new Random();
        
        internal readonly SoundSource sndSrc;
        internal SoundChannel channel;
        internal SoundInstancePosition instancePos;
        public readonly bool Looping;

        public float Volume
        {
            set
            {
                AL.Source(channel.Source, ALSourcef.Gain, value);
                // Also recorded on the channel, since OpenAL gain has no getter here.
                channel.Volume = value;
            }
        }

        public bool Playing
        {
            get
            {
                int state;
                AL.GetSource(channel.Source, ALGetSourcei.SourceState, out state);
                return (state == (int)ALSourceState.Playing);
            }
        }

        public Vector2 Position
        {
            get 
            {
                // Instances without a position report the origin, and setting their position is
                // ignored.
                if (instancePos == null) return Vector2.Zero;
                return instancePos.Position; 
            }
            set 
            {
                if (instancePos == null) return;
                instancePos.Position = value;
            }
        }

        internal SoundInstance(SoundSource sndSrc, float volume, bool loop, float pitchVariation)
        {
            this.sndSrc = sndSrc;
            this.channel = SoundEngine.AllocateSoundChannel(this, volume);
            this.Looping = loop;
            
            AL.Source(channel.Source, ALSourcei.Buffer, sndSrc.ALBuffer);
            AL.Source(channel.Source, ALSourceb.Looping, loop);
            // Pitch is 1 ± pitchVariation/2; for example, a variation of 0.2 gives a pitch in
            // [0.9, 1.1).
            AL.Source(channel.Source, ALSourcef.Pitch, 1.0f + ((((float)rnd.NextDouble()) - 0.5f) * pitchVariation));
            
            Volume = volume;
        }

        public void Play()
        {
            AL.SourcePlay(channel.Source);
        }

        public void Stop()
        {
            AL.SourceStop(channel.Source);
        }

        public void Dispose()
        {
            this.Stop();
        }
    }
}
