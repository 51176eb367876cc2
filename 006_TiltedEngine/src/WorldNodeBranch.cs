/*
 * Implements the inner nodes of the spatial tree: each branch covers a square of side 20·3^depth
 * and lazily builds nine children spaced one child side apart. Placement and container lookups
 * descend into the child holding the point and otherwise climb to the parent, creating a new root
 * at the top, so the tree grows outward on demand. Ping stamps and activates every built branch
 * touching a rectangle, and Purge later deactivates those not pinged within maxAge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using TiltedEngine.WorldObjects;

namespace TiltedEngine
{
    public class WorldNodeBranch : WorldNode
    {
		/// <summary>
		/// Null until first needed; once built it holds nine nodes in the order of deltas, with
		/// index 4 the middle.
		/// </summary>
		private WorldNode[] children;
        private int depth;
        private int depthScale;
        private bool active;
        private long lastPing;
		/// <summary>
		/// Row-major 3×3 offsets; index 4 is (0,0), the slot reused for a supplied center child.
		/// </summary>
		private static readonly Point[] deltas = new Point[]
		{
			new Point(-1, -1),
			new Point(0, -1),
			new Point(1, -1),
			new Point(-1, 0),
			new Point(0, 0),
			new Point(1, 0),
			new Point(-1, 1),
			new Point(0, 1),
            new Point(1, 1)
		};

        public WorldNodeBranch(WorldNodeBranch parent, Point center, int depth, WorldNode centerChild)
        {
			Parent = parent;
			this.depth = depth;
            this.lastPing = 0;
            this.active = false;
			Center = center;
			// Depth 2 gives depthScale 9 and side 180, so a branch centered at (0,0) spans -90 to
			// 90.
			depthScale = (int)Math.Pow(3, depth);
            int side = 20 * depthScale;
            Bounds = new RectangleF(center.X - side / 2, center.Y - side / 2, side, side);
			children = null;
            // Set when CreateParent builds this branch around an existing node.
            if (centerChild != null)
				CreateChildren(centerChild);
        }

        public override int Depth
        {
            get
            {
                return this.depth;
            }
        }

        public override void Update(int ms)
        {
            if (children != null)
            {
                foreach (WorldNode child in children)
                    child.Update(ms);
            }
        }

        public override void UpdateFinalize()
        {
            if (children != null)
            {
                foreach (WorldNode child in children)
                    child.UpdateFinalize();
            }
        }

        public override void Place(float x, float y, WorldObject obj, bool itemActive)
        {
            if (children == null)
                CreateChildren();
            for (int idx = 0; idx < 9; ++idx)
            {
                WorldNode child = children[idx];
                // RectangleF.Contains includes the left and top edges but not the right and
                // bottom, so a point on a shared edge matches exactly one child.
                if (child.Contains(x, y))
                {
                    child.Place(x, y, obj, itemActive);
                    return;
                }
            }
            // A point outside this node's bounds climbs; each new root is three times wider, so
            // far points keep growing the tree until contained.
            if (Parent == null)
                CreateParent();
            Parent.Place(x, y, obj, itemActive);
        }

		public override void Remove(WorldObject obj)
		{
			if (children != null)
			{
				for (int idx = 0; idx < 9; ++idx)
				{
					WorldNode child = children[idx];
					// The child is chosen by the object's current position; unbuilt children are
					// not created, and a root with no match does nothing.
					if (child.Contains(obj.Position.X, obj.Position.Y))
					{
						child.Remove(obj);
						return;
					}
				}
			}
			if (Parent != null)
				Parent.Remove(obj);
		}

        public override void Ping(RectangleF rect, long timeNow)
        {
            // The stamp and activation happen before the child check, so a branch without children
            // still counts as active.
            lastPing = timeNow;

            if (!active)
                Activate();

            if (children == null)
                return;

            for (int idx = 0; idx < 9; ++idx)
            {
                WorldNode child = children[idx];
                if (child.Intersects(rect))
                    child.Ping(rect, timeNow);
            }
        }

        public override void Purge(long timeNow, long maxAge)
        {
            // With lastPing 1000 and maxAge 500, time 1600 gives 600 > 500 and deactivates; at
            // 1500 the branch stays active.
            if (active && timeNow - lastPing > maxAge)
                Deactivate();

            if (children == null)
                return;

            for (int idx = 0; idx < 9; ++idx)
            {
                WorldNode child = children[idx];
                child.Purge(timeNow, maxAge);
            }
        }

        protected override void Activate()
        {
            active = true;
        }

        protected override void Deactivate()
        {
            active = false;
        }

        public override void GetNodesWithin(List<WorldNodeLeaf> nodes, RectangleF rect, bool createNew = false)
        {
            if (createNew)
            {
                // A root that cannot hold the whole rectangle grows first, so the search restarts
                // from a node able to cover all of it.
                if (Parent == null && !Bounds.Contains(rect))
                {
                    CreateParent();
                    Parent.GetNodesWithin(nodes, rect, createNew);
                    return;
                }

                if (!Bounds.IntersectsWith(rect))
                {
                    // Parent would be somewhere above
                    if (Parent == null)
                        CreateParent();
                    Parent.GetNodesWithin(nodes, rect, createNew);
                    return;
                }
                
                if (children == null)
                    CreateChildren();
            }
            else
            {
                // Without createNew, subtrees never built are skipped rather than created.
                if (children == null)
                    return;
            }
            for (int idx = 0; idx < 9; ++idx)
            {
                if (children[idx].Bounds.IntersectsWith(rect))
                    children[idx].GetNodesWithin(nodes, rect, createNew);
            }
        }

		public override WorldNode GetContainerAtDepth(float x, float y, int d)
		{
            // Climbs when the wanted depth is above this node or the point lies outside it.
            if (this.depth < d || !Bounds.Contains(x, y))
            {
                if (Parent == null)
                    CreateParent();
                return Parent.GetContainerAtDepth(x, y, d);
            }
            else
            {
                if (d == this.depth)
                    return this;

                if (children == null)
                    CreateChildren();

            	foreach (WorldNode child in children)
				{
					if (child.Contains(x, y))
					{
						return child.GetContainerAtDepth(x, y, d);
					}
				}
            }

			// Reached only if no child contains the point.
			return null;
		}

		public override void ExecuteOnAllChildLeafs(Action<WorldNodeLeaf> action)
		{
			if (children == null)
			{
				return;
			}
			
			foreach (WorldNode child in children)
			{
				child.ExecuteOnAllChildLeafs(action);
			}
		}

		public override WorldObject FindObject(int id)
		{
			if (children == null)
			{
				return null;
			}
			
			foreach (WorldNode node in children)
			{
				WorldObject result = node.FindObject(id);
				if (result != null)
				{
					return result;
				}
			}

			return null;
		}

        public override void Dispose()
        {
            if (children == null)
                return;
            foreach (WorldNode node in children)
                node.Dispose();
            // Dropping the array makes a second Dispose do nothing and lets a later Place rebuild
            // children.
            children = null;
        }

        private void CreateChildren(WorldNode centerChild = null)
        {
            if (children != null)
                return;

            children = new WorldNode[9];
            for (int idx = 0; idx < 9; ++idx)
            {
                Point delta = deltas[idx];
                // The child side is 20·3^(depth-1); at depth 1 centered at (0,0) it is 20, putting
                // children at -20, 0 and 20 on each axis and tiling -30 to 30.
                int deltaScale = 20 * (int)Math.Pow(3, depth - 1);
                WorldNode child;
                Point point = new Point(this.Center.X + delta.X * deltaScale, this.Center.Y + delta.Y * deltaScale);
                if (idx == 4 && centerChild != null)
                {
                    child = centerChild;
                }
                else if (depth - 1 == 0)
                {
                    // Children of a depth-1 branch are leaves.
                    child = new WorldNodeLeaf(this, point);
                }
                else
                {
                    child = new WorldNodeBranch(this, point, depth - 1, null);
                }
                children[idx] = child;
            }
        }
    }
}
