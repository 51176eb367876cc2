/*
 * Checks two drawing helpers: a sprite's animation keeps its own clock, separate from copies of
 * it, and the rectangle packer places either a whole batch or nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using TiltedEngine;
using TiltedEngine.Drawing;
using Xunit;

namespace Tests.Engine
{
    public class DrawingTests
    {
        [Fact]
        public void SpriteFramesAdvanceWithItsOwnClock()
        {
            var sprite = new Sprite(null, new SpriteFrames(
                Tuple.Create(100, new Point(1, 1), new Rectangle(0, 0, 8, 8)),
                Tuple.Create(50, new Point(2, 2), new Rectangle(8, 0, 8, 8))));
            var copy = sprite.Copy();
            Assert.True(sprite.Update(0));
            // Elapsed totals of 0, 100 and 101 give true, false, true, and by 101 the second frame
            // shows.
            Assert.False(sprite.Update(100));
            Assert.True(sprite.Update(1));
            Assert.Equal(new Rectangle(8, 0, 8, 8), sprite.Frame);
            Assert.Equal(new Point(2, 2), sprite.Origin);
            // The copy was taken before any update, so it still shows the first frame.
            Assert.Equal(new Rectangle(0, 0, 8, 8), copy.Frame);
            Assert.True(sprite.Update(49));
            // 101 + 49 = 150 completes the 100 + 50 cycle, so the clock wraps to 0.
            Assert.Equal(0, sprite.Time);
        }

        [Fact]
        public void InsertAllPlacesEverythingOrNothing()
        {
            var bin = new MaxRectsBinPack(64, 64);
            var h = MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestShortSideFit;
            var results = new List<Rectangle>();
            Assert.True(bin.InsertAll(new List<Rectangle> { new Rectangle(0, 0, 32, 32), new Rectangle(0, 0, 64, 32) }, results, h));
            Assert.Equal(new Size(32, 32), results[0].Size);
            Assert.Equal(new Size(64, 32), results[1].Size);
            Assert.False(results[0].IntersectsWith(results[1]));

            results.Clear();
            // After the first batch only 32x32 of the 64x64 bin is free, so two 32x32 pieces fail.
            // The failed batch adds nothing to results and leaves the bin as it was: 32x33 still
            // fails and 32x32 still fits.
            Assert.False(bin.InsertAll(new List<Rectangle> { new Rectangle(0, 0, 32, 32), new Rectangle(0, 0, 32, 32) }, results, h));
            Assert.Empty(results);
            Assert.Equal(0, bin.Insert(32, 33, h).Height);
            Assert.Equal(new Size(32, 32), bin.Insert(32, 32, h).Size);
        }
    }
}
