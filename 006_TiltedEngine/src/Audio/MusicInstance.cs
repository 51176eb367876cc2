/*
 * Streams music through one OpenAL source by keeping a small ring of buffers filled from a
 * randomly chosen streaming track, and moves on to another random track when the current one ends
 * or fails. The constructor takes a source and its buffers from the sound engine and starts
 * playback at once. Play(clip) fills and queues the buffers, and Update must then be called
 * regularly to refill them. Update recycles each buffer OpenAL has finished with, and after end of
 * data it waits for the queue to drain before restarting. currClip and eof carry the streaming
 * state between these calls.
 */
using System;
using OpenTK.Audio.OpenAL;

namespace TiltedEngine.Audio
{
    public class MusicInstance : IDisposable
    {
        /// <summary>
        /// Tracks to choose from on each (re)start; it must be non-empty, because Random.Next(0)
        /// returns 0 and indexing an empty array throws.
        /// </summary>
        internal readonly StreamingSoundSource[] sndSrc;
        private StreamingSoundSource currSndSrc;
        private readonly int source;
        private bool eof;
        private StreamingSoundSourceInstance currClip;
        /// <summary>
        /// Buffer names owned by the allocated music channel; they are refilled and requeued in
        /// place rather than recreated.
        /// </summary>
        private int[] alBuffers;
        /// <summary>
        /// Scratch space each buffer's segment is decoded into, 4096 bytes per fetch.
        /// </summary>
        private byte[] segmentBuffer;

        public float Volume
        {
            set
            {
                AL.Source(source, ALSourcef.Gain, value);
            }
        }

        /// <summary>
        /// True while a clip is assigned, not from the OpenAL source state, so it stays true during
        /// an underrun.
        /// </summary>
        public bool Playing
        {
            get
            {
                return (currClip != null);
            }
        }

        internal MusicInstance(StreamingSoundSource[] sndSrc, float volume)
        {
            this.sndSrc = sndSrc;
            // The channel is allocated with this instance, and its source and buffers are used
            // directly from then on.
            MusicChannel channel = SoundEngine.AllocateMusicChannel(this);
            this.source = channel.Source;
            this.alBuffers = channel.ALBuffers;

            Volume = volume;
            segmentBuffer = new byte[1024 * 4];
            Play();
        }

	    /// <summary>
	    /// Stopping first matters: in OpenAL a stopped source marks all its queued buffers
	    /// processed, so Play(clip) can unqueue every one before refilling.
	    /// </summary>
	    private void Play()
        {
            Stop();
            currSndSrc = sndSrc[EnemyHiveMind.Random.Next(sndSrc.Length)];
	        Play(currSndSrc.Instantiate());
        }

        public void Stop()
        {
            AL.SourceStop(source);
            currClip = null;
        }

        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// Primes up to alBuffers.Length buffers from the clip and queues only the first numBuffers
        /// of them. A clip shorter than the ring (read == 0 early) queues fewer buffers.
        /// </summary>
        private void Play(StreamingSoundSourceInstance clip)
        {
            DequeuUsedBuffers();
            currClip = clip;
            eof = false;
            int numBuffers = 0;
            for (int n = 0; n < alBuffers.Length; n++)
            {
                int read = clip.FetchData(segmentBuffer, segmentBuffer.Length);
                if (read > 0)
                {
                    AL.BufferData(alBuffers[n], currClip.ALFormat, segmentBuffer, read, currClip.SampleRate);
                    numBuffers++;
                }
                else if (read == 0)
                {
                    break;
                }
            }
            AL.SourceQueueBuffers(source, numBuffers, alBuffers);
            AL.SourcePlay(source);
        }

        /// <summary>
        /// Unqueues whatever the source has processed so the buffers can be filled again; the
        /// returned names are discarded because alBuffers already holds them.
        /// </summary>
        protected void DequeuUsedBuffers()
        {
            int buffersDone;
            AL.GetSource(source, ALGetSourcei.BuffersProcessed, out buffersDone);
            int[] unqueued = new int[buffersDone];
            AL.SourceUnqueueBuffers(source, buffersDone, unqueued);
        }

        /// <summary>
        /// One streaming step, meant to run every frame. For example, with 3 buffers queued and 2
        /// processed, both processed ones are unqueued, filled with the next two segments and
        /// queued again.
        /// </summary>
        public void Update()
        {
            if (currClip != null)
            {
                int buffersQueued, buffersDone;
                AL.GetSource(source, ALGetSourcei.BuffersQueued, out buffersQueued);
                AL.GetSource(source, ALGetSourcei.BuffersProcessed, out buffersDone);
                if (eof)  //already reached end
                {
                    // Processed buffers stay queued in this branch, so queued <= processed means
                    // the last audible segment has finished.
                    if (buffersQueued <= buffersDone) //all buffers processed
                    {
                        AL.SourceStop(source);
                        currClip = null;
                        Play();
                    }
                }
                else
                {
                    // Restarts the source after an underrun, when data is still queued but OpenAL
                    // stopped because it ran out.
                    if (buffersQueued - buffersDone > 0 && AL.GetError() == ALError.NoError && AL.GetSourceState(source) != ALSourceState.Playing)
                    {
                        AL.SourcePlay(source);
                    }

                    while (buffersDone > 0)
                    {
                        int current = 0;
                        AL.SourceUnqueueBuffers(source, 1, ref current);

                        if (eof)
                        {
                            buffersDone--;
                        }
                        else
                        {
                            int read = currClip.FetchData(segmentBuffer, segmentBuffer.Length);
                            if (read > 0)
                            {
                                AL.BufferData(current, currClip.ALFormat, segmentBuffer, read, currClip.SampleRate);
                                AL.SourceQueueBuffer(source, current);
                            }
                            else if (read == 0)
                            {
                                // End of data: the unqueued buffer is not requeued, and the
                                // remaining processed buffers in this loop are only unqueued
                                // through the eof branch above.
                                eof = true;
                            }
                            else
                            {
                                // A negative read is handled like an AL error: the track is
                                // abandoned and a new random one starts.
                                AL.SourceStop(source);
                                currClip = null;
                                Play();
                                return;
                            }
                            if (AL.GetError() != ALError.NoError)
                            {
                                AL.SourceStop(source);
                                currClip = null;
                                Play();
                                return;
                            }

                            buffersDone--;
                        }
                    }
                }
            }
        }
    }
}
