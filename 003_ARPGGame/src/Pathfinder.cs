/*
 * Grid-based A* pathfinding over the world's bounds, with requests queued and resolved across
 * frames. The constructor sizes a char grid to the box around the non-empty leaves. `GridStep`
 * periodically zeroes cells near players, and `FillGrid` re-queries a few zero cells per call
 * through the physics system. Callers enqueue with `QueuePathfind`. `BeginPathfindStep` answers
 * straight-line requests at once and runs A* for the rest on a background delegate;
 * `FinishPathfindStep` waits for it, thins each path and invokes the callbacks. `Begin` must
 * precede `Finish` every step, since `Finish` waits on the handle `Begin` creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using OpenTK;
using TiltedEngine.WorldObjects;
using TiltedEngine;

namespace ARPGGame
{
    public class Pathfinder
    {
        public static Pathfinder Instance { get; private set; }

        /// <summary>
        /// `gSz` is the cell size in world units; `gPad` is the inset of each cell's walkability
        /// query rectangle.
        /// </summary>
        public const float gSz = 1f;
        public const float gPad = 0.05f;

        public Vector2 origin;
        /// <summary>
        /// Cell values: 0 means not yet queried, 1 or below is blocked for the search, above 1 is
        /// walkable, and 3 is walkable at double cost.
        /// </summary>
        public char[,] worldGrid;

        private int Width;
        private int Height;
        private WorldNode world;
        private System.Random rnd;

        /// <summary>
        /// The first four entries are orthogonal and the last four diagonal. `Pathfind` relies on
        /// this order to cost steps 10 or 14.
        /// </summary>
        private System.Drawing.Point[] directions;

        /// <summary>
        /// Preallocated node pool reused by each `Pathfind` call; running through all 5000 entries
        /// aborts that search.
        /// </summary>
        private PathPt[] pathCache;
        private int pathCacheCnt;

        /// <summary>
        /// Requests wait here until `BeginPathfindStep` takes them. `toPath` holds those needing A*
        /// this step; `toOptimize` holds A* results waiting for `FinishPathfindStep`.
        /// </summary>
        private Queue<Tuple<Vector2, Vector2, Action<Vector2[]>>> pathfindQueue;
        private List<Tuple<Vector2, Vector2, Action<Vector2[]>>> toPath;
        private List<Tuple<List<Vector2>, Action<Vector2[]>>> toOptimize;

        private IAsyncResult stepping;
        private int counter;

        public Pathfinder(WorldNode world)
        {
            Instance = this;
            this.world = world;
            rnd = new Random();
            pathfindQueue = new Queue<Tuple<Vector2, Vector2, Action<Vector2[]>>>();
            toPath = new List<Tuple<Vector2, Vector2, Action<Vector2[]>>>();
            toOptimize = new List<Tuple<List<Vector2>, Action<Vector2[]>>>();

            directions = new[]
            {
                new System.Drawing.Point(0, -1),
                new System.Drawing.Point(-1, 0),
                new System.Drawing.Point(1, 0),
                new System.Drawing.Point(0, 1),

                new System.Drawing.Point(-1, -1),
                new System.Drawing.Point(1, -1),
                new System.Drawing.Point(-1, 1),
                new System.Drawing.Point(1, 1),
            };

            pathCache = new PathPt[5000];

            for (int i = 0; i < pathCache.Length; i++)
            {
                pathCache[i] = new PathPt();
            }

            // The bounds start at zero, so the box always contains the point (0,0). For example,
            // leaves spanning 10 to 50 give a left edge of 0.
            float left = 0, right = 0, top = 0, bot = 0;
            world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
                {
                    if (leaf.IsEmpty)
                        return;
                    left = Math.Min(left, leaf.Bounds.Left);
                    right = Math.Max(right, leaf.Bounds.Right);
                    top = Math.Min(top, leaf.Bounds.Top);
                    bot = Math.Max(bot, leaf.Bounds.Bottom);
                });

            // Adding 0.5 rounds to the nearest cell count. For example, a span of 40.6 gives a
            // width of 41.
            Width = (int)((right - left) / gSz + 0.5f);
            Height = (int)((bot - top) / gSz + 0.5f);
            origin = new Vector2(left, top);

            worldGrid = new char[Width, Height];
        }

        /// <summary>
        /// Truncates to a cell and returns that cell's center. The 0.5 offset is half a cell
        /// because `gSz` is 1.
        /// </summary>
        public Vector2 SnapToGrid(Vector2 pos)
        {
            int x = (int)((pos.X - origin.X) / gSz);
            int y = (int)((pos.Y - origin.Y) / gSz);
            return new Vector2(x * gSz + origin.X + 0.5f, y * gSz + origin.Y + 0.5f);
        }

        /// <summary>
        /// Clamps to the grid. If that cell isn't walkable, it tries each of the eight directions
        /// at up to 2 cells away and returns the first walkable hit, or the clamped cell when none
        /// is walkable.
        /// </summary>
        private System.Drawing.Point FindClosestWalkable(Vector2 pos)
        {
            System.Drawing.Point p = new Point(Math.Max(0, Math.Min(Width - 1, (int)((pos.X - origin.X) / gSz))), Math.Max(0, Math.Min(Height - 1, (int)((pos.Y - origin.Y) / gSz))));
            if (worldGrid[p.X, p.Y] > 1)
                return p;
            for (int i = 0; i < 3; i++)
            {
                foreach (Point dir in directions)
                {
                    var np = new Point(p.X + dir.X * i, p.Y + dir.Y * i);
                    if (np.X >= 0 && np.X < Width && np.Y >= 0 && np.Y < Height && worldGrid[np.X, np.Y] > 1)
                        return np;
                }
            }
            return p;
        }

        delegate void UpdateGridding();

        /// <summary>
        /// Runs on the background delegate. It reads `toPath` and appends results to `toOptimize`,
        /// with null for failed searches.
        /// </summary>
        private void UpdatePaths()
        {
            foreach (var pair in toPath)
            {
                toOptimize.Add(Tuple.Create(Pathfind(pair.Item1, pair.Item2), pair.Item3));
            }
        }

        delegate void UpdatePathfinding();

        public void BeginPathfindStep()
        {
            toPath.Clear();
            // At least 10 requests are handled per step, or a tenth of the queue when that is
            // larger. For example, 250 queued gives 25.
            int num = Math.Max(10, pathfindQueue.Count / 10);
            for (int i = 0; i < num && pathfindQueue.Count > 0; i++)
            {
                Tuple<Vector2, Vector2, Action<Vector2[]>> top = pathfindQueue.Dequeue();
                // When the direct corridor is clear, the callback gets the destination alone,
                // immediately and without A*.
                if (QueryRayWalkable(top.Item1, top.Item2))
                {
                    top.Item3(new Vector2[] { top.Item2 });
                }
                else
                {
                    toPath.Add(top);
                }
            }
            UpdatePathfinding func = new UpdatePathfinding(UpdatePaths);
            // `UpdatePaths` runs asynchronously, so `toPath` and `toOptimize` must be left alone
            // until `FinishPathfindStep` has waited.
            stepping = func.BeginInvoke(null, null);
        }

        public void FinishPathfindStep()
        {
            stepping.AsyncWaitHandle.WaitOne();

            foreach (var pair in toOptimize)
            {
                var l = pair.Item1;
                if (l != null)
                {
                    var optimized = new List<Vector2>();
                    // Each interior point is dropped when its neighbours see each other, and the
                    // loop then skips ahead. Tracing [A,B,C,D] with A–C clear yields [C], then D
                    // is appended below. The start point is never included.
                    for (int i = 1; i < l.Count - 1; i++)
                    {
                        if (QueryRayWalkable(l[i - 1], l[i + 1]))
                        {
                            optimized.Add(l[i + 1]);
                            i++;
                        }
                        else
                            optimized.Add(l[i]);
                    }
                    // Guarantees the destination is the last waypoint.
                    if (optimized.Count == 0 || optimized[optimized.Count - 1] != l[l.Count - 1])
                        optimized.Add(l[l.Count - 1]);
                    pair.Item2(optimized.ToArray());
                }
                else
                {
                    pair.Item2(null);
                }
            }
            toOptimize.Clear();
        }

        /// <summary>
        /// Every 200 ms this clears an 8×8-unit square around a random point within ±7.5 units of
        /// each player, so those cells get re-queried. `FillGrid` runs on every call.
        /// </summary>
        public void GridStep(int ms)
        {
            counter -= ms;
            if (counter <= 0)
            {
                counter = 200;
                foreach (var player in GameBase.Instance.GetPlayers())
                {
                    Vector2 pos = player.Position - origin;
                    pos += new Vector2((float)(rnd.NextDouble() - 0.5) * 15, (float)(rnd.NextDouble() - 0.5) * 15);
                    int xa = (int)Math.Max((pos.X - 4) / gSz, 0);
                    int ya = (int)Math.Max((pos.Y - 4) / gSz, 0);
                    int xb = (int)Math.Min((pos.X + 4) / gSz, Width);
                    int yb = (int)Math.Min((pos.Y + 4) / gSz, Height);
                    for (int x = xa; x < xb; x++)
                        for (int y = ya; y < yb; y++)
                            worldGrid[x, y] = (char)0;
                }
            }
            FillGrid(24);
        }

        /// <summary>
        /// All players share one budget of `num` cell queries per call. Any exception silently ends
        /// this call's filling; cells still at 0 are retried on later calls.
        /// </summary>
        private void FillGrid(int num)
        {
            try
            {
                int i = 0;
                foreach (var player in GameBase.Instance.GetPlayers())
                {
                    Vector2 pos = player.Position - origin;
                    int xa = (int)Math.Max((pos.X - 17) / gSz, 0);
                    int ya = (int)Math.Max((pos.Y - 17) / gSz, 0);
                    int xb = (int)Math.Min((pos.X + 17) / gSz, Width);
                    int yb = (int)Math.Min((pos.Y + 17) / gSz, Height);
                    for (int x = xa; x < xb; x++)
                        for (int y = ya; y < yb; y++)
                            if (worldGrid[x, y] == 0)
                            {
                                // The rectangle is inset by `gPad` on each side, so the query
                                // covers the cell minus a 0.05 border.
                                var rect = new RectangleF(origin.X + (x * gSz) + gPad, origin.Y + (y * gSz) + gPad, gSz - 0.1f, gSz - 0.1f);
                                worldGrid[x, y] = PhysicsSystem.QueryRectWalkability(rect);
                                if (++i >= num)
                                    return;
                            }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns a value from 1 to 3 that grows with queue length. For example, 5 queued gives 1
        /// and 25 queued gives 3.
        /// </summary>
        public int QueuePathfind(Vector2 from, Vector2 to, Action<Vector2[]> foundFunc)
        {
            pathfindQueue.Enqueue(Tuple.Create(from, to, foundFunc));
            return Math.Min(3, pathfindQueue.Count / 10 + 1);
        }

        /// <summary>
        /// A* with open-list priority G + 10·H, where H is the Manhattan distance in cells. Cells
        /// are marked closed when they are enqueued, so the first discovery of a cell wins.
        /// </summary>
        private List<Vector2> Pathfind(Vector2 from, Vector2 to)
        {
            List<Vector2> list = new List<Vector2>();

            var r = FindClosestWalkable(from);
            var e = FindClosestWalkable(to);

            var open = new PriorityQueue<int, PathPt>();

            var closed = new bool[Width, Height];

            ClearPathPtCache();
            open.Enqueue(0, PathPt(null, 0, Math.Abs(r.X - e.X) + Math.Abs(r.Y - e.Y), r, -1));

            int iters = 0;
            for (;;)
            {
                // The search gives up after more than 1000 dequeues.
                if (iters++ > 1000)
                    return null;

                var cur = open.Dequeue();
                // An empty open list means no route exists.
                if (cur == null)
                    return null;
                if (cur.Pos == e)
                {
                    int dir = -1;
                    // Walks from goal back to start, keeping the goal, the start and each cell
                    // where the step direction changes, so only corners survive.
                    for (PathPt iter = cur; iter != null; iter = iter.Parent)
                    {
                        if (dir != iter.Dir)
                        {
                            var p = new Vector2(iter.Pos.X * gSz + origin.X + 0.5f, iter.Pos.Y * gSz + origin.Y + 0.5f);
                            list.Add(p);
                        }

                        dir = iter.Dir;
                    }
                    break;
                }

                for (int i = 0; i < directions.Length; i++)
                {
                    int x = cur.Pos.X + directions[i].X;
                    int y = cur.Pos.Y + directions[i].Y;
                    if (x < 0 || x >= Width || y < 0 || y >= Height)
                        continue;
                    var p = new System.Drawing.Point(x, y);
                    char c = worldGrid[x, y];
                    if (c <= 1 || closed[p.X, p.Y])
                        continue;

                    int costG = i < 4 ? 10 : 14;
                    if (c == 3)
                        costG *= 2;
                    costG += cur.CostG;
                    var pt = PathPt(cur, costG, Math.Abs(p.X - e.X) + Math.Abs(p.Y - e.Y), p, i);

                    // The node pool is exhausted, so the search fails.
                    if (pt == null)
                        return null;

                    open.Enqueue(costG + pt.CostH * 10, pt);

                    closed[p.X, p.Y] = true;
                }
            }
            // The list is goal-first. After adding `from` and reversing, the order is `from`,
            // start cell, corners, goal cell, then `to`.
            list.Add(from);
            list.Reverse();
            list.Add(to);

            return list;
        }

        public bool QueryRayWalkable(Vector2 from, Vector2 to)
        {
            // Casts two parallel rays offset 0.2 units to either side, so a corridor about 0.4
            // wide must be clear rather than a thin line.
            Vector2 d = (from - to).PerpendicularLeft;
            d.NormalizeFast();
            d *= 0.2f;

            if (!PhysicsSystem.QueryRayWalkable(
                from + d,
                to + d))
                return false;

            if (!PhysicsSystem.QueryRayWalkable(
                from - d,
                to - d))
                return false;

            return true;
        }

        void ClearPathPtCache()
        {
            pathCacheCnt = 0;
        }

        /// <summary>
        /// Hands out the next pooled node, overwriting its fields, or null when all are used. Nodes
        /// are recycled on each search, which is why paths are copied into `Vector2` lists.
        /// </summary>
        PathPt PathPt(PathPt parent, int costG, int costH, System.Drawing.Point pos, int dir)
        {
            if (pathCacheCnt >= pathCache.Length)
                return null;
            
            PathPt p = pathCache[pathCacheCnt++];
            p.Parent = parent;
            p.CostG = costG;
            p.CostH = costH;
            p.Pos = pos;
            p.Dir = dir;
            return p;
        }
    }

    /// <summary>
    /// Search node: hashed by grid position and ordered by `CostG` alone.
    /// </summary>
    class PathPt : IComparable<PathPt>
    {
        public PathPt Parent;
        public int CostG;
        public int CostH;
        public System.Drawing.Point Pos;
        public int Dir;
                
        public override int GetHashCode()
        {
            return Pos.GetHashCode();
        }

        public int CompareTo(PathPt obj)
        {
            return this.CostG.CompareTo(obj.CostG);
        }
    }

    /// <summary>
    /// Smallest key first, first-in-first-out among equal keys. `Dequeue` on an empty queue returns
    /// null rather than throwing.
    /// </summary>
    class PriorityQueue<P, V> where V : class
    {
        private SortedDictionary<P, Queue<V>> list = new SortedDictionary<P, Queue<V>>();

        public void Enqueue(P priority, V value)
        {
            Queue<V> q;
            if (!list.TryGetValue(priority, out q))
            {
                q = new Queue<V>();
                list.Add(priority, q);
            }
            q.Enqueue(value);
        }

        public V Dequeue()
        {
            var it = list.GetEnumerator();
            if (!it.MoveNext())
            {
                return null;
            }

            var pair = it.Current;
            V v = pair.Value.Dequeue();

            // Emptied buckets are removed so the first key always has items.
            if (pair.Value.Count == 0)
                list.Remove(pair.Key);

            return v;
        }
    }
}
