/*
 * Lets the editor paint, display, randomize and save per-leaf tilemaps for each tileset in the
 * editor form's tilemap list. Update turns mouse strokes into per-tile alpha and random tile
 * variants inside a soft circular brush, and clears the leaf's cached borders so OnDraw rebuilds
 * them. OnDraw draws every shown tileset over each leaf near the camera during the PreShadows
 * pass, slicing sprites so one sprite spans several world cells. Save flattens each leaf's grids
 * into flat arrays, and Load hands saved data to the world loader. The form singleton supplies the
 * tileset list, filter state and brush settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TiltedEngine;
using TiltedEngine.Drawing;
using TiltedEngine.WorldObjects;
using WF = System.Windows.Forms;
using OpenTK;

namespace TiltedEditor
{
    /// <summary>
    /// Editor layer for tilemaps. Each leaf holds a grid per tileset level: 20 columns by 20 rows,
    /// or 10 by 40 when the tileset is isometric, so both shapes hold 400 cells. In a cell, Tile 0
    /// means empty and any other value is a 1-based index into tileset.Tiles.
    /// </summary>
    public class TilemapEditorLayer : EditorLayer
    {
        /// <summary>
        /// Picks the tile variant for each painted or randomized cell, so repeated strokes over the
        /// same area give new variants.
        /// </summary>
        Random rnd;

        Drawer drawer;
        BorderDrawHelper borderHelper;
        /// <summary>
        /// Maps each drawn tileset's name to the Level it had on the last draw; OnDraw refreshes it
        /// for every tileset it draws.
        /// </summary>
        Dictionary<string, int> oldTilesetNameToLayer = new Dictionary<string, int>();

        bool showBorders = true;
        /// <summary>
        /// True while a paint stroke is in progress, so Update can add one history entry when the
        /// mouse is released.
        /// </summary>
        bool editing = false;

        public TilemapEditorLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage) :
            base(renderedMenuItem, activateMenuItem, tabPage)
        {
            rnd = new Random();
        }

        public override void Initialize()
        {
            drawer = new Drawer();
            borderHelper = new BorderDrawHelper();
        }

        public override void Clear()
        {
            // Drops any stroke in progress, so no history entry is added for it afterwards.
            editing = false;
        }

        public override IEnumerable GetSelectableObjects()
        {
            // When unfilteredTilemaps is set it is used in place of the list box items, so
            // tilesets hidden by the filter can still be selected.
            return TiltedEditorForm.Instance.unfilteredTilemaps ?? (System.Collections.IEnumerable)TiltedEditorForm.Instance.tilemapListBox.Items;
        }

        public override void SelectObject(object obj)
        {
            TiltedEditorForm.Instance.tilemapListBox.SelectedItem = obj;
        }

        public override List<WorldObject> OnGetRenderables(Camera cam, WorldNode world)
        {
            // Returns null because this layer adds no world objects; tiles are drawn directly in
            // OnDraw.
            return null;
        }

        public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
        {
            if (drawState != DrawState.PreShadows)
                return;

            List<WorldNodeLeaf> leafs = new List<WorldNodeLeaf>();
            // The camera rectangle is widened by 2 units on each side so leaves touching the view
            // edge are still collected.
            world.GetNodesWithin(leafs, new RectangleF(cam.X - 2, cam.Y - 2, cam.W + 4, cam.H + 4), false);

            drawer.Begin(null, BlendMode.AlphaBlend);
            // The count and the items must come from the same source, either the unfiltered list
            // or the list box, chosen the same way in the loop below.
            int tilesetCount = (TiltedEditorForm.Instance.unfilteredTilemaps == null) ?
                TiltedEditorForm.Instance.tilemapListBox.Items.Count : TiltedEditorForm.Instance.unfilteredTilemaps.Count;
            for (int ti = 0; ti < tilesetCount; ti++)
            {
                Tileset tileset;
                if (TiltedEditorForm.Instance.unfilteredTilemaps == null)
                {
                    tileset = (Tileset)TiltedEditorForm.Instance.tilemapListBox.Items[ti];
                    if (!TiltedEditorForm.Instance.tilemapListBox.GetItemChecked(ti))
                        continue;
                }
                else
                {
                    tileset = (Tileset)TiltedEditorForm.Instance.unfilteredTilemaps[ti];
                    // A tileset is skipped only when it appears in the visible list box and is
                    // unchecked; tilesets absent from the filtered list are still drawn.
                    bool inFiltered = false;
                    for (int fi = 0; fi < TiltedEditorForm.Instance.tilemapListBox.Items.Count; fi++)
                        if ((object)tileset == TiltedEditorForm.Instance.tilemapListBox.Items[fi])
                        {
                            inFiltered = !TiltedEditorForm.Instance.tilemapListBox.GetItemChecked(fi);
                            break;
                        }
                    if (inFiltered)
                        continue;
                }

                oldTilesetNameToLayer[tileset.Name] = tileset.Level;

                // A sprite frame spans several world cells. Example: Scale 0.0625 gives tileSize
                // 16 pixels per cell, and a 64x64 frame gives tsizeX = tsizeY = 4 cells.
                int tileSize = (int)(1f / tileset.Tiles[0].Scale);
                int tsizeX = tileset.Tiles[0].Frame.Width / tileSize;
                int tsizeY = tileset.Tiles[0].Frame.Height / tileSize;

                foreach (WorldNodeLeaf leaf in leafs)
                {
                    float ox = leaf.Bounds.Left;
                    float oy = leaf.Bounds.Top;

                    // Passes false here, unlike the painting path in Update, which passes true.
                    TilemapTile[][] tiles = leaf.Tilemap(tileset.Level, tileset.Isometric, false);
                    if (tiles == null)
                        continue;

                    int itileSize = tileset.Isometric ? 2 : 1;

                    short[][] borders = null;
                    if (tileset.Borders != null && showBorders)
                    {
                        // Border tiles are cached per leaf and level. They are rebuilt here only
                        // when Update has cleared them with SetBorders(level, null).
                        borders = leaf.Borders(tileset.Level);
                        if (borders == null)
                        {
                            borderHelper.Configure(tileset, leaf, tiles);
                            borders = new short[20 / itileSize][];
                            for (int i = 0; i < 20 / itileSize; i++)
                            {
                                borders[i] = new short[20 * itileSize];
                                for (int j = 0; j < 20 * itileSize; j++)
                                    borders[i][j] = borderHelper.GetTileBorder(i, j);
                            }
                            leaf.SetBorders(tileset.Level, borders);

                            // Resets the helper so it holds no tileset, leaf or grid after the
                            // cache is built.
                            borderHelper.Configure(null, null, null);
                        }
                    }

                    for (int j = 0; j < 20 * itileSize; j++)
                    {
                        float y = leaf.Bounds.Top + j;
                        // Skips rows whose one-unit span lies wholly outside the camera; the same
                        // test applies to columns below.
                        if (y + 1 < cam.Y || y > cam.Y + cam.H)
                            continue;

                        uint ty = (uint)y / (uint)tsizeY;
                        // stepY is the row's offset inside the sprite. Example: y = 10 with tsizeY
                        // = 4 gives ty = 2 and stepY = 2, so the source rectangle starts 2 *
                        // tileSize pixels down the frame.
                        uint stepY = (uint)y - (ty * (uint)tsizeY);

                        for (int i = 0; i < 20 / itileSize; i++)
                        {
                            float x = leaf.Bounds.Left + i;
                            if (x + 1 < cam.X || x > cam.X + cam.W)
                                continue;

                            uint tx = (uint)x / (uint)tsizeX;
                            uint stepX = (uint)x - (tx * (uint)tsizeX);

                            Vector2 p = new Vector2(ox + i, oy + j);
                            TilemapTile tile = tiles[i][j];
                            // A cell with a tile draws that sprite with its tint. An empty cell
                            // draws its border sprite, if any, in white.
                            if (tile.Tile != 0)
                            {
                                Sprite sprite = tileset.Tiles[tile.Tile - 1];
                                drawer.DrawSprite(sprite.Texture,
                                    new RectangleF(p.X, p.Y, 1, 1),
                                    new Rectangle(sprite.Frame.X + ((int)stepX * tileSize), sprite.Frame.Y + ((int)stepY * tileSize), tileSize, tileSize),
                                    tile.Tint);
                            }
                            else if (borders != null)
                            {
                                short border = borders[i][j];
                                // A border value of -1 marks a cell with no border sprite.
                                if (border != -1)
                                {
                                    Sprite sprite = tileset.Borders[border];
                                    drawer.DrawSprite(sprite.Texture,
                                        new RectangleF(p.X, p.Y, 1, 1),
                                        new Rectangle(sprite.Frame.X + ((int)stepX * tileSize), sprite.Frame.Y + ((int)stepY * tileSize), tileSize, tileSize),
                                        Color.White);
                                }
                            }
                        }
                    }
                }
            }
            drawer.End();
        }

        public void SetBorders(WorldNode world, bool borders)
        {
            // Changes only whether borders are drawn; any cached borders stay in place for the
            // next time they are shown.
            showBorders = borders;
        }

        public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world)
        {
            if(!Active)
                return;

            Tileset tileset = TiltedEditorForm.Instance.tilemapListBox.SelectedItem as Tileset;
            if(tileset == null)
                return;

            int itileSize = tileset.Isometric ? 2 : 1;
            if (mouseState.LeftDown || mouseState.RightDown)
            {
                editing = true;
                // XOR makes the right button invert the erase checkbox: right-drag erases in paint
                // mode and paints in erase mode.
                bool erase = TiltedEditorForm.Instance.brushErase.Checked ^ mouseState.RightDown;
                // Checks the painted tileset so OnDraw shows the stroke.
                TiltedEditorForm.Instance.tilemapListBox.SetItemChecked(TiltedEditorForm.Instance.tilemapListBox.SelectedIndex, true);

                float brushSize = (float)TiltedEditorForm.Instance.brushSize.Value;

                // Brush area in whole units, padded by one unit on each side so cells on the brush
                // edge are reached.
                RectangleF bounds = new RectangleF((int)(mouseState.WorldPos.X - brushSize / 2) - 1, (int)(mouseState.WorldPos.Y - brushSize / 2) - 1, (int)brushSize + 2, (int)brushSize + 2);
                List<WorldNodeLeaf> leafs = new List<WorldNodeLeaf>();
                world.GetNodesWithin(leafs, bounds, true);

                foreach (WorldNodeLeaf leaf in leafs)
                {

                    TilemapTile[][] tiles = leaf.Tilemap(tileset.Level, tileset.Isometric, true);
                    if (tiles == null)
                        continue;
                    // Clears this level's cached borders so OnDraw rebuilds them from the edited
                    // grid.
                    leaf.SetBorders(tileset.Level, null);

                    for (int i = 0; i < 20 / itileSize; i++)
                        for (int j = 0; j < 20 * itileSize; j++)
                        {
                            float x = (leaf.Bounds.Left + i * itileSize) - mouseState.WorldPos.X + 0.5f * itileSize;
                            // x and y are the cell centre's offset from the cursor. In isometric
                            // grids, odd rows are shifted by half a cell.
                            float y = (leaf.Bounds.Top + j / (float)itileSize) - mouseState.WorldPos.Y + 0.5f;

                            if (tileset.Isometric)
                            {
                                if ((leaf.Bounds.Top + j) % 2 == 0)
                                    x += 1f;
                            }

                            // Falls off linearly from 1 at the brush centre to 0 at radius
                            // brushSize / 2. Isometric x offsets are divided by 2 inside the root,
                            // stretching the brush sideways.
                            double blend = 1 - Math.Sqrt((x * x) / itileSize + y * y) / (brushSize / 2);
                            if (blend <= 0)
                                continue;

                            // Hardness lifts the falloff toward 1. Example: brushSize 4, distance
                            // 1 gives 0.5; hardness 50 gives 0.75; alpha 100 gives (int)(0.75 *
                            // 255) = 191, added to the cell's alpha and clamped to 0..255.
                            blend = blend + (1 - blend) * (float)(TiltedEditorForm.Instance.brushHardness.Value / 100);
                            int alpha = (int)(blend * 255 * (float)(TiltedEditorForm.Instance.brushAlpha.Value / 100));
                            if (erase)
                                alpha = -alpha;

                            byte a = (byte)Math.Min(255, Math.Max(0, tiles[i][j].Tint.A + alpha));
                            // All four channels take the new alpha, so a cell's tint is a gray
                            // level equal to its coverage.
                            tiles[i][j].Tint = Color.FromArgb(a, a, a, a);
                            // Cells worn down to zero alpha become empty. Any other touched cell
                            // gets a fresh random variant on every update while the button is
                            // held.
                            if (a <= 0)
                                tiles[i][j].Tile = 0;
                            else
                                tiles[i][j].Tile = (short)(rnd.Next(tileset.Tiles.Length) + 1);
                        }
                }
            }
            else
            {
                if (editing)
                {
                    editing = false;
                    // One history entry per stroke, added on the first update after both buttons
                    // are released.
                    TiltedEditorForm.Instance.AddHistory("Edited tilemap");
                }
            }
        }

        public void RandomizeTiles(WorldNode world)
        {
            // Gives every non-empty cell a new random variant while keeping its tint, for each
            // tileset in the list box items only.
            world.ExecuteOnAllChildLeafs((WorldNodeLeaf leaf) =>
            {
                foreach (Tileset tileset in TiltedEditorForm.Instance.tilemapListBox.Items)
                {
                    TilemapTile[][] tiles = leaf.Tilemap(tileset.Level, tileset.Isometric, false);
                    if (tiles == null)
                        continue;

                    int itileSize = tileset.Isometric ? 2 : 1;
                    for (int i = 0; i < 20 / itileSize; i++)
                        for (int j = 0; j < 20 * itileSize; j++)
                        {
                            if (tiles[i][j].Tile <= 0)
                                continue;

                            tiles[i][j].Tile = (short)(rnd.Next(tileset.Tiles.Length) + 1);
                        }
                }
            });
        }

        public override void Save(SObject save, WorldNode world)
        {
            //Tilemap save
            SObject tilemapSaveData = new SObject();
            save["tilemap"] = tilemapSaveData;

            // Uses the unfiltered list when it is set, so tilesets hidden by the filter are still
            // saved.
            IEnumerable tilesets = TiltedEditorForm.Instance.unfilteredTilemaps ?? (System.Collections.IEnumerable)TiltedEditorForm.Instance.tilemapListBox.Items;

            List<SValue> tileData = new List<SValue>();
            world.ExecuteOnAllChildLeafs((WorldNodeLeaf leaf) =>
            {
                SObject leafData = new SObject();
                // The leaf is identified by its centre, along with the datasets below.
                leafData["x"] = leaf.Center.X;
                leafData["y"] = leaf.Center.Y;

                List<SValue> leafDataSets = new List<SValue>();
                foreach (Tileset tileset in tilesets)
                {
                    TilemapTile[][] tiles = leaf.Tilemap(tileset.Level, tileset.Isometric, false);
                    if (tiles == null)
                        continue;

                    SObject datasetSaveData = new SObject();
                    datasetSaveData["tileset"] = tileset.Name;

                    int ctotal = 0;

                    int itileSize = tileset.Isometric ? 2 : 1;
                    // Flat 400-entry arrays for tile index and each tint channel. Index is j * (20
                    // / itileSize) + i, so rows are 20 wide for square grids and 10 wide for
                    // isometric ones.
                    int[] td = new int[20 * 20], dsdr = new int[20 * 20], dsdg = new int[20 * 20], dsdb = new int[20 * 20], dsda = new int[20 * 20];
                    for (int i = 0; i < 20 / itileSize; i++)
                        for (int j = 0; j < 20 * itileSize; j++)
                        {
                            int index = j * (20 / itileSize) + i;
                            td[index] = tiles[i][j].Tile;
                            dsdr[index] = tiles[i][j].Tint.R;
                            dsdg[index] = tiles[i][j].Tint.G;
                            dsdb[index] = tiles[i][j].Tint.B;
                            dsda[index] = tiles[i][j].Tint.A;
                            ctotal += dsda[index];
                        }
                    datasetSaveData["data-t"] = td;
                    datasetSaveData["data-r"] = dsdr;
                    datasetSaveData["data-g"] = dsdg;
                    datasetSaveData["data-b"] = dsdb;
                    datasetSaveData["data-a"] = dsda;

                    // Datasets whose alpha sums to zero are left out, and leaves with no remaining
                    // datasets are left out entirely.
                    if (ctotal > 0)
                        leafDataSets.Add(datasetSaveData);
                }
                if (leafDataSets.Count == 0)
                    return;

                leafData["datasets"] = leafDataSets.ToArray();
                tileData.Add(leafData);
            });
            
            tilemapSaveData["tiledata"] = tileData.ToArray();
        }

        public override void Load(WorldLoader loader, SObject save, WorldNode world)
        {
            // Reading the "tilemap" data back into the world is left to the loader.
            loader.LoadTilemap(save, world);
        }
    }

    /// <summary>
    /// Holds the parallel arrays of one tilemap mesh patch: positions, colors and texture
    /// coordinates per vertex, plus 16-bit indices into them.
    /// </summary>
    class WorldNodeTilemapPatch
	{
		public Vector2[] Positions;
		public Color[] Colors;
		public Vector2[] TexCoords;

		public ushort[] Indices;
		
		/// <summary>
		/// Stores the given arrays by reference, so the caller and the patch share them.
		/// </summary>
		public WorldNodeTilemapPatch(ushort[] indices, Vector2[] pos, Color[] cols, Vector2[] tcs)
		{
			Indices = indices;
			Positions = pos;
			Colors = cols;
			TexCoords = tcs;
		}
	}
}
