/*
 * Chooses which border tile index a tile gets from which of its neighbours are filled (Tile > 0),
 * for orthogonal and staggered isometric tilemaps. Configure must run before GetTileBorder,
 * because Get reads tileset, node and tiles. Neighbour lookups that fall off the current 20x20
 * chunk go through the world node tree to the adjacent leaf's tilemap and wrap the coordinates
 * into it.
 */
using System.Drawing;

namespace TiltedEngine.Drawing
{
    public struct BorderDrawHelper
    {
        private Tileset tileset;
        private WorldNode node;
        private TilemapTile[][] tiles;


        /// <summary>
        /// Must be called before any lookup; a default struct has a null tileset and Get would
        /// throw.
        /// </summary>
        public void Configure(Tileset tileset, WorldNode node, TilemapTile[][] tiles)
        {
            this.tileset = tileset;
            this.node = node;
            this.tiles = tiles;
        }

        /// <summary>
        /// Orthogonal neighbours: each direction is a one-step offset in x and y.
        /// </summary>
        private bool GetT(int x, int y, TilesetBorder dir)
        {
            Point p;
            switch (dir)
            {
                case TilesetBorder.North:
                    p = new Point(x, y - 1);
                    break;
                case TilesetBorder.South:
                    p = new Point(x, y + 1);
                    break;
                case TilesetBorder.West:
                    p = new Point(x - 1, y);
                    break;
                case TilesetBorder.East:
                    p = new Point(x + 1, y);
                    break;
                case TilesetBorder.NorthEast:
                    p = new Point(x + 1, y - 1);
                    break;
                case TilesetBorder.NorthWest:
                    p = new Point(x - 1, y - 1);
                    break;
                case TilesetBorder.SouthEast:
                    p = new Point(x + 1, y + 1);
                    break;
                case TilesetBorder.SouthWest:
                    p = new Point(x - 1, y + 1);
                    break;
                default:
                    p = new Point(x, y);
                    break;
            }
            return Get(p.X, p.Y);
        }
        /// <summary>
        /// Staggered isometric layout: north and south are two rows away in the same column, and
        /// diagonal neighbours are one row away with a column shift that depends on row parity. For
        /// example, NorthEast of (3,4) is (4,3), while NorthEast of (3,5) is (3,4).
        /// </summary>
        private bool GetIsoT(int x, int y, TilesetBorder dir)
        {
            Point p;
            switch (dir)
            {
                case TilesetBorder.North:
                    p = new Point(x, y - 2);
                    break;
                case TilesetBorder.South:
                    p = new Point(x, y + 2);
                    break;
                case TilesetBorder.West:
                    p = new Point(x - 1, y);
                    break;
                case TilesetBorder.East:
                    p = new Point(x + 1, y);
                    break;
                case TilesetBorder.NorthEast:
                    p = (y % 2 == 0) ? new Point(x + 1, y - 1) : new Point(x, y - 1);
                    break;
                case TilesetBorder.NorthWest:
                    p = (y % 2 == 0) ? new Point(x, y - 1) : new Point(x - 1, y - 1);
                    break;
                case TilesetBorder.SouthEast:
                    p = (y % 2 == 0) ? new Point(x + 1, y + 1) : new Point(x, y + 1);
                    break;
                case TilesetBorder.SouthWest:
                    p = (y % 2 == 0) ? new Point(x, y + 1) : new Point(x - 1, y + 1);
                    break;
                default:
                    p = new Point(x, y);
                    break;
            }
            return Get(p.X, p.Y);
        }

        /// <summary>
        /// Orthogonal chunks are 20x20 tiles; isometric chunks are 10 columns by 40 rows.
        /// </summary>
        private bool Get(int x, int y)
        {
            int ymult = (tileset.Isometric) ? 2 : 1;
            
            if (x >= 20 / ymult || y >= 20 * ymult || x < 0 || y < 0)
            {
                int rx = 20 / ymult;
                int ry = 20 * ymult;
                // Converts the out-of-range tile coordinate into a world position relative to this
                // node's bounds to find the neighbouring leaf.
                WorldNodeLeaf leaf = (WorldNodeLeaf)node.GetContainer(node.Bounds.Left + x * ymult, node.Bounds.Top + ((float)y / ymult));
                TilemapTile[][] neighbourTilemap = leaf.Tilemap(tileset.Level, tileset.Isometric);
                if(neighbourTilemap == null)
                {
                    return false;
                }
                // Wraps into the neighbour, for example x = -1 with rx = 20 gives 19, and x = 20
                // gives 0; this only works for offsets less than one chunk away.
                x = (x + rx) % rx;
                y = (y + ry) % ry;
                return (neighbourTilemap[x][y].Tile > 0);
            }
            else
            {
                if (tiles == null)
                {
                    return false;
                }
                return (tiles[x][y].Tile > 0);
            }
        }

        /// <summary>
        /// Returns a border index from 0 to 11, or -1 when no tested neighbour is filled.
        /// Two-neighbour cases are tested first so they take precedence over single sides. For
        /// example, an orthogonal tile with filled West and North neighbours gets 8 even though
        /// North alone would give 1.
        /// </summary>
        public short GetTileBorder(int x, int y)
        {
            if (tileset.Isometric)
            {
                //top vs top corners
                if (GetIsoT(x, y, TilesetBorder.SouthWest)
                    && GetIsoT(x, y, TilesetBorder.SouthEast))
                    return 8;

                if (GetIsoT(x, y, TilesetBorder.SouthWest)
                    && GetIsoT(x, y, TilesetBorder.NorthWest))
                    return 11;

                if (GetIsoT(x, y, TilesetBorder.SouthEast)
                    && GetIsoT(x, y, TilesetBorder.NorthEast))
                    return 10;

                if (GetIsoT(x, y, TilesetBorder.NorthWest)
                    && GetIsoT(x, y, TilesetBorder.NorthEast))
                    return 9;

                //corners of two things
                if (GetIsoT(x, y, TilesetBorder.SouthEast))
                    return 5;

                if (GetIsoT(x, y, TilesetBorder.SouthWest))
                    return 4;

                if (GetIsoT(x, y, TilesetBorder.NorthEast))
                    return 7;

                if (GetIsoT(x, y, TilesetBorder.NorthWest))
                    return 6;

                //normal top borders
                if (GetIsoT(x, y, TilesetBorder.North))
                    return 1;

                if (GetIsoT(x, y, TilesetBorder.South))
                    return 0;

                if (GetIsoT(x, y, TilesetBorder.West))
                    return 3;

                if (GetIsoT(x, y, TilesetBorder.East))
                    return 2;
            }
            else
            {
                //top vs top corners
                if (GetT(x, y, TilesetBorder.West) && GetT(x, y, TilesetBorder.North))
                    return 8;

                if (GetT(x, y, TilesetBorder.East) && GetT(x, y, TilesetBorder.North))
                    return 11;

                if (GetT(x, y, TilesetBorder.South) && GetT(x, y, TilesetBorder.West))
                    return 10;

                if (GetT(x, y, TilesetBorder.South) && GetT(x, y, TilesetBorder.East))
                    return 9;


                //normal top borders
                if (GetT(x, y, TilesetBorder.North))
                    return 1;

                if (GetT(x, y, TilesetBorder.South))
                    return 0;

                if (GetT(x, y, TilesetBorder.West))
                    return 3;

                if (GetT(x, y, TilesetBorder.East))
                    return 2;

                //corners of two things
                if (GetT(x, y, TilesetBorder.SouthEast))
                    return 5;

                if (GetT(x, y, TilesetBorder.SouthWest))
                    return 4;

                if (GetT(x, y, TilesetBorder.NorthEast))
                    return 7;

                if (GetT(x, y, TilesetBorder.NorthWest))
                    return 6;

                return -1;
            }

            return -1;
        }
    }
}
