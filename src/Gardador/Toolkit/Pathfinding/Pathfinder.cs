/*
 * Builds a grid-and-waypoint navigation space from the scene's Waypoint objects and answers path
 * queries over it with an A* search that is spread across frames. Initialize sorts waypoints into
 * a 3D cell grid, links pairs that pass distance, line-of-sight and ground-probe tests, then
 * removes links whose ground has gaps. RequestPath snaps the endpoints to walkable ground and
 * queues the request. The Solve coroutine, started lazily by StartService, takes one request at a
 * time, finds the start and end waypoints through GetCell and Cell.GetNearestWaypoint, searches
 * from the target back to the source, then fills the request's Path and calls its callbacks.
 * Initialize must finish before RequestPath accepts anything, and Cleanup stops the solver and
 * drops the queue until the next request restarts it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

using Gardador.Toolkit.Data;
using Gardador.Toolkit.Utils;
using UnityEngine.UI;

using Component = UnityEngine.Component;

namespace Gardador.Toolkit.Pathfinding {
    /// <summary>
    /// This class represents the pathfinder system.
    ///
    /// How to use:
    ///  1. Create the pathfinder via new gameobject
    ///  2. Add waypoints in your scene
    ///  3. Run Initialize as a coroutine to build the pathfinding space and the waypoint connections
    ///  4. Call RequestPath with a specific request to calculate a path.
    ///
    /// Upon completing step 4 you should have a path and the ability to request paths.
    /// </summary>
    
    public class Pathfinder : Singleton<Pathfinder> {
        /// <summary>
        /// Null until StartService runs and again after Cleanup; RequestPath treats null as "solver
        /// not running" and starts it.
        /// </summary>
        private PathRequestQueue queue;
        /// <summary>
        /// Indexed [x, y, z] from the grid's minimum corner; it stays null until Initialize reaches
        /// the cell setup, and GetCell turns any failed lookup into null.
        /// </summary>
        private Cell[,,] cells;
        /// <summary>
        /// Default only; Initialize always overwrites it, from the settings or with 20.
        /// </summary>
        private float cellSize = 40;
        private float waypointradius = 10;
        public float heightLimit = 1f;
        /// <summary>
        /// Read once when StartService starts Solve, so changing it later does not affect a solver
        /// that is already running.
        /// </summary>
        public float maxMillisecondsPerFrameAllowed = 4;

        public LayerMask blockLayer;
        public LayerMask walkableLayer;

        /// <summary>
        /// Search statistics updated at the end of each search that reaches the full path build;
        /// failed and same-waypoint requests are not counted.
        /// </summary>
        public int calculationsDone = 0;
        public float totalTime = 0f;
        public float avgTime = 0f;

        public bool isInitialized = false;

        /// <summary>
        /// Minimum corner of all waypoint positions; cell (x, y, z) is centred on offset + (x, y,
        /// z) * cellSize.
        /// </summary>
        public Vector3 offset;

        /// <summary>
        /// Indices last computed by GetCell, kept only so OnDrawGizmos can paint that cell red.
        /// </summary>
        private int dx, dy, dz;

        /// <summary>
        /// Coroutine that must run to completion before paths can be requested; it yields whenever
        /// the frame skipper signals, so the cell and connection work is spread across many frames.
        /// </summary>
        public IEnumerator Initialize() {
            // Settings take priority when they exist; otherwise the fallback uses the Default
            // layer for both masks and keeps the current heightLimit and waypointradius.
            if (!PathfinderSettings.Exists) PathfinderSettings.TryInitialize();
            if (PathfinderSettings.Exists) {
                Debug.Log("Updating pathfinder settings from database..");
                maxMillisecondsPerFrameAllowed = PathfinderSettings.instance.maxMSPerFrame;
                blockLayer = PathfinderSettings.instance.blockLayers;
                walkableLayer = PathfinderSettings.instance.walkableLayers;
                cellSize = PathfinderSettings.instance.cellSize;
                heightLimit = PathfinderSettings.instance.heightLimit;
                waypointradius = PathfinderSettings.instance.waypointRadius;
            } else {
                Debug.Log("Pathfinder settings file doesn't exist. Pathfinding might not work as expected.");
                maxMillisecondsPerFrameAllowed = 16;
                blockLayer = 1 << LayerMask.NameToLayer("Default");
                walkableLayer = 1 << LayerMask.NameToLayer("Default");
                cellSize = 20;
            }

            // This skipper serves only the setup coroutine; Solve creates its own from
            // maxMillisecondsPerFrameAllowed.
            var frameSkip = new CoroutineFrameSkip(33.333f);
            //  Create the world cell space
            #region SETUP CELL SPACE
            Waypoint[] waypoints = FindObjectsOfType<Waypoint>();
            int gridSizeX = 0, gridSizeY = 0, gridSizeZ = 0;
            float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
            float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;

            // Bounding box of all waypoints, used to size the grid and place its origin.
            for (int i = 0; i < waypoints.Length; i++) {
                Waypoint wp = waypoints[i];
                minX = Mathf.Min(wp.position.x, minX);
                minY = Mathf.Min(wp.position.y, minY);
                minZ = Mathf.Min(wp.position.z, minZ);
                maxX = Mathf.Max(wp.position.x, maxX);
                maxY = Mathf.Max(wp.position.y, maxY);
                maxZ = Mathf.Max(wp.position.z, maxZ);
            }

            //  Add padding
            gridSizeX = (int)(Mathf.Abs((maxX - minX) / cellSize) + 2);
            gridSizeY = (int)(Mathf.Abs((maxY - minY) / cellSize) + 2);
            gridSizeZ = (int)(Mathf.Abs((maxZ - minZ) / cellSize) + 2);
            // Worked example: an x extent of 95 with cellSize 20 gives 95 / 20 = 4.75, plus 2 is
            // 6.75, truncated to 6 cells. The extra cells cover the half cell that sticks out on
            // each side because cells are centred on grid points.
            offset = new Vector3(minX, minY, minZ);

            Debug.Log(string.Format("Pathfinder space = {0},{1},{2} cells", gridSizeX, gridSizeY, gridSizeZ));
            // The triple loop below tests every waypoint against every cell, so setup cost grows
            // with cells times waypoints.
            cells = new Cell[gridSizeX, gridSizeY, gridSizeZ];

            for (int x = 0; x < gridSizeX; x++) {
                for (int y = 0; y < gridSizeY; y++) {
                    for (int z = 0; z < gridSizeZ; z++) {
                        List<Waypoint> temp = new List<Waypoint>();
                        for (int i = 0; i < waypoints.Length; i++) {
                            Waypoint wp = waypoints[i];
                            if (!wp) continue;
                            // Bounds are inclusive on both sides, so a waypoint on a shared face
                            // belongs to both cells. With cellSize 20, a waypoint 10 units past
                            // the offset in x lies in cell 0 ([-10, 10]) and in cell 1 ([10, 30]).
                            if ((wp.position.x - offset.x) >= ((x * cellSize) - cellSize * 0.5f)) {
                                if ((wp.position.x - offset.x) <= ((x*cellSize) + cellSize * 0.5f)) {
                                    if ((wp.position.y - offset.y) >= ((y * cellSize) - cellSize * 0.5f)) {
                                        if ((wp.position.y - offset.y) <= ((y * cellSize) + cellSize * 0.5f)) {
                                            if ((wp.position.z - offset.z) >= ((z * cellSize) - cellSize * 0.5f)) {
                                                if ((wp.position.z - offset.z) <= ((z * cellSize) + cellSize * 0.5f)) {
                                                    temp.Add(wp);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            if (frameSkip.Skip()) yield return new WaitForEndOfFrame();
                        }
                        // Every cell gets a waypoint array, possibly empty, so later code can read
                        // .waypoints without a null check.
                        cells[x, y, z] = new Cell()
                        {
                            waypoints = temp.ToArray(),
                            x = x,
                            y = y,
                            z = z,
                            position = new Vector3(x, y, z) * cellSize + offset
                        };

                        if (frameSkip.Skip()) yield return new WaitForEndOfFrame();
                    }
                }
            }
            #endregion
            #region SETUP WAYPOINT CONNECTIONS
            // Each live waypoint is initialized before any connection test reads its floorPoint or
            // connection lists.
            for (int i = 0; i < waypoints.Length; i++) if (waypoints[i]) waypoints[i].Initialize();
            // Each waypoint is dequeued once and compared against all the others, so every ordered
            // pair is tested and each side can add its own link.
            Queue<Waypoint> processQueue = new Queue<Waypoint>(waypoints);
            while (processQueue.Count > 0) {
                if (frameSkip.Skip()) yield return new WaitForEndOfFrame();
                Waypoint current = processQueue.Dequeue();
                for (int i = 0; i < waypoints.Length; i++) {
                    if (waypoints[i] == current) continue;
                    if (frameSkip.Skip()) yield return new WaitForEndOfFrame();
                    Waypoint sample = waypoints[i];
                    if (!sample || !current) continue;
                    Vector3 diff = current.floorPoint - sample.floorPoint;
                    // Worked example with heightLimit 1 and waypointradius 10: at equal floor
                    // height heightDiff is 1, so no penalty is added and the distance is
                    // sqrt(horizontal² + 1), which passes for horizontal gaps up to about 9.95. If
                    // the sample is 1 higher, heightDiff is 0, so the full radius of 10 is added
                    // and the pair can pass only through the core-waypoint rule.
                    float heightDiff = Mathf.Abs((current.floorPoint.y + heightLimit) - sample.floorPoint.y);
                    float distance = Vector3.Distance(sample.floorPoint + Vector3.up*heightLimit, current.floorPoint) + waypointradius * (1 - Mathf.Clamp01(heightDiff / heightLimit));
                    // A core waypoint on either side skips the distance limit, but the visibility
                    // and ground checks below still apply.
                    if (sample.isCoreWaypoint || current.isCoreWaypoint || distance <= waypointradius) {
                        // Visibility is tested in both directions at heightLimit above the floors;
                        // a ray that starts inside a collider does not hit it, so a single cast
                        // could miss a blocker around one end.
                        if (IsPointVisibleTwoWay(current.floorPoint + Vector3.up*heightLimit, sample.floorPoint + Vector3.up*heightLimit, blockLayer)) {
                            Vector3 A = current.floorPoint + Vector3.up * heightLimit;
                            Vector3 B = sample.floorPoint + Vector3.up * heightLimit;

                            float d = Vector3.Distance(A, B);
                            float sampleRate = 0.25f;

                            bool walkable = true;
                            // Samples are taken every 0.25 units from A toward B; B itself is
                            // never sampled. A gap of 2 gives 8 samples, at t = 0, 1/8, ..., 7/8.
                            int sampleCount = Mathf.CeilToInt(d/sampleRate);
                            for (int s = 0; s < sampleCount; s++) {
                                if (frameSkip) yield return new WaitForEndOfFrame();
                                Vector3 rayRoot = Vector3.Lerp(A, B, (float)s / sampleCount);

                                RaycastHit hit;
                                // The down ray uses no layer mask, so any collider within
                                // heightLimit + 0.3 below the sample counts as ground; one miss
                                // rejects the link.
                                if (Physics.Raycast(rayRoot, Vector3.down, out hit, heightLimit + 0.3f)) continue;

                                walkable = false;
                                break;
                            }
                            // Only sample gets the link here; the reverse link is added when the
                            // loop reaches the pair from the other side.
                            if(walkable) sample.AddConnection(current);
                        }
                    }
                }
            }
            // remove unwalkable routes
            waypoints = FindObjectsOfType<Waypoint>();
            int debug_Removed = 0;
            debug_Removed = 0;
            // Spacing in world units between ground probes along each link.
            float maxAllowedGap = 1;
            for (int i = 0; i < waypoints.Length; i++) {
                if (frameSkip) yield return null;
                Waypoint wp = waypoints[i];
                if (!wp) continue;
                // Iterates backwards so that removing the current link does not shift the links
                // still to be visited.
                for (int c = wp.connections.Count-1; c > -1; --c) {
                    if (frameSkip) yield return null;
                    Waypoint cnWp = wp.connections[c];
                    if (!cnWp) continue;
                    // A link whose waypoint has lost its GameObject is removed from both ends, and
                    // the scan of this waypoint's links stops.
                    if (!cnWp.gameObject)
                    {
                        wp.connections.Remove(cnWp);
                        cnWp.connections.Remove(wp);
                        break;
                    }
                    float dist = Vector3.Distance(wp.floorPoint, cnWp.floorPoint);
                    // A link 3.4 units long gives ceil(3.4 / 1) = 4 probes, at t = 0, 0.25, 0.5
                    // and 0.75.
                    var totalSteps = Mathf.CeilToInt(dist / maxAllowedGap);
                    for (int si = 0; si < totalSteps; si++) {
                        if (frameSkip) yield return null;
                        var probePosition = Vector3.Lerp(wp.floorPoint, cnWp.floorPoint, (float)si / totalSteps);
                        // Unlike the earlier check, this one hits only walkableLayer and starts
                        // just 0.1 above the floor line, so a gap in walkable ground breaks the
                        // link even where other colliders sit underneath.
                        if (!Physics.Raycast(probePosition + Vector3.up*0.1f, Vector3.down, heightLimit, walkableLayer)) {
                            ++debug_Removed;
                            wp.connections.Remove(cnWp);
                            cnWp.connections.Remove(wp);
                            // closedRoutes records the broken link on both ends; Solve later marks
                            // path points on such waypoints as not optimizable.
                            wp.closedRoutes.Add(cnWp);
                            cnWp.closedRoutes.Add(wp);
                            break;
                        }
                    }
                }
            }
            Debug.Log(string.Format("{0} unpassable connections removed", debug_Removed));
            debug_Removed = 0;
            // Looks for triangles a–b–c where a links to both b and c; core waypoints and
            // waypoints with at most one link are left untouched, so such a removal cannot strand
            // them.
            for (int i = 0; i < waypoints.Length; i++) {
                if (frameSkip) yield return null;
                Waypoint a = waypoints[i];
                for (int j = a.connections.Count - 1; j > -1; j--) {
                    if (frameSkip) yield return null;
                    Waypoint b = a.connections[j];
                    for (int k = b.connections.Count - 1; k > -1; k--) {
                        if (frameSkip) yield return null;
                        Waypoint c = b.connections[k];
                        if (a.connections.Contains(c)) {
                            if (a.isCoreWaypoint || c.isCoreWaypoint) continue;
                            if (c.connections.Count <= 1 || a.connections.Count <= 1) continue;

                            Vector3 abDir = b.floorPoint - a.floorPoint;
                            Vector3 acDir = c.floorPoint - a.floorPoint;

                            // Cosine of the angle at a between the edges to b and to c; a removal
                            // drops only the a–c link, from both ends.
                            float d = Vector3.Dot(abDir.normalized, acDir.normalized);
                            if (d > 1.5f)
                            {
                                a.connections.Remove(c);
                                c.connections.Remove(a);
                                debug_Removed++;
                                i = 0; // indicate removal
                                break;
                            }
                        }
                    }
                }
            }
            Debug.Log(string.Format("{0} connections removed", debug_Removed));
            #endregion
            // Set only after all pruning, so RequestPath keeps ignoring calls until the whole
            // graph is built.
            isInitialized = true;
            yield break;
        }

        /// <summary>
        /// Stops every coroutine on this object, including an Initialize still in progress, and
        /// marks the pathfinder uninitialized, so Initialize must run again before requests are
        /// accepted.
        /// </summary>
        public void Cleanup()
        {
            StopAllCoroutines();
            if (queue != null) queue.Clear();
            // The solver stopped with the coroutines; the next RequestPath starts it again.
            queue = null;
            isInitialized = false;
        }

        /// <summary>
        /// Replaces the queue and starts one solver; calling it twice would run two solvers on the
        /// same graph.
        /// </summary>
        public void StartService()
        {
            queue = new PathRequestQueue();
            StartCoroutine(Solve(maxMillisecondsPerFrameAllowed));
        }

        #region Pathfinding

        /// <summary>
        /// Status moves Idle → Queued (RequestPath) → Solving → Solved or Failed (Solve); a request
        /// that is Queued or Solving is rejected by RequestPath.
        /// </summary>
        public class PathRequest {
            public enum Status { Idle = 0, Queued = 1, Solving = 2, Solved = 3, Failed = 4 }
            public Status status;
            public Vector3 source;
            public Vector3 target;
            /// <summary>
            /// Defaults only; RequestPath overwrites floorOffset and stepOffset, while
            /// characterRadius is the caller's to set.
            /// </summary>
            public float characterRadius = 0.5f;
            public float floorOffset = 0.5f;
            public float stepOffset = 0.5f;
            public Path path;
            public Action OnSuccess;
            public Action OnFailed;
            public Action OnBeginSolve;

            public PathRequest() {
                characterRadius = 0.5f;
                path = new Path();
            }
        }
        
        private IEnumerator GetNearestWaypoint(Cell source, Waypoint rWP, CoroutineFrameSkip skip, Vector3 position, float radius, float floorOffset) {
            Waypoint nearest = null;
            float minDistance = 1000;
            for (int x = -1; x < 2; x++) {
                if (skip) yield return null;
                for (int y = -1; y < 2; y++) {
                    if (skip) yield return null;
                    for (int z = -1; z < 2; z++) {
                        if (skip) yield return null;
                        int _x = x + source.x;
                        int _y = y + source.y;
                        int _z = z + source.z;
                        if (_x > -1 && _y > -1 && _z > -1 && _x < cells.GetLength(0) - 1 && _y < cells.GetLength(1) - 1 && _z < cells.GetLength(2) - 1) {
                            for (int i = 0; i < cells[_x, _y, _z].waypoints.Length; i++) {
                                if (skip) yield return null;
                                float d = Vector3.Distance(cells[_x, _y, _z].waypoints[i].floorPoint + Vector3.up*floorOffset, position);
                                if (d < minDistance) {
                                    if (IsPointVisible(position, cells[_x,_y,_z].waypoints[i].floorPoint + Vector3.up*floorOffset, blockLayer, radius, false)) {
                                        minDistance = d;
                                        nearest = cells[_x, _y, _z].waypoints[i];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            rWP = nearest;
        }

        /// <summary>
        /// Endless solver loop that handles one request at a time, yielding whenever the frame
        /// skipper signals so a long search is spread over frames.
        /// </summary>
        private IEnumerator Solve(float maxMSPerFrame = 4f) {
            avgTime = 0;
            calculationsDone = 0;

            CoroutineFrameSkip frameSkip = new CoroutineFrameSkip(maxMSPerFrame);
            PathRequest activeRequest = null;

            // open is the A* frontier; used records every waypoint whose search state was touched,
            // so the next search can reset exactly those.
            List<Waypoint> open = new List<Waypoint>();
            Queue<Waypoint> used = new Queue<Waypoint>();
            while (true) {
                if (frameSkip) yield return new WaitForEndOfFrame();

                // A new request is taken only when none is active; every exit path below sets
                // activeRequest back to null.
                if (activeRequest == null && queue.count > 0)
                    activeRequest = queue.Dequeue();

                if (activeRequest == null) {
                    yield return null;
                    if (frameSkip) yield return new WaitForEndOfFrame();
                    continue;
                }

                // Time.time is game time, so the recorded duration counts every frame the search
                // spans, not CPU time.
                float startTime = Time.time;
                // Search state is cleared at the start of the next request rather than the end, so
                // waypoints keep their last G, H, F and parent values until then.
                while (used.Count > 0) {
                    Waypoint wp = used.Dequeue();
                    wp.Reset();
                }

                open.Clear();
                
                activeRequest.status = PathRequest.Status.Solving;
                // Fires before the nearest-waypoint lookup, so it runs even for requests that fail
                // in the next steps.
                if (activeRequest.OnBeginSolve != null) activeRequest.OnBeginSolve();

                #region USING DYNAMIC WAYPOINT SELECT

                if (activeRequest == null) continue;
                // GetCell returns null for points outside the grid, which fails the request at
                // once.
                Cell temp = GetCell(activeRequest.source);
                if (temp == null) {
                    Debug.Log("sourceroom == NULL");
                    activeRequest.status = PathRequest.Status.Failed;
                    if (activeRequest.OnFailed != null) activeRequest.OnFailed();
                    activeRequest = null;
                    continue;
                }
                
                // Only waypoints in the single cell containing each endpoint are considered, not
                // neighbouring cells.
                var source = temp.GetNearestWaypoint(activeRequest.source, blockLayer, activeRequest.characterRadius, activeRequest.floorOffset, activeRequest.stepOffset);
                temp = GetCell(activeRequest.target);
                if (temp == null) {
                    Debug.Log("Targetroom == NULL");
                    activeRequest.status = PathRequest.Status.Failed;
                    if (activeRequest.OnFailed != null) activeRequest.OnFailed();
                    activeRequest = null;
                    continue;
                }
                var target = temp.GetNearestWaypoint(activeRequest.target, blockLayer, activeRequest.characterRadius, activeRequest.floorOffset, activeRequest.stepOffset);
                // The search grows from the target waypoint, so parent links end up pointing
                // toward the target and the path can be read off from the source forwards.
                Waypoint current = target;

                if (frameSkip) yield return new WaitForEndOfFrame();

                #endregion
                #region PATHFINDING
                // no wps
                if (null == source || null == target) {
                    activeRequest.status = PathRequest.Status.Failed;
                    if (activeRequest.OnFailed != null) activeRequest.OnFailed();
                    activeRequest = null;
                    continue;
                }

                // same wp as source and target
                if (source == target) {
                    // With one waypoint for both ends, the path is just the midpoint of the two
                    // requested positions followed by the target.
                    activeRequest.status = PathRequest.Status.Solved;
                    activeRequest.path.currentIndex = 0;
                    activeRequest.path.waypoints.Clear();
                    activeRequest.path.waypoints.Add(new Path.WaypointInfo() { position = Vector3.Lerp(activeRequest.source, activeRequest.target, 0.5f) });
                    activeRequest.path.waypoints.Add(new Path.WaypointInfo() { position = activeRequest.target });
                    activeRequest.path.isFinished = false;
                    if (activeRequest.OnSuccess != null) activeRequest.OnSuccess();
                    activeRequest = null;
                    continue;
                }

                // The target waypoint is the only open node at first, and it is recorded in used
                // so it is reset next time.
                current.isOpen = true;
                open.Add(current);
                used.Enqueue(current);
                #region BUILD A* CONNECTIONS
                // Ends when the source waypoint becomes the lowest-F node or the frontier runs
                // out.
                for (int steps = 0; current != source; steps++) {
                    if (frameSkip) yield return new WaitForEndOfFrame();

                    // A null result means the frontier is empty, so the source cannot be reached
                    // over the remaining links.
                    Waypoint next = LowestF(open);
                    if (null == next) {
                        current = next;
                        activeRequest.status = PathRequest.Status.Failed;
                        break;
                    }
                    // The source is accepted as soon as it is the best node, before it is closed
                    // or expanded.
                    if (next == source) {
                        current = next;
                        break;
                    }

                    current = next;
                    // Closed waypoints are never reopened, even if a cheaper route to them turns
                    // up later.
                    current.isOpen = false;
                    current.isClosed = true;

                    used.Enqueue(current);

                    open.Remove(current);

                    // Each new neighbour gets its parent, cost-so-far G, straight-line estimate H
                    // and F = G + H; G and H measure Waypoint.position, while the path output uses
                    // floorPoint.
                    for (int i = 0; i < current.connections.Count; i++) {
                        if (frameSkip) yield return new WaitForEndOfFrame();
                        Waypoint wp = current.connections[i];
                        if (!wp) continue;
                        if (wp.isClosed) continue;
                        if (!wp.isOpen) {
                            wp.isOpen = true;
                            open.Add(wp);
                            used.Enqueue(wp);
                            wp.parent = current;
                            wp.G = current.G + Vector3.Distance(current.position, wp.position);
                            // The search runs from the target, so the estimate is the distance
                            // left to the source.
                            wp.H = Vector3.Distance(wp.position, source.position);
                            wp.F = wp.G + wp.H;
                        } else {
                            // An already open neighbour is re-parented only when going through
                            // current is strictly cheaper; H stays as first computed.
                            float cdist = (current.G + Vector3.Distance(current.position, wp.position));
                            if (cdist < wp.G) {
                                wp.G = cdist;
                                wp.F = wp.G + wp.H;
                                wp.parent = current;
                            }
                        }
                    }

                }
                #endregion
                #region OPEN CONNECTIONS
                // Only the empty-frontier case reaches here as Failed; OnFailed fires and the
                // request is dropped without touching its path.
                if (activeRequest.status == PathRequest.Status.Failed) {
                    if (activeRequest.OnFailed != null) activeRequest.OnFailed();
                    activeRequest = null;
                    continue;
                }

                // Walks parents from the source until a waypoint has none. For a chain source → m
                // → target waypoint, the list holds source, m, the target waypoint and then the
                // exact target position: 4 entries.
                List<Path.WaypointInfo> path = new List<Path.WaypointInfo>();
                current = source;
                while (null != current.parent) {
                    if (frameSkip) yield return new WaitForEndOfFrame();
                    // A point may be optimized only when its waypoint lost no links during
                    // ground-gap pruning.
                    path.Add(new Path.WaypointInfo() { position = current.floorPoint + Vector3.up*activeRequest.floorOffset, canOptimize = current.closedRoutes.Count == 0 });
                    current = current.parent;
                }
                path.Add(new Path.WaypointInfo() {position = current.floorPoint + Vector3.up * activeRequest.floorOffset, canOptimize = false});
                
                // The exact requested target, already snapped and lifted by RequestPath, ends the
                // path.
                path.Add(new Path.WaypointInfo() { position = activeRequest.target, canOptimize = false });
                activeRequest.path.currentIndex = 0;
                activeRequest.path.waypoints = path;
                activeRequest.path.isFinished = false;
                activeRequest.status = PathRequest.Status.Solved;
                if (activeRequest.OnSuccess != null) activeRequest.OnSuccess();
                activeRequest = null;
                #endregion
                #endregion
                // Reached only after a full path build, so avgTime averages successful searches
                // only.
                calculationsDone++;
                float elapsed = (Time.time - startTime);
                totalTime += elapsed;
                avgTime = totalTime / calculationsDone;
            }
        }

        #endregion

        /// <summary>
        /// Returns silently when Initialize has not finished or the request is already Queued or
        /// Solving; the solver is started here on first use.
        /// </summary>
        public void RequestPath(Vector3 source, Vector3 target, PathRequest request, float floorOffset = 0.5f, float stepOffset = 0.5f) {
            if (!isInitialized) return;
            if (null == queue) StartService();
            if (request.status == PathRequest.Status.Queued || request.status == PathRequest.Status.Solving) return;

            request.floorOffset = floorOffset;
            request.stepOffset = stepOffset;

            RaycastHit floorHit;
            // Each endpoint is snapped to the walkable surface found within 100 units below a
            // point heightLimit above it; if nothing is hit, the raw position is kept. Either way
            // it is then lifted by floorOffset.
            if(Physics.Raycast(source + Vector3.up * heightLimit, Vector3.down, out floorHit, 100, walkableLayer))
                source = floorHit.point;
            request.source = source + Vector3.up*floorOffset;

            if (Physics.Raycast(target + Vector3.up * heightLimit, Vector3.down, out floorHit, 100, walkableLayer))
                target = floorHit.point;
            request.target = target + Vector3.up*floorOffset;

            // The queue ignores a request object that is already in it, but the status is set to
            // Queued in either case.
            queue.Enqueue(request);
            request.status = PathRequest.Status.Queued;
        }

        /// <summary>
        /// Linear scan of the open list. Because of the &lt;= test, the last of equal-F entries
        /// wins, and a waypoint with F above 1,000,000 is never returned.
        /// </summary>
        private Waypoint LowestF(List<Waypoint> open) {
            float lowestF = 1000000;
            Waypoint lowest = null;
            for (int i = 0; i < open.Count; i++) {
                if (open[i].F <= lowestF) {
                    lowestF = open[i].F;
                    lowest = open[i];
                }
            }
            return lowest;
        }

        /// <summary>
        /// Reports only whether the position falls inside the grid, not whether a waypoint or
        /// walkable ground is nearby.
        /// </summary>
        public bool iswalkable(Vector3 position) {
            return null != GetCell(position);
        }

        /// <summary>
        /// With flatten the test is done at height 0 in both points. It returns true when nothing
        /// on layermask blocks the way from position to waypoint.
        /// </summary>
        public static bool IsPointVisible(Vector3 position, Vector3 waypoint, int layermask, float radius = -1, bool flatten = true) {
            if (flatten) {
                position.y = 0;
                waypoint.y = 0;
            }

            if (radius > 0) {
                RaycastHit hHit;
                float dist = Vector3.Distance(position, waypoint);
                // With a positive radius a sphere is swept over dist - 2 * radius; no hit, or a
                // hit past dist, counts as visible.
                if (Physics.SphereCast(new Ray(position, waypoint - position), radius, out hHit, dist-radius*2, layermask)) {
                    if (hHit.distance > dist)
                        return true;
                    return false;
                } else {
                    return true;
                }
            } else {
                // Without a radius a plain ray over the full distance decides visibility.
                if (!Physics.Raycast(new Ray(position, waypoint - position), Vector3.Distance(position, waypoint), layermask))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Both directions must be clear, since a ray leaving from inside a collider does not
        /// report that collider.
        /// </summary>
        public static bool IsPointVisibleTwoWay(Vector3 position, Vector3 waypoint, int layermask, float radius = -1) {
            return IsPointVisible(position, waypoint, layermask, radius, false) && IsPointVisible(waypoint, position, layermask, radius, false);
        }

        /// <summary>
        /// Rounds to the nearest cell centre: with cellSize 20, a point 25 past the offset gives
        /// 1.25 + 0.5 = 1.75, i.e. cell 1. The int cast truncates toward zero, so a point 15 below
        /// the offset gives -0.25 and still maps to cell 0.
        /// </summary>
        public Cell GetCell(Vector3 position, int offsetX = 0, int offsetY = 0, int offsetZ = 0) {
            try {
                int x = (int)((position.x - offset.x) / cellSize + 0.5f) + offsetX;
                int y = (int)((position.y - offset.y) / cellSize + 0.5f) + offsetY;
                int z = (int)((position.z - offset.z) / cellSize + 0.5f) + offsetZ;

                this.dx = x;
                this.dy = y;
                this.dz = z;

                // An index outside the grid, or a grid not yet built, throws; the catch turns that
                // into a null result.
                return cells[x, y, z];
            } catch {
            }

            return null;
        }

        #region Rendering
        /// <summary>
        /// Draws only in play mode after Initialize; every cell is drawn because each has an array,
        /// and the cell last returned by GetCell is drawn red.
        /// </summary>
        private void OnDrawGizmos() {
            if (!Application.isPlaying) return;
            if (!isInitialized) return;

            for (int i = 0; i < cells.GetLength(0); i++) {
                for (int j = 0; j < cells.GetLength(1); j++) {
                    for (int k = 0; k < cells.GetLength(2); k++) {
                        if (cells[i, j, k].waypoints != null) {
                            Gizmos.color = new Color(0f, 1f, 0f, 0.33f);
                            // DEBUG: color cell red.
                            if (dx == i && dy == j && dz == k)
                                Gizmos.color = Color.red;

                            Gizmos.DrawWireCube(new Vector3(i, j, k) * cellSize + offset, Vector3.one * cellSize);
                        }
                    }
                }
            }
        }
        #endregion

        #region Pathfinder : Public classes

        /// <summary>
        /// One grid bucket; x, y, z are its indices, position is its centre in world space, and
        /// waypoints holds every waypoint inside its inclusive bounds.
        /// </summary>
        public class Cell
        {
            internal int x, y, z;
            public Vector3 position;
            public Waypoint[] waypoints;

            /// <summary>
            /// Returns the closest waypoint, after lifting its floor by floorOffset, that is not
            /// too high above position and is either within radius or passes the waypoint's own
            /// Raycast check; null if none qualifies.
            /// </summary>
            public Waypoint GetNearestWaypoint(Vector3 position, int mask, float radius, float floorOffset, float stepOffset)
            {
                Waypoint nearest = null;
                float neardist = 9999;

                for (int i = 0; i < waypoints.Length; i++)
                {
                    // Only waypoints too far above are skipped. With floorOffset 0.5 and
                    // stepOffset 0.5, a query at y 1.5 keeps a floor at 1.2 (difference 0.2) but
                    // skips one at 1.8 (difference 0.8); lower waypoints are never skipped here.
                    var floorDiff = (waypoints[i].floorPoint.y + floorOffset) - position.y;
                    if (floorDiff > stepOffset)
                        continue;

                    // A candidate within radius is accepted without calling Raycast, because the
                    // cheaper distance test is checked first.
                    float dist = (position - (waypoints[i].floorPoint + Vector3.up*floorOffset)).magnitude;
                    if (dist < neardist)
                        if (dist < radius || waypoints[i].Raycast(position, mask, radius, floorOffset))
                        {
                            nearest = waypoints[i];
                            neardist = dist;
                        }
                            
                }

                return nearest;
            }
        }


        #endregion

        #region Pathfinder : Private classes

        /// <summary>
        /// FIFO queue with a set alongside it, so a request object can be waiting at most once.
        /// </summary>
        class PathRequestQueue
        {
            HashSet<PathRequest> hash;
            Queue<PathRequest> queue;

            public PathRequestQueue()
            {
                hash = new HashSet<PathRequest>();
                queue = new Queue<PathRequest>();
            }

            /// <summary>
            /// Returns false and queues nothing when the request is already waiting.
            /// </summary>
            public bool Enqueue(PathRequest req)
            {
                if (hash.Add(req))
                {
                    queue.Enqueue(req);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Returns null instead of throwing when empty, and removes the request from the set so
            /// it can be queued again.
            /// </summary>
            public PathRequest Dequeue()
            {
                if (queue.Count == 0) return null;

                PathRequest r = queue.Dequeue();
                hash.Remove(r);

                return r;
            }

            public int count { get { return queue.Count; } }

            public void Clear()
            {
                // Requests dropped from the queue may be asked for again.
                foreach (PathRequest r in queue) r.status = PathRequest.Status.Idle;
                hash.Clear();
                queue.Clear();
            }
        }

        /// <summary>
        /// Solve fills waypoints in travel order and resets currentIndex to 0 and isFinished to
        /// false; the rest is left to whoever follows the path.
        /// </summary>
        public class Path
        {
            public List<WaypointInfo> waypoints;
            public bool isFinished;
            public int currentIndex;

            /// <summary>
            /// One path point; canOptimize is false for the last waypoint, for the final target,
            /// and for points on waypoints that lost a link to a ground gap.
            /// </summary>
            public class WaypointInfo
            {
                public Vector3 position;
                public bool canOptimize;
            }
            public Path()
            {
                waypoints = new List<WaypointInfo>();
            }
        }

        #endregion
    }
}
