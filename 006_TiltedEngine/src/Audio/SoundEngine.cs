/*
 * Manages OpenAL playback through fixed pools of sources that Initialize creates: up to 8 music
 * channels, each with one source and four buffers, and up to 80 sound-effect channels. Sound and
 * music instances get channels through the Allocate methods, which reuse idle channels before
 * taking busy ones. Positional sounds are registered with a range and position. Each Update sets
 * their volume from their distance to the listener and drops the ones that have stopped. Until
 * Initialize succeeds the context stays null, and the methods that check it return without doing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OpenTK.Audio;
using OpenTK.Audio.OpenAL;

namespace TiltedEngine.Audio
{
    public static class SoundEngine
    {
        public static float MusicVolume
        {
            get { return _mVolume; }
            set
            {
                  // The value is kept even when no music is playing, and only the current music
                  // instance is changed at once.
                  _mVolume = value;
                  if (currMusic != null)
                    currMusic.Volume = value;
            }
        }

        public static float GlobalVolume
        {
            get { return _gVolume; }
            set
            {
                _gVolume = value;
                if (context == null) return;
                // The listener gain is half the requested volume, so a GlobalVolume of 1.0 gives
                // an OpenAL gain of 0.5.
                AL.Listener(ALListenerf.Gain, _gVolume * 0.5f);
            }
        }

        public static float SFXVolume = 1.0f;

        static float _mVolume = 1.0f,
              _gVolume = 1.0f;

        /// <summary>
        /// Finished sounds are gathered in posSoundsToRemove during the Update loop, because
        /// posSounds cannot be changed while it is being enumerated.
        /// </summary>
        static List<SoundInstancePosition> posSounds, posSoundsToRemove;

        static System.Random rnd;

        static MusicChannel[] musicChannels;
        static SoundChannel[] soundChannels;
        internal static AudioContext context;
        internal static MusicInstance currMusic;

        /// <summary>
        /// Picks a channel in four passes. First it takes the first empty channel. If there is
        /// none, it takes the stopped channel whose Volume is closest to reqVolume, and stops
        /// searching once a match is within 0.001. Next it takes the first non-looping sound whose
        /// source PlayLength is below 250. Last it takes a random channel. Example: stopped
        /// channels at 0.2 and 0.9 with reqVolume 0.8 give the 0.9 channel. The chosen channel's
        /// Sound is replaced.
        /// </summary>
        internal static SoundChannel AllocateSoundChannel(SoundInstance snd, float reqVolume)
        {
            int closest = -1;
            float closeVal = float.MaxValue;

            // First, search for an empty one
            for (int i = 0; i < soundChannels.Length; i++)
            {
                // An empty channel is taken at once, even if a stopped channel with a closer
                // volume came earlier in the array.
                if (soundChannels[i].Sound == null)
                {
                    // We found an empty one, allocate it and return it
                    soundChannels[i].Sound = snd;
                    return soundChannels[i];
                }
                else
                {
                    // if the sound isn't playing, we can free it up and return it
                    if (!soundChannels[i].Sound.Playing)
                    {
                        var na = Math.Abs(soundChannels[i].Volume - reqVolume);
                        if (na < closeVal)
                        {
                            closest = i;
                            closeVal = na;
                        }

                        if (closeVal <= 0.001f) break;
                    }
                }
            }

            // Didn't find any empty source, get the closest volume
            if (closest != -1)
            {
                soundChannels[closest].Sound = snd;
                return soundChannels[closest];
            }

            // Didn't still find any empty source, get first sound that isn't at the end of its playtime
            for (int i = 0; i < soundChannels.Length; i++)
                if (soundChannels[i].Sound.sndSrc.PlayLength < 250.0f 
                    && !soundChannels[i].Sound.Looping)
                {
                    // This pass runs only when every channel holds a playing sound, so Sound is
                    // never null here.
                    soundChannels[i].Sound = snd;
                    return soundChannels[i];
                }

            // Just choose a random one
            int r = rnd.Next(soundChannels.Length);
            soundChannels[r].Sound = snd;
            return soundChannels[r];
        }

        /// <summary>
        /// Takes the first slot that is empty or whose music has stopped, and otherwise overwrites
        /// a random slot. MusicChannel is a struct, so the assignment writes into the array
        /// element, and the caller gets a copy that shares Source and ALBuffers.
        /// </summary>
        internal static MusicChannel AllocateMusicChannel(MusicInstance snd)
        {
            for(int i = 0; i < musicChannels.Length; i++)
            {
                if (musicChannels[i].Sound == null || !musicChannels[i].Sound.Playing)
                {
                    musicChannels[i].Sound = snd;
                    return musicChannels[i];
                }
            }

            int r = rnd.Next(musicChannels.Length);
            musicChannels[r].Sound = snd;
            return musicChannels[r];
        }
        
        static OpenTK.Vector2 listenerPos;

        public static void SetListener(OpenTK.Vector2 pos) { listenerPos = pos; }

        public static void Update()
        {
            if(context == null) return;

            foreach (var i in posSounds)
                if (!i.Sound.Playing)
                    posSoundsToRemove.Add(i);
                else
                    Configure3D(i.Position, i.Range, i.Sound);

            foreach (var i in posSoundsToRemove)
                posSounds.Remove(i);
            posSoundsToRemove.Clear();
            
            foreach (var chan in musicChannels)
                if (chan.Sound != null)
                    chan.Sound.Update();
        }

        public static void StopAllSounds()
        {
            if (context == null) return;

            foreach (var i in posSounds)
                i.Sound.Stop();

            posSounds.Clear();
            posSoundsToRemove.Clear();
        }

        public static void StopMusic()
        {
            if (context == null) return;

            foreach (var chan in musicChannels)
                if (chan.Sound != null)
                    chan.Sound.Stop();

            currMusic = null;
        }

        internal static void RegisterPositionalSound(SoundInstance snd, float range, OpenTK.Vector2 pos)
        {
            var psi = new SoundInstancePosition(snd, range, pos);
            snd.instancePos = psi;

            posSounds.Add(psi);
        }

        internal static float Get3DVolume(OpenTK.Vector2 pos, float range)
        {
            var r = (pos - listenerPos).LengthFast;

            // Volume is full up to range and then falls off linearly to silence over the next 10
            // units. Example: with range 20 and the listener 25 away, (20 − 25) / 10 + 1 = 0.5, so
            // the volume is 0.5 × SFXVolume. At a distance of 30 or more it clamps to 0.
            float dist = Math.Min(1, (range - r) / 10.0f + 1);

            return Math.Max(0.0f, dist * SFXVolume);
        }

        internal static void Configure3D(OpenTK.Vector2 pos, float range, SoundInstance snd)
        {
            snd.Volume = Get3DVolume(pos, range);
        }

        public static bool Initialize(float glblVol, float musicVol, float sfxVol)
        {
            try
            {
                Console.WriteLine(OpenTK.Audio.AudioContext.DefaultDevice);
                context = new OpenTK.Audio.AudioContext();
            }
            catch (Exception)
            {
                context = null;
                return false;
            }

            rnd = new System.Random();

            posSounds = new List<SoundInstancePosition>();
            posSoundsToRemove = new List<SoundInstancePosition>();

            List<MusicChannel> musicChan = new List<MusicChannel>();

            for (int i = 0; i < 8; i++)
            {
                int src = AL.GenSource();
                // A source id of 0 ends allocation early, so a pool can hold fewer than 8 or 80
                // channels.
                if (src == 0) break;

                int[] bufs = new int[4];
                for (int j = 0; j < bufs.Length; j++)
                    bufs[j] = AL.GenBuffer();

                musicChan.Add(new MusicChannel(src, bufs));
            }

            musicChannels = musicChan.ToArray();

            List<SoundChannel> soundChan = new List<SoundChannel>();

            for (int i = 0; i < 80; i++)
            {
                int src = AL.GenSource();
                if (src == 0) break;

                soundChan.Add(new SoundChannel(src));
            }

            soundChannels = soundChan.ToArray();
        
            // Set through the property so that the listener gain is applied now that the context
            // exists.
            GlobalVolume = glblVol;
            SFXVolume = sfxVol;
            MusicVolume = musicVol;

            return true;
        }
    }

    class SoundInstancePosition
    {
        public readonly SoundInstance Sound;
        public float Range;
        public OpenTK.Vector2 Position;

        public SoundInstancePosition(SoundInstance snd, float range, OpenTK.Vector2 pos)
        {
            Sound = snd;
            Range = range;
            Position = pos;
        }
    }

    class SoundChannel
    {
        public readonly int Source;
        public float Volume;
        public SoundInstance Sound;

        public SoundChannel(int source)
        {
            Source = source;
            Sound = null;
            Volume = 1.0f;
        }
    }

    struct MusicChannel
    {
        public readonly int Source;
        public readonly int[] ALBuffers;
        public MusicInstance Sound;

        public MusicChannel(int source, int[] alBuffers)
        {
            Source = source;
            ALBuffers = alBuffers;
            Sound = null;
        }
    }
}
