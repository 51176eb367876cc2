/*
 * Plays a sound effect by picking one of its sources at random. It plays either flat at the SFX
 * volume or positioned, with a volume taken from distance. Both calls return null when there is no
 * audio context or no sources.
 */
using System;
using OpenTK;
using TiltedEngine;

namespace TiltedEngine.Audio
{
    public class Sound
    {
        private float pitchVariation;

        private SoundSource[] sndSrcs;
        private static Random Random = new Random();

        internal Sound(SoundSource[] sources, float pitchVariation)
        {
            sndSrcs = sources;
            this.pitchVariation = pitchVariation;
        }

        public SoundInstance Play2D(bool loop = false)
        {
            if (SoundEngine.context == null)
                return null;

            if (sndSrcs.Length <= 0)
                return null;

            SoundSource src = sndSrcs[Random.Next(sndSrcs.Length)];
            SoundInstance snd = new SoundInstance(src, SoundEngine.SFXVolume, loop, pitchVariation);
            snd.Play();
            return snd;
        }

        public SoundInstance Play3D(Vector2 pos, bool loop = false, float range = -1)
        {
            if (SoundEngine.context == null)
                return null;

            if (sndSrcs.Length <= 0)
                return null;

            // A negative range, which is the default, becomes 7.
            if (range < 0)
            {
                range = 7f;
            }
            SoundSource src = sndSrcs[Random.Next(sndSrcs.Length)];
            float volume = SoundEngine.Get3DVolume(pos, range);
            // Nearly silent one-shots with a PlayLength of 500 or less are dropped. Looping or
            // longer sounds still start, because they are registered below with their range and
            // position.
            if (volume < 0.01f && !loop && src.PlayLength <= 500)
                return null;

            SoundInstance snd = new SoundInstance(src, volume, loop, pitchVariation);
            snd.Play();
            if (loop || src.PlayLength > 500)
                SoundEngine.RegisterPositionalSound(snd, range, pos);
            return snd;
        }
    }
}
