using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace TiltedEngine.Drawing
{
	/// <summary>
	/// Packs rectangles into a fixed bin with the maximal rectangles method: it keeps every
	/// maximal free rectangle, places a new one in the free rectangle that fits it best and splits
	/// the free rectangles it overlaps. Rectangles are never rotated.
	/// </summary>
	public class MaxRectsBinPack
	{
		public enum FreeRectChoiceHeuristic
		{
			/// Picks the free rectangle that leaves the smallest leftover on its shorter side.
			RectBestShortSideFit
		}

		private List<Rectangle> freeRects = new List<Rectangle>();

		public MaxRectsBinPack(int width, int height)
		{
			freeRects.Add(new Rectangle(0, 0, width, height));
		}

		/// <summary>
		/// Returns the placed rectangle, or one of zero height when it does not fit.
		/// </summary>
		public Rectangle Insert(int width, int height, FreeRectChoiceHeuristic method)
		{
			Rectangle node = FindPosition(width, height);
			if (node.Height != 0)
			{
				Place(node);
			}
			return node;
		}

		/// <summary>
		/// Places all rectangles (largest first) or none: on failure the bin is left as it was.
		/// results gets the placed rectangles in the order of rects.
		/// </summary>
		public bool InsertAll(List<Rectangle> rects, List<Rectangle> results, FreeRectChoiceHeuristic method)
		{
			var saved = new List<Rectangle>(freeRects);
			var placed = new Rectangle[rects.Count];
			foreach (int i in Enumerable.Range(0, rects.Count).OrderByDescending(i => Math.Max(rects[i].Width, rects[i].Height)))
			{
				placed[i] = Insert(rects[i].Width, rects[i].Height, method);
				if (placed[i].Height == 0)
				{
					freeRects = saved;
					return false;
				}
			}
			results.AddRange(placed);
			return true;
		}

		private Rectangle FindPosition(int width, int height)
		{
			Rectangle best = new Rectangle();
			int bestShortSide = int.MaxValue, bestLongSide = int.MaxValue;
			foreach (var free in freeRects)
			{
				if (free.Width < width || free.Height < height)
				{
					continue;
				}
				int leftoverX = free.Width - width, leftoverY = free.Height - height;
				int shortSide = Math.Min(leftoverX, leftoverY), longSide = Math.Max(leftoverX, leftoverY);
				if (shortSide < bestShortSide || (shortSide == bestShortSide && longSide < bestLongSide))
				{
					best = new Rectangle(free.X, free.Y, width, height);
					bestShortSide = shortSide;
					bestLongSide = longSide;
				}
			}
			return best;
		}

		/// <summary>
		/// Splits every free rectangle the node overlaps into the up to four parts around it, then
		/// drops free rectangles that lie inside another.
		/// </summary>
		private void Place(Rectangle node)
		{
			var next = new List<Rectangle>();
			foreach (var free in freeRects)
			{
				if (!free.IntersectsWith(node))
				{
					next.Add(free);
					continue;
				}
				if (node.X > free.X)
					next.Add(new Rectangle(free.X, free.Y, node.X - free.X, free.Height));
				if (node.Right < free.Right)
					next.Add(new Rectangle(node.Right, free.Y, free.Right - node.Right, free.Height));
				if (node.Y > free.Y)
					next.Add(new Rectangle(free.X, free.Y, free.Width, node.Y - free.Y));
				if (node.Bottom < free.Bottom)
					next.Add(new Rectangle(free.X, node.Bottom, free.Width, free.Bottom - node.Bottom));
			}
			freeRects = next.Where((r, i) => !next.Where((o, j) => j != i && o.Contains(r) && (o != r || j < i)).Any()).ToList();
		}
	}
}
