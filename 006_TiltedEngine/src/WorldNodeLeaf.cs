using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TiltedEngine;
using TiltedEngine.WorldObjects;

namespace TiltedEngine
{
    /// <summary>
    /// A class that defines a quadratic square in the game that either has or has not become active.
    /// </summary>
    public class WorldNodeLeaf : WorldNode
    {
        /// <summary>
        /// Changes are staged in these lists so Items is never modified while Update walks it.
        /// </summary>
        List<WorldObject> itemsToAdd;
        List<WorldObject> itemsToRemove;

        /// <summary>
        /// Keyed by layer id.
        /// </summary>
        Dictionary<int, TilemapTile[][]> Tilemaps;
        Dictionary<int, short[][]> BorderDict;

        /// <summary>
        /// Borders are not counted, so a leaf with only borders reads as empty.
        /// </summary>
        public bool IsEmpty { get { return Items.Count == 0 && itemsToAdd.Count == 0 && Tilemaps.Count == 0; } }

        public override int Depth { get { return 0; } }

        /// <summary>
        /// The world items in this node.
        /// </summary>
        public List<WorldObject> Items { get; private set; }

        bool active;
        long lastPing;

        /// <summary>
        /// Creates a new, empty leaf that represents a 20-by-20 area of the world.
        /// </summary>
        /// <param name="center">The point where the center of the leaf node should be.</param>
        public WorldNodeLeaf(WorldNodeBranch parent, Point center)
        {
            Parent = parent;

            lastPing = 0;
            active = false;

            Center = center;
            // A 20 by 20 square centered on the point; example: center (30,10) covers x 20 to 40
            // and y 0 to 20.
            Bounds = new RectangleF(center.X - 10, center.Y - 10, 20, 20);

            Items = new List<WorldObject>();
            itemsToAdd = new List<WorldObject>();
            itemsToRemove = new List<WorldObject>();

            Tilemaps = new Dictionary<int, TilemapTile[][]>();
            BorderDict = new Dictionary<int, short[][]>();

            // A leaf made without a parent builds its own ancestor chain.
            if (Parent == null) CreateParent();
        }

        /// <summary>
        /// Switches the tilemaps from the specified layers
        /// </summary>
        /// <param name="sw">The tilemaps to switch</param>
        public void SwitchTilemapLayers(List<Tuple<int, int>> sw)
        {
            // Layers not listed in sw are dropped, and two pairs with the same target keep the
            // last one.
            Dictionary<int, TilemapTile[][]> newTilemap = new Dictionary<int, TilemapTile[][]>();

            TilemapTile[][] map;

            foreach(var s in sw)
            {
                if(Tilemaps.TryGetValue(s.Item1, out map))
                {
                    newTilemap[s.Item2] = map;
                }
            }

            Tilemaps = newTilemap;
        }

        /// <summary>
        /// Gets a tilemap in this leaf object.
        /// </summary>
        /// <param name="id">The id of the tilemap to get.</param>
        /// <param name="isoTileset">Whether or not this leaf belongs to an isometric tileset.</param>
        /// <param name="createIfNew">Whether or not to create a new tilemap if there wasn't any with the specified id.</param>
        /// <returns>Returns the tile data of the tilemap.</returns>
        public TilemapTile[][] Tilemap(int id, bool isoTileset, bool createIfNew = false)
        {
            if (Tilemaps.ContainsKey(id)) return Tilemaps[id];
            if (!createIfNew) return null;

            var empty = Color.FromArgb(0, 255, 255, 255);
            // Isometric maps use half the rows and twice the columns: 10 rows of 40 instead of 20
            // rows of 20.
            int mul = isoTileset ? 2 : 1;

            var tiles = new TilemapTile[20 / mul][];

            for(int y = 0; y < 20 / mul; y++)
            {
                tiles[y] = new TilemapTile[20 * mul];
                for(int x = 0; x < 20 * mul; x++)
                {
                    // New tiles are tile 0 with a fully transparent white tint.
                    tiles[y][x].Tile = 0;
                    tiles[y][x].Tint = empty;
                }
            }

            Tilemaps.Add(id, tiles);
            return tiles;
        }

        /// <summary>
        /// Gets the border between layers 
        /// or <code>null</code> if there isn't any border between these layers.
        /// </summary>
        /// <param name="id">The combined ids of the layers in (higher id * 1000) + smaller id</param>
        /// <returns>The borders between the layers</returns>
        public short[][] Borders(int id)
        {
            short[][] borders;
            if (BorderDict.TryGetValue(id, out borders))
                return borders;

            return null;
        }

        /// <summary>
        /// Sets the borders between the specified layers
        /// </summary>
        /// <param name="id">The combined ids of the layers in (higher id * 1000) + smaller id</param>
        /// <param name="borders">The borders between the layers or <code>null</code>,
        /// if there isn't any border between these layers or the borders should be removed.</param>
        public void SetBorders(int id, short[][] borders)
        {
            // Storing null keeps the key; Borders then returns null the same way as for a missing
            // key.
            BorderDict[id] = borders;
        }

        /// <summary>
        /// Updates all objects in this node.
        /// </summary>
        /// <param name="ms">The time, in milliseconds, since the last update was done.</param>
        public override void Update(int ms)
        {
            foreach (var obj in Items)
            {
                // A true result from Update means the object wants to be destroyed.
                if (obj.Update(ms, this))
                {
                    // Delete the current object
                    obj.Destroyed(this);
                    obj.Dispose();
                    itemsToRemove.Add(obj);
                }
                else
                {
                    // Check if the object has moved to another quad.
                    var pos = obj.Position;

                    if (!Bounds.Contains(pos.X, pos.Y))
                    {
                        // Remove the reference from this node and move it to the parent node.
                        Parent.Place(pos.X, pos.Y, obj, active);
                        itemsToRemove.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes the update that was done on this node.
        /// </summary>
        public override void UpdateFinalize()
        {
            foreach (var item in itemsToRemove)
            {
                // An object moved or removed before it was merged is still in itemsToAdd and is
                // taken out there.
                if (!Items.Remove(item))
                    itemsToAdd.Remove(item);
            }

            itemsToRemove.Clear();

            // Indexed loop because the list is not changed inside; freshly added objects get a
            // zero-time update so expired ones die before their first frame.
            for (int i = 0; i < itemsToAdd.Count; i++)
            {
                WorldObject item = itemsToAdd[i];
                Items.Add(item);

                if (item.Update(0, this))
                {
                    // Delete the current object
                    item.Destroyed(this);
                    item.Dispose();
                    // Taken out of Items right away so the next Update does not run it.
                    Items.Remove(item);
                }
            }

            itemsToAdd.Clear();
        }

        /// <summary>
        /// "Places" an object into this node. If the position of the world object is outside of this node,
        /// the node will move the object up the tree until it finds a node to place it into.
        /// The object will remain in this node until the update cycle.
        /// </summary>
        /// <param name="x">The x position of the object.</param>
        /// <param name="y">The y position of the object.</param>
        /// <param name="obj">The object being moved around.</param>
        /// <param name="itemActive">Whether or not the item should be active.</param>
        public override void Place(float x, float y, WorldObject obj, bool itemActive)
        {
            if (Bounds.Contains(x, y))
            {
                itemsToAdd.Add(obj);
                // Brings the object's state in line with this leaf when it differs from the state
                // it came with.
                if (itemActive && !active) obj.Deactivate();
                else if(!itemActive && active) obj.Activate();
            }
            else Parent.Place(x, y, obj, itemActive);
        }

        /// <summary>
        /// Removes an object from the world in which this node is a part of.
        /// If the world object is not found in this node, the removal is passed
        /// up the tree until it is found.
        /// </summary>
        /// <param name="obj">The world object to remove.</param>
        public override void Remove(WorldObject obj)
        {
            // The object's position decides the leaf, so an object that has moved out of bounds is
            // searched for up the tree.
            if (Bounds.Contains(obj.Position.X, obj.Position.Y))
            {
                obj.Destroyed(this);
                obj.Dispose();
                itemsToRemove.Add(obj);
            }
            else Parent.Remove(obj);
        }

        /// <summary>
        /// Adds an item to this node.
        /// </summary>
        /// <param name="obj">The object to add.</param>
        public void AddItem(WorldObject obj)
        {
            itemsToAdd.Add(obj);
            // Unlike Place, this only activates and never deactivates, so the caller must pass an
            // object in the inactive state.
            if (active) obj.Activate();
        }

        /// <summary>
        /// Adds the items to the world from world generation.
        /// </summary>
        /// <param name="items">The items to add.</param>
        public void WorldGenerated(IEnumerable<WorldObject> items)
        {
            // Added straight to Items, bypassing staging, so it must not run during Update.
            foreach (var item in items) Items.Add(item);

            if (active)
                foreach (var item in Items)
                    item.Activate();
        }

        /// <summary>
        /// Calls the neighbouring nodes to prepare them to render this node.
        /// </summary>
        /// <param name="rect">The rectangle that is being rendered.</param>
        /// <param name="timeNow">The current time. This is used as an identifier so multiple
        /// calls to this method won't call the same node twice.</param>
        public override void Ping(RectangleF rect, long timeNow)
        {
            // A ping records the time and wakes the leaf; Purge later puts it to sleep once no
            // ping has come for maxAge.
            lastPing = timeNow;
            if (!active) Activate();
        }

        /// <summary>
        /// Purges unused nodes in this tree.
        /// </summary>
        /// <param name="timeNow">The current time.</param>
        /// <param name="maxAge">The maximum number of milliseconds passed from the
        /// current time since the node was last rendered for sure.</param>
        public override void Purge(long timeNow, long maxAge)
        {
            if (active && timeNow - lastPing > maxAge)
                Deactivate();
        }

        /// <summary>
        /// Activates the node.
        /// </summary>
        protected override void Activate()
        {
            active = true;
            foreach (var item in Items) item.Activate();
        }

        /// <summary>
        /// Deactivates the node.
        /// </summary>
        protected override void Deactivate()
        {
            active = false;
            foreach (var item in Items) item.Deactivate();
        }

        /// <summary>
        /// Adds a range of appropriate nodes to the given list.
        /// </summary>
        /// <param name="nodes">The list to which add the node.</param>
        /// <param name="rect">The rectangle which must intersect the node.</param>
        /// <param name="createNew"><b>Don't use.</b></param>
        public override void GetNodesWithin(List<WorldNodeLeaf> nodes, RectangleF rect, bool createNew = false)
        {
            if (!Bounds.IntersectsWith(rect))
            {
                Parent.GetNodesWithin(nodes, rect, false);
                return;
            }

            nodes.Add(this);
        }

		/// <summary>
		/// Gets the lowest level node that contains the specified point or will contain it if it exists.
		/// </summary>
		/// <param name="x">The X-coordinate of the point</param>
		/// <param name="y">The Y-coordinate of the point</param>
        /// <param name="d">The depth the calling sibling node is on.</param>
		/// <returns>The lowest level node that contains the point</returns>
		public override WorldNode GetContainerAtDepth(float x, float y, int d)
        {
            // The leaf answers only at depth 0 or below; otherwise the search goes on through the
            // parent.
            if(d <= 0 && Bounds.Contains(x, y))
            {
                return this;
            }
            else
            {
                return Parent.GetContainerAtDepth(x, y, d);
            }
        }

		/// <summary>
		/// Executes the action for each child leaf node on this node and all child nodes.
		/// </summary>
		/// <param name="action">The action to execute</param>
		public override void ExecuteOnAllChildLeafs(Action<WorldNodeLeaf> action)
		{
			action(this);
		}

		/// <summary>
		/// Finds an object with the specified object id and returns it.
		/// </summary>
		/// <param name="id">The id of the object to find.</param>
		public override WorldObject FindObject(int id)
        {
            foreach (var item in Items)
                if (item.HasId(id)) return item;

            // Pending and removed objects are also found, so an id stays reachable within the
            // frame it changes.
            foreach (var item in itemsToAdd)
                if (item.HasId(id)) return item;

            foreach (var item in itemsToRemove)
                if (item.HasId(id)) return item;

            return null;
        }

        /// <summary>
        /// Disposes all unmanaged resources used by this node and all child nodes.
        /// </summary>
        public override void Dispose()
        {
            foreach (var item in Items) item.Dispose();
            foreach (var item in itemsToAdd) item.Dispose();
            foreach (var item in itemsToRemove) item.Dispose();

            Tilemaps.Clear();
            Items.Clear();
            itemsToAdd.Clear();
            itemsToRemove.Clear();
        }
    }
}
