using System;
using System.Drawing;
using TiltedEngine.Drawing;

namespace TiltedEngine
{
    /// <summary>
    /// An animated sprite: a texture, its frames and an own clock that loops over the frames.
    /// Scale turns texture pixels into world units. A glow sprite runs on the same clock.
    /// </summary>
    public class Sprite
    {
        private static Random random = new Random();

        private SpriteFrames frames;
        private bool randomStart;
        private int frameIndex;

        public Texture2D Texture { get; private set; }
        public float Scale { get; set; }
        public Sprite Glow { get; private set; }
        /// <summary>
        /// Time into the animation in ms, always below Length.
        /// </summary>
        public int Time { get; private set; }
        public int Length { get { return frames.TotalTime; } }
        public int FrameCount { get { return frames.NumFrames; } }
        public Rectangle Frame { get { return frames.Get(Math.Max(frameIndex, 0)).Item3; } }
        public Point Origin { get { return frames.Get(Math.Max(frameIndex, 0)).Item2; } }

        public Tuple<int, Point, Rectangle> this[int index] { get { return frames.Get(index); } }

        /// <summary>
        /// With randomStart every instance, copies included, starts at a random time.
        /// </summary>
        public Sprite(Texture2D texture, SpriteFrames frames, float scale = 1.0f, bool randomStart = false, Sprite glow = null)
        {
            Texture = texture;
            this.frames = frames;
            Scale = scale;
            this.randomStart = randomStart;
            Glow = glow;
            Reset();
            if (randomStart)
            {
                Update(random.Next(Length));
            }
        }

        /// <summary>
        /// Advances the clock; returns true when the shown frame changed.
        /// </summary>
        public bool Update(int ms)
        {
            if (Glow != null)
            {
                Glow.Update(ms);
            }
            Time = (Time + ms) % Length;
            int old = frameIndex;
            frameIndex = frames.GetFrameIndex(Time);
            return old != frameIndex;
        }

        /// <summary>
        /// Leaves no frame shown yet, so the next Update reports the first frame as a change.
        /// </summary>
        public void Reset()
        {
            Time = 0;
            frameIndex = -1;
            if (Glow != null)
            {
                Glow.Reset();
            }
        }

        /// <summary>
        /// A copy with its own clock and scale, sharing texture and frames.
        /// </summary>
        public Sprite Copy()
        {
            return new Sprite(Texture, frames, Scale, randomStart, Glow == null ? null : Glow.Copy());
        }
    }
}
