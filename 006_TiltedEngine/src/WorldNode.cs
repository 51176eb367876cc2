/*
 * Defines the shared behaviour of a square spatial tree in which a node at depth d spans 20·3^d
 * units and a branch splits into a 3×3 grid of children. Lookups that reach outside the tree grow
 * it upward through CreateParent, which wraps the current node as the middle child of a larger
 * branch. GetNeighboring, GetContainer and PickObject rest only on the abstract
 * GetContainerAtDepth and GetNodesWithin, so their node creation and traversal come from the
 * subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TiltedEngine.WorldObjects;

namespace TiltedEngine
{
	public abstract class WorldNode : IDisposable
	{
        /// <summary>
        /// Side length of a depth-0 node; branch bounds scale the same 20 by 3 per level.
        /// </summary>
        public const int nodeSide = 20;

		public WorldNodeBranch Parent { get; protected set; }
		public RectangleF Bounds { get; protected set; }
		public Point Center { get; protected set; }
		public abstract int Depth { get; }
        public bool Contains(float x, float y) { return Bounds.Contains(x, y); }
        public bool ContainsAny(RectangleF rect) { return Bounds.Contains(rect); }
        public bool Intersects(RectangleF rect) { return Bounds.IntersectsWith(rect); }

        protected WorldNodeBranch CreateParent()
        {
            // The new branch sits one level up on the same center with this node as its middle
            // child, so this node's area is unchanged; a depth-1 node at (0,0) with side 60 gets a
            // depth-2 parent spanning -90 to 90.
            WorldNodeBranch branch = new WorldNodeBranch(null, Center, Depth + 1, this);
            Parent = branch;
            return branch;
        }

        public abstract void Update(int ms);
        public abstract void UpdateFinalize();

        public IEnumerable<WorldNode> GetNeighboring()
        {
            List<WorldNode> nodes = new List<WorldNode>();
            // The offset is one full node width, so each lookup lands in the middle of an adjacent
            // same-depth cell, e.g. ±20 for a node of side 20.
            float halfSide = Bounds.Width;
            
            // Directly-neighbouring
            nodes.Add(GetContainerAtDepth(Center.X - halfSide, Center.Y - halfSide, Depth));
            nodes.Add(GetContainerAtDepth(Center.X, Center.Y - halfSide, Depth));
            nodes.Add(GetContainerAtDepth(Center.X + halfSide, Center.Y - halfSide, Depth));
            nodes.Add(GetContainerAtDepth(Center.X - halfSide, Center.Y, Depth));
            nodes.Add(GetContainerAtDepth(Center.X, Center.Y, Depth));
            nodes.Add(GetContainerAtDepth(Center.X + halfSide, Center.Y, Depth));
            nodes.Add(GetContainerAtDepth(Center.X - halfSide, Center.Y + halfSide, Depth));
            nodes.Add(GetContainerAtDepth(Center.X, Center.Y + halfSide, Depth));
            nodes.Add(GetContainerAtDepth(Center.X + halfSide, Center.Y + halfSide, Depth));

            // Non-directly neighbouring
            nodes.Add(GetContainerAtDepth(Center.X, Center.Y - halfSide * 2, Depth));
            nodes.Add(GetContainerAtDepth(Center.X, Center.Y + halfSide * 2, Depth));
            nodes.Add(GetContainerAtDepth(Center.X - halfSide * 2, Center.Y, Depth));
            nodes.Add(GetContainerAtDepth(Center.X + halfSide * 2, Center.Y, Depth));
            // Thirteen lookups: the 3×3 block around and including this node, then the cells two
            // widths away straight up, down, left and right.
            return nodes;
        }

        public abstract void Place(float x, float y, WorldObject obj, bool itemActive);
        public void Place(float x, float y, WorldObject obj) { Place(x, y, obj, false); }
        public abstract void Ping(RectangleF rect, long timeNow);
        public abstract void Purge(long timeNow, long maxAge);
        protected abstract void Activate();
        protected abstract void Deactivate();

        public WorldNode GetContainer(float x, float y)
        {
            return GetContainerAtDepth(x, y, 0);
        }

        public abstract void GetNodesWithin(List<WorldNodeLeaf> nodes, RectangleF rect, bool createNew = false);
        public abstract WorldNode GetContainerAtDepth(float x, float y, int d);
        public abstract void ExecuteOnAllChildLeafs(Action<WorldNodeLeaf> action);
        public abstract void Remove(WorldObject obj);
        public abstract void Dispose();
        public abstract WorldObject FindObject(int id);

        public void PickObject(List<WorldObject> items, RectangleF rectangle)
        {
            List<WorldNodeLeaf> nodes = new List<WorldNodeLeaf>();
            // The search area is widened by nodeSide/2 on each side and truncated to integers,
            // e.g. (5,5,10,10) becomes (-5,-5,30,30), so leaves just past the edge are scanned;
            // createNew stays false, so only existing leaves are visited.
            GetNodesWithin(nodes, new RectangleF(
                (int)(rectangle.X - nodeSide/2), (int)(rectangle.Y - nodeSide/2),
                (int)rectangle.Width + nodeSide, (int)rectangle.Height + nodeSide));
            foreach (WorldNodeLeaf node in nodes)
            {
                foreach (WorldObject item in node.Items)
                {
                    RectangleF itemRect = new RectangleF(item.Position.X - item.Size.X, item.Position.Y - item.Size.Y, item.Size.Width, item.Size.Height);
                    // The item's own rectangle, not the widened area, decides whether it is
                    // picked.
                    if (itemRect.IntersectsWith(rectangle))
                        items.Add(item);
                }
            }
        }
    }
}
