
/*
 * Starts background music from a set of streaming sources, replacing the engine-wide instance held
 * in SoundEngine.currMusic.
 */
namespace TiltedEngine.Audio
{
    public class Music
    {
        StreamingSoundSource[] sndSrcs;

        internal Music(StreamingSoundSource[] sources)
        {
            sndSrcs = sources;
        }

        public MusicInstance Play()
        {
            if (SoundEngine.context == null)
                return null;

            if (sndSrcs.Length <= 0)
                return null;

            // The same source array reference means this track is already playing, so the running
            // instance is returned instead of restarting it.
            if (SoundEngine.currMusic != null &&
                SoundEngine.currMusic.sndSrc == this.sndSrcs)
                return SoundEngine.currMusic;

            if (SoundEngine.currMusic != null)
                SoundEngine.currMusic.Stop();
            SoundEngine.currMusic = new MusicInstance(sndSrcs, SoundEngine.MusicVolume);
            return SoundEngine.currMusic;
        }
    }
}
