/*
 * Holds an animation's frames, each a duration with a Point and a Rectangle, and maps an elapsed
 * time to the frame showing at that moment, looping over the total duration.
 */
using System;
using System.Drawing;

namespace TiltedEngine
{
    public class SpriteFrames
    {
        Tuple<int, Point, Rectangle>[] frames;
        public int TotalTime { get; private set; }
        public int NumFrames { get; private set; }

        public SpriteFrames(params Tuple<int, Point, Rectangle>[] frames)
        {
            this.frames = frames;
            this.NumFrames = frames.Length;
            TotalTime = 0;
            for (int i = 0; i < this.frames.Length; i++)
            {
                TotalTime += this.frames[i].Item1;
            }
        }

        /// <summary>
        /// With durations 100, 50 and 100 (TotalTime 250), time 370 wraps to 120, passes frame 0
        /// with 20 left over and lands on frame 1. A time that ends exactly on a boundary belongs
        /// to the earlier frame, and negative times give frame 0. A TotalTime of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public int GetFrameIndex(int time)
        {
            time %= TotalTime;
            for (int i = 0; i < NumFrames; i++)
            {
                time -= frames[i].Item1;
                if (time <= 0)
                {
                    return i;
                }
            }
            return 0;
        }

        public Tuple<int, Point, Rectangle> Get(int frameIndex)
        {
            return frames[frameIndex];
        }
    }
}
