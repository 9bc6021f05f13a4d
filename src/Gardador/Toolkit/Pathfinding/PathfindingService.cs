/*
 * Builds a grid of unit cells over a box of the world, links each walkable cell to its walkable
 * neighbours, and answers queued path requests with an A* search run as a coroutine spread across
 * frames. Initialize fills the grid, places this transform at the box's minimum corner so that
 * local coordinates floor to cell indices, and only then starts PathSolver. RequestPath feeds a
 * queue that PathSolver drains one request at a time. Search state lives on the shared
 * NavigationArea objects, so each solve first resets every area the previous solve touched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gardador.Toolkit.Utils;
using UnityEngine;

namespace Gardador.Toolkit.Pathfinding
{
    public class PathfindingService : Singleton<PathfindingService>
    {
        /// <summary>
        /// Set by PathSolver when it starts; the solver loop keeps running while it stays true.
        /// </summary>
        public bool isRunning = false;

        /// <summary>
        /// Name of the layer whose colliders mark cells as blocked.
        /// </summary>
        public string pathfindingBlockLayer;

        private Queue<PathRequest> requestQueue;
        public float maxMSPerFrame = 3f;
        /// <summary>
        /// Start of the current time slice; CheckMSSinceT0 restarts it each time it reports the
        /// slice as used up.
        /// </summary>
        private DateTime t0;

        private NavigationCell[,,] cells;

        /// <summary>
        /// Current stage of PathSolver, exposed for inspection.
        /// </summary>
        public enum SolverStatus
        {
            Idle,
            Cleanup,
            Solving,
            Pathing
        }

        public SolverStatus solverStatus = SolverStatus.Idle;

        public int queueSize;
        /// <summary>
        /// Counts parent steps during path reconstruction and is zeroed again once it finishes.
        /// </summary>
        public int pathingSteps;

        private void Start()
        {
            // A 10-unit cube centred on the origin, which gives 10 x 10 x 10 cells.
            Initialize(new Bounds(Vector3.zero, Vector3.one * 10));
        }

        public void Initialize(Bounds areaToCover)
        {
            requestQueue = new Queue<PathRequest>();
            // Extents are half sizes cast to int before doubling, so a box 5 units wide has
            // extents 2.5, truncated to 2, which gives 4 cells on that axis.
            cells = new NavigationCell[(int)areaToCover.extents.x * 2, (int)areaToCover.extents.y * 2, (int)areaToCover.extents.z * 2];

            // With the origin at the minimum corner, cell (x, y, z) spans local x to x + 1 and is
            // centred at +0.5 on each axis.
            transform.position = areaToCover.center - areaToCover.extents;

            for (int x = 0; x < cells.GetLength(0); x++)
            {
                for (int y = 0; y < cells.GetLength(1); y++)
                {
                    for (int z = 0; z < cells.GetLength(2); z++)
                    {
                        cells[x, y, z] = new NavigationCell();

                        cells[x, y, z].isWalkable = true;

                        // A cell is blocked if any collider on pathfindingBlockLayer overlaps its
                        // unit box (half extents 0.5). Only walkable cells get an area, so blocked
                        // cells keep a null area.
                        Collider[] obstacles = Physics.OverlapBox(transform.TransformPoint(new Vector3(x + .5f, y + 0.5f, z + 0.5f)), Vector3.one * 0.5f, Quaternion.identity, 1 << LayerMask.NameToLayer(pathfindingBlockLayer));
                        if (obstacles.Length > 0)
                        {
                            cells[x, y, z].isWalkable = false;
                        }
                        else
                        {
                            cells[x, y, z].area = new NavigationArea();
                            cells[x, y, z].area.position = transform.TransformPoint(new Vector3(x + .5f, y + 0.5f, z + 0.5f));
                            cells[x, y, z].area.extents = Vector3.one;
                        }
                    }
                }
            }

            // The second pass runs after every area exists and links each walkable cell to up to
            // 26 walkable neighbours, diagonals included.
            for (int x = 0; x < cells.GetLength(0); x++)
            {
                for (int y = 0; y < cells.GetLength(1); y++)
                {
                    for (int z = 0; z < cells.GetLength(2); z++)
                    {
                        if (cells[x, y, z].isWalkable)
                        {
                            for (int x2 = -1; x2 < 2; x2++)
                            {
                                for (int y2 = -1; y2 < 2; y2++)
                                {
                                    for (int z2 = -1; z2 < 2; z2++)
                                    {
                                        if (x2 == 0 && y2 == 0 && z2 == 0)
                                            continue;

                                        int newX = x + x2;
                                        int newY = y + y2;
                                        int newZ = z + z2;

                                        if (newX > -1 && newX < cells.GetLength(0) && newY > -1 && newY < cells.GetLength(1) && newZ > -1 && newZ < cells.GetLength(2))
                                            if (cells[newX, newY, newZ].isWalkable)
                                            {
                                                cells[x, y, z].area.AddNeighbor(cells[newX, newY, newZ].area);
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The solver starts only after the grid and its links are complete.
            StartCoroutine(PathSolver());
        }

        void Update()
        {
            queueSize = requestQueue.Count;
        }

        /// <summary>
        /// Requests already queued (Pending) or being solved (Calculating) are ignored. Requests are
        /// also dropped until the solver coroutine has set isRunning.
        /// </summary>
        public void RequestPath(PathRequest req)
        {
            if (!isRunning)
            {
                return;
            }
            if (req.status == PathRequest.PathRequestStatus.Pending || req.status == PathRequest.PathRequestStatus.Calculating)
            {
                //nothing
            }
            else
            {
                requestQueue.Enqueue(req);
                req.status = PathRequest.PathRequestStatus.Pending;
            }
        }

        IEnumerator PathSolver()
        {
            // Setting this flag is what lets RequestPath start accepting requests.
            this.isRunning = true;

            // usedAreas records every area a search touches, so the next search can reset them.
            // open holds the discovered areas that are not yet expanded.
            List<NavigationArea> usedAreas = new List<NavigationArea>();

            List<NavigationArea> open = new List<NavigationArea>();

            while (isRunning)
            {
                solverStatus = SolverStatus.Idle;

                if (requestQueue.Count > 0)
                {
                    this.t0 = System.DateTime.Now;

                    solverStatus = SolverStatus.Cleanup;

                    // Resets the areas left by the previous solve, checking the time budget after
                    // each one.
                    while (usedAreas.Count > 0)
                    {
                        usedAreas[usedAreas.Count - 1].Reset();
                        usedAreas.RemoveAt(usedAreas.Count - 1);

                        if (CheckMSSinceT0())
                            yield return new WaitForEndOfFrame();
                    }

                    open.Clear();

                    solverStatus = SolverStatus.Solving;

                    PathRequest request = requestQueue.Dequeue();
                    request.status = PathRequest.PathRequestStatus.Calculating;

                    // Request points are converted to local space, so GetArea can floor them
                    // straight into cell indices.
                    Vector3 from = transform.InverseTransformPoint(request.from);
                    Vector3 to = transform.InverseTransformPoint(request.to);

                    NavigationArea startArea = GetArea(from), goalArea = GetArea(to);
                    NavigationArea currentArea;

                    // A point outside the grid, or inside a blocked cell with a null area, fails
                    // the request at once.
                    if (startArea == null || goalArea == null)
                    {
                        request.status = PathRequest.PathRequestStatus.Fail;
                    }
                    else
                    {
                        currentArea = startArea;
                        currentArea.isOpen = true;
                        open.Add(currentArea);
                        usedAreas.Add(currentArea);



                        request.status = PathRequest.PathRequestStatus.Calculating;
                        while (currentArea != goalArea)
                        {
                            for (int i = 0; i < currentArea.neighbors.Count; i++)
                            {
                                NavigationArea tempNeighbor = currentArea.neighbors[i];

                                // Closed areas keep their parent, so the parents never form a loop.
                                if (tempNeighbor.isClosed)
                                    continue;

                                // Costs use squared distances: a straight step costs 1, a face
                                // diagonal 2, and a corner diagonal 3. The heuristic is the
                                // squared distance to the goal.
                                float movementCost = (tempNeighbor.position - currentArea.position).sqrMagnitude;

                                if (!tempNeighbor.isOpen)
                                {
                                    open.Add(tempNeighbor);
                                    tempNeighbor.isOpen = true;

                                    // G is the parent's cost plus the step; for example, two
                                    // straight steps from the start cost 2.
                                    tempNeighbor.currentPathCost = currentArea.currentPathCost + movementCost;
                                    tempNeighbor.distanceToTarget = (tempNeighbor.position - goalArea.position).sqrMagnitude;
                                    tempNeighbor.totalCost = tempNeighbor.distanceToTarget + tempNeighbor.currentPathCost;

                                    tempNeighbor.pathParent = currentArea;

                                    usedAreas.Add(tempNeighbor);
                                }
                                else
                                {
                                    // An already open neighbour is reparented when reaching it
                                    // through currentArea is cheaper.
                                    float alternateCost = currentArea.currentPathCost + movementCost;

                                    if (alternateCost < tempNeighbor.currentPathCost)
                                    {
                                        tempNeighbor.pathParent = currentArea;
                                        tempNeighbor.currentPathCost = alternateCost;
                                        tempNeighbor.distanceToTarget = (tempNeighbor.position - goalArea.position).sqrMagnitude;
                                        tempNeighbor.totalCost = tempNeighbor.distanceToTarget + tempNeighbor.currentPathCost;
                                    }
                                }

                                if (CheckMSSinceT0())
                                    yield return new WaitForEndOfFrame();
                            }

                            currentArea.isClosed = true;
                            currentArea.isOpen = false;
                            open.Remove(currentArea);

                            // Picks the open area with the lowest totalCost as the next current
                            // area; ties keep the first one in list order. If open is empty,
                            // currentArea stays the area just closed.
                            float smallest = float.MaxValue;
                            for (int i = 0; i < open.Count; i++)
                            {
                                if (!open[i].isClosed && (open[i].totalCost < smallest))
                                {
                                    smallest = open[i].totalCost;
                                    currentArea = open[i];
                                }

                                if (CheckMSSinceT0())
                                    yield return new WaitForEndOfFrame();
                            }

                            //Add current area to closed list and remove from open list

                            currentArea.isClosed = true;
                            // The chosen area is closed now, before its neighbours are expanded on
                            // the next pass.
                            currentArea.isOpen = false;
                            open.Remove(currentArea);

                            if (CheckMSSinceT0())
                                yield return new WaitForEndOfFrame();

                            if (currentArea == goalArea)
                            {
                                break;
                            }

                            // An empty open list means no reachable route, and the request is
                            // marked Fail; the goal is checked first, since it may be the last
                            // open area.
                            if (open.Count == 0)
                            {
                                request.status = PathRequest.PathRequestStatus.Fail;
                                break;
                            }
                        }
                    }

                    solverStatus = SolverStatus.Pathing;

                    if (request.status == PathRequest.PathRequestStatus.Fail)
                    {
                    }
                    else
                    {
                        // Walks parent links back from the goal, collecting positions. The start
                        // area's position is never added, so the waypoints run from the cell after
                        // the start up to the goal. When start and goal share a cell, the list is
                        // empty.
                        currentArea = goalArea;
                        List<Vector3> waypoints = new List<Vector3>();
                        pathingSteps = 0;
                        while (currentArea.pathParent != null)
                        {
                            pathingSteps++;
                            waypoints.Add(currentArea.position);
                            currentArea = currentArea.pathParent;

                            if (CheckMSSinceT0())
                                yield return new WaitForEndOfFrame();

                            if (currentArea == startArea || currentArea.pathParent == currentArea)
                            {
                                break;
                            }
                        }
                        pathingSteps = 0;
                        // Reversing puts the waypoints in order from start to goal.
                        waypoints.Reverse();

                        Path path = new Path() { waypoints = waypoints.ToArray() };

                        request.path = path;

                        request.status = PathRequest.PathRequestStatus.Success;
                    }
                    solverStatus = SolverStatus.Idle;
                }

                // Yields one frame between requests and once per frame while the queue is empty.
                yield return null;
            }
        }

        /// <summary>
        /// Returns true once more than maxMSPerFrame wall-clock milliseconds (3 by default) have
        /// passed, and restarts the slice; callers then wait until the end of the frame.
        /// </summary>
        bool CheckMSSinceT0()
        {
            if ((DateTime.Now - t0).TotalMilliseconds > maxMSPerFrame)
            {
                t0 = System.DateTime.Now;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Takes a point in this transform's local space and returns null outside the grid and for
        /// blocked cells.
        /// </summary>
        NavigationArea GetArea(Vector3 pos)
        {
            // Cell x spans local x to x + 1, so the index is the coordinate rounded down.
            int posX = Mathf.FloorToInt(pos.x);
            int posY = Mathf.FloorToInt(pos.y);
            int posZ = Mathf.FloorToInt(pos.z);
            if (posX > -1 && posX < cells.GetLength(0) && posY > -1 && posY < cells.GetLength(1) && posZ > -1 && posZ < cells.GetLength(2))
            {
                return cells[posX, posY, posZ].area;
            }
            return null;
        }

        /// <summary>
        /// Closed areas draw red and all others faint blue. Yellow lines show the parent links left
        /// by the latest search.
        /// </summary>
        void OnDrawGizmos()
        {
            if (cells != null)
            {
                for (int x = 0; x < cells.GetLength(0); x++)
                {
                    for (int y = 0; y < cells.GetLength(1); y++)
                    {
                        for (int z = 0; z < cells.GetLength(2); z++)
                        {
                            if (cells[x, y, z] != null && cells[x, y, z].isWalkable)
                            {
                                Gizmos.color = cells[x, y, z].area.isClosed ? Color.red : new Color(0, 0, 1, 0.1f);
                                Gizmos.DrawWireCube(cells[x, y, z].area.position, Vector3.one * 0.95f);

                                if (cells[x, y, z].area.pathParent != null)
                                {
                                    Gizmos.color = Color.yellow;
                                    Gizmos.DrawLine(cells[x, y, z].area.position, cells[x, y, z].area.pathParent.position);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Graph node for one walkable cell. It holds both its fixed neighbour links and the
        /// per-search A* state that Reset clears.
        /// </summary>
        private class NavigationArea
        {
            internal List<NavigationArea> neighbors;
            /// <summary>
            /// Midpoint between this area and each neighbour, keyed by the neighbour.
            /// </summary>
            private Dictionary<NavigationArea, Vector3> portals;

            internal Vector3 position;
            internal Vector3 extents;

            internal float currentPathCost;
            internal float distanceToTarget;
            /// <summary>
            /// totalCost is currentPathCost plus distanceToTarget, and the open list is ordered by
            /// it.
            /// </summary>
            internal float totalCost;

            internal bool isOpen = false;
            internal bool isClosed = false;

            internal NavigationArea pathParent;
            internal NavigationArea()
            {
                neighbors = new List<NavigationArea>();
                portals = new Dictionary<NavigationArea, Vector3>();
            }

            /// <summary>
            /// Duplicate links are ignored. Both positions must already be set because the portal
            /// is computed from them, which Initialize guarantees by assigning all positions in its
            /// first pass.
            /// </summary>
            internal void AddNeighbor(NavigationArea a)
            {
                if (!neighbors.Contains(a))
                {
                    neighbors.Add(a);
                    portals.Add(a, Vector3.Lerp(this.position, a.position, 0.5f));
                }
            }

            internal void Reset()
            {
                this.isOpen = false;
                this.isClosed = false;
                this.currentPathCost = 0;
                this.distanceToTarget = 0;
                this.totalCost = 0;
                this.pathParent = null;
            }

            /// <summary>
            /// Uses the singleton's grid lookup, so position must be given in the service's local
            /// space.
            /// </summary>
            public bool Contains(Vector3 position)
            {
                return Singleton<PathfindingService>.Instance.GetArea(position) == this;
            }

            /// <summary>
            /// Works only for areas linked through AddNeighbor; any other key throws
            /// KeyNotFoundException.
            /// </summary>
            internal Vector3 GetPortal(NavigationArea a)
            {
                return this.portals[a];
            }
        }

        private class NavigationCell
        {
            internal NavigationArea area;
            internal bool isWalkable;
        }
    }
}
