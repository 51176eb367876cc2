/*
 * Tracks which parts of the world the minimap reveals, using a grid of boolean cells gSz meters
 * square. The world-node constructor sizes the grid to cover every non-empty leaf plus a 5 m
 * margin, with every cell hidden. Update reveals the cells around each player at most every 200
 * ms, and ShowAll reveals all of them. SaveData packs the cells into ints 32 at a time, and the
 * SObject constructor unpacks the same layout.
 */
using System;
using OpenTK;
using TiltedEngine;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace ARPGGame
{
    public class MinimapObscurer
    {
        public const float gSz = 2f; // uses squares this large, in meters

        /// <summary>
        /// World position of grid cell (0,0). Cell (x,y) covers origin + (x,y) * gSz.
        /// </summary>
        public Vector2 origin;
        public bool[,] worldGrid;

        public int Width;
        public int Height;

        // update minimap only every so often
        private int counter = 0;

        public MinimapObscurer(WorldNode world)
        {
            // find relevant parent
            while (world.Parent != null)
                world = world.Parent;

            // The bounds start at 0, so the grid always contains the world origin. For example,
            // leaves spanning x 10 to 50 give left 0 and right 50, then -5 to 55 after the margin.
            float left, right, top, bot;
            left = right = top = bot = 0;
            world.ExecuteOnAllChildLeafs((leaf) =>
            {
                if (leaf.IsEmpty)
                    return;

                left = Math.Min(left, leaf.Bounds.Left);
                right = Math.Max(right, leaf.Bounds.Right);
                top = Math.Min(top, leaf.Bounds.Top);
                bot = Math.Max(bot, leaf.Bounds.Bottom);
            });

            left -= 5;
            right += 5;
            top -= 5;
            bot += 5;

            // Rounds to the nearest cell. For example, a span of 60 m gives 30 cells.
            Width = (int)(((right - left)) / gSz + 0.5f);
            Height = (int)(((bot - top)) / gSz + 0.5f);

            origin = new Vector2(left, top);

            worldGrid = new bool[Width, Height];
        }

        public MinimapObscurer(SObject save)
        {
            Width = save["width"].GetInteger();
            Height = save["height"].GetInteger();

            origin = new Vector2(save["x"].GetFloat(), save["y"].GetFloat());

            worldGrid = new bool[Width, Height];
            var data = save["data"].GetIntegerArray();
            // Cells are read in linear order x + y * Width, and bit k of int i/32 holds cell i +
            // k.
            for (int i = 0; i < Width * Height; i += 32)
            {
                int val = data[i / 32];

                for (int k = 0; k < 32; ++k)
                {
                    int x = i + k;
                    int j = x % Width;
                    int yy = x / Width;

                    // Stops at the last cell, because the final int may be only partly filled.
                    if (x >= Width * Height) break;

                    worldGrid[j, yy] = ((val >> k) & 1) == 1;
                }
            }
        }

        public SObject SaveData()
        {
            SObject obj = new SObject();
            obj["width"] = Width;
            obj["height"] = Height;
            obj["x"] = origin.X;
            obj["y"] = origin.Y;

            var data = new System.Collections.Generic.List<int>();
            // Mirrors the loading layout. For example, 45 cells give two ints, and the second uses
            // bits 0 to 12.
            for (int i = 0; i < Width * Height; i += 32)
            {
                int val = 0;
                for (int k = 0; k < 32; ++k)
                {
                    int x = i + k;
                    int j = x % Width;
                    int yy = x / Width;

                    if (x >= Width * Height) break;
                    if (worldGrid[j, yy]) val |= 1 << k;
                }

                data.Add(val);
            }
            obj["data"] = data.ToArray();

            return obj;
        }

        public void Update(int ms)
        {
            counter -= ms;
            if (counter <= 0)
            {
                counter = 200;
                foreach (var plr in GameBase.Instance.GetPlayers())
                {
                    Vector2 gridPos = plr.Position - origin;

                    // Reveals a square reaching 8 m on each side of the player, clamped to the
                    // grid. For example, at grid position (20,20) the cells 6 to 13 on each axis
                    // become visible. A player far outside the grid yields an empty range.
                    int xLow = (int)Math.Max((gridPos.X - 8) / gSz, 0);
                    int yLow = (int)Math.Max((gridPos.Y - 8) / gSz, 0);
                    int xUp = (int)Math.Min((gridPos.X + 8) / gSz, Width);
                    int yUp = (int)Math.Min((gridPos.Y + 8) / gSz, Height);

                    for (int x = xLow; x < xUp; ++x)
                        for (int y = yLow; y < yUp; ++y)
                        {
                            worldGrid[x, y] = true;
                        }
                }
            }
        }

        public void ShowAll()
        {
            for (int x = 0; x < Width; ++x)
                for (int y = 0; y < Height; ++y)
                {
                    worldGrid[x, y] = true;
                }
        }
    }
}
