// Tests of the toolkit's pathfinding: Pathfinder, PathfinderAgent, PathfindingService.
using System;
using Gardador.Toolkit.Data;
using Gardador.Toolkit.Pathfinding;
using Gardador.Toolkit.Utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PathfindingTests
    {
        /// <summary>
        /// Layer indices, used as bit positions in masks: the walkable mask is 1 &lt;&lt; 8 and the
        /// block mask 1 &lt;&lt; 9.
        /// </summary>
        const int Walkable = 8, Blocker = 9;

        /// <summary>
        /// Creates a box spanning centre ± size / 2 on the given layer; a size of (6, 1, 4) at (2,
        /// -0.5, 0), for example, covers x -1..5, y -1..0 and z -2..2.
        /// </summary>
        static BoxCollider Box(Vector3 centre, Vector3 size, int layer)
        {
            var go = new GameObject("Box");
            go.layer = layer;
            go.transform.position = centre;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            return box;
        }

        /// <summary>
        /// Advances at most 600 frames, so a request that never finishes ends the wait and the
        /// asserts after it fail instead of hanging the run.
        /// </summary>
        static void RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
            {
                Engine.Frame();
            }
        }

        // Two floor parts on the given layer, x -1..5 and x 8..14 (a gap from 5 to 8), tops at y = 0,
        // with waypoints 1 above them, 2 apart; settings held by a DataCore when asked for.
        static Pathfinder Initialized(bool withSettings, int floorLayer = Walkable)
        {
            // Clears the previous test's objects, so that FindObjectsOfType-style scans see only
            // this layout.
            Engine.Reset();
            LayerMask.layerNames[Walkable] = "Walkable";
            Box(new Vector3(2, -0.5f, 0), new Vector3(6, 1, 4), floorLayer);
            Box(new Vector3(11, -0.5f, 0), new Vector3(6, 1, 4), floorLayer);
            foreach (float x in new[] { 0f, 2f, 4f, 9f, 11f, 13f })
            {
                new GameObject("Waypoint").AddComponent<Waypoint>().transform.position = new Vector3(x, 1, 0);
            }
            if (withSettings)
            {
                var settings = ScriptableObject.CreateInstance<PathfinderSettings>();
                // The height limit of 1.5 has to reach one unit from the floor top (y 0) to the
                // waypoints (y 1).
                settings.walkableLayers = 1 << Walkable;
                settings.blockLayers = 1 << Blocker;
                settings.heightLimit = 1.5f;
                var core = new GameObject("DataCore");
                // The DataCore object is kept inactive while databases is assigned; AddComponent
                // on an active object runs Awake at once, before the list would be set.
                core.SetActive(false);
                core.AddComponent<DataCore>().databases = new ScriptableObject[] { settings };
                core.SetActive(true);
            }
            Pathfinder pathfinder = Singleton<Pathfinder>.Instance;
            pathfinder.StartCoroutine(pathfinder.Initialize());
            // Initialize is a coroutine, so frames must run until it sets isInitialized.
            RunUntil(() => pathfinder.isInitialized);
            return pathfinder;
        }

        static Pathfinder.PathRequest Solve(Pathfinder pathfinder, Vector3 target, out bool succeeded)
        {
            var request = new Pathfinder.PathRequest();
            bool success = false, failure = false;
            request.OnSuccess = () => success = true;
            request.OnFailed = () => failure = true;
            // Every query starts at x 0.2 on the first floor part, next to the waypoint at x 0.
            pathfinder.RequestPath(new Vector3(0.2f, 0, 0), target, request);
            RunUntil(() => success || failure);
            succeeded = success;
            // Exactly one of OnSuccess and OnFailed must have fired: both firing, or neither
            // within 600 frames, fails the test.
            Assert.True(success != failure);
            return request;
        }

        [Fact]
        public void Pathfinder_TakesDataCoreSettings_FindsPathEndingOnRaisedTarget_StopsOnCleanup()
        {
            Pathfinder pathfinder = Initialized(true);
            Assert.Equal(1.5f, pathfinder.heightLimit);
            // Both values come from the DataCore settings rather than the defaults checked in the
            // no-settings test.
            Assert.Equal(1 << Walkable, pathfinder.walkableLayer.value);

            // The target at height 3 lies above the floor and is snapped down onto it.
            Pathfinder.PathRequest request = Solve(pathfinder, new Vector3(4.5f, 3, 0.5f), out bool succeeded);

            Assert.True(succeeded);
            // Waypoint 0 links straight to waypoint 4; floor points and the target (snapped to the floor)
            // are raised by floorOffset 0.5.
            Vector3[] expected = { new Vector3(0, 0.5f, 0), new Vector3(4, 0.5f, 0), new Vector3(4.5f, 0.5f, 0.5f) };
            Assert.Equal(expected, request.path.waypoints.ConvertAll(w => w.position));

            pathfinder.Cleanup();
            Assert.False(pathfinder.isInitialized);
            var after = new Pathfinder.PathRequest();
            // After Cleanup a request is ignored: over 10 frames its status stays Idle instead of
            // moving to solving or failed.
            pathfinder.RequestPath(Vector3.zero, new Vector3(4, 0, 0), after);
            Engine.Frames(10);
            Assert.Equal(Pathfinder.PathRequest.Status.Idle, after.status);

            // Initialized again, it solves again.
            pathfinder.StartCoroutine(pathfinder.Initialize());
            RunUntil(() => pathfinder.isInitialized);
            Solve(pathfinder, new Vector3(4.5f, 3, 0.5f), out succeeded);
            Assert.True(succeeded);
        }

        [Fact]
        public void Agent_SteersTowardItsCurrentWaypoint_StopsWhenPathFinished()
        {
            Initialized(true);
            var agent = new GameObject("Agent").AddComponent<PathfinderAgent>();
            agent.transform.position = new Vector3(0.2f, 0, 0);
            agent.targetPosition = new Vector3(4.5f, 0, 0);
            Engine.Frame();
            // One frame after Start the agent can build its request; its status is then polled
            // until Solved.
            Pathfinder.PathRequest request = agent.UpdatePath();
            RunUntil(() => request.status == Pathfinder.PathRequest.Status.Solved);
            Engine.Frames(5);

            Vector3 toWaypoint = request.path.waypoints[request.path.currentIndex].position - agent.worldPosition;
            toWaypoint.y = 0;
            Assert.True(agent.movementDirection.magnitude > 0.01f);
            // The movement direction is compared only on the horizontal plane; a dot product above
            // 0.99 keeps it within about 8 degrees of the way to the current waypoint.
            Assert.True(Vector3.Dot(agent.movementDirection.normalized, toWaypoint.normalized) > 0.99f);

            // Placing the agent on the path's end point finishes the path within two frames, and
            // its steering drops to zero.
            agent.transform.position = new Vector3(4.5f, 0, 0);
            Engine.Frames(2);
            Assert.True(request.path.isFinished);
            Assert.Equal(Vector3.zero, agent.movementDirection);
        }

        // A wall on the Blocker layer, x 0..1, full height, z -5..2: the way round is through z 2..5.
        static PathfindingService Service(out Bounds wall)
        {
            Engine.Reset();
            LayerMask.layerNames[Blocker] = "Blocker";
            // The wall's box spans x 0..1 and z -5..2, so a path from x -3 to x 3 at z 0 has to
            // pass north of z 2.
            wall = Box(new Vector3(0.5f, 0, -1.5f), new Vector3(1, 10, 7), Blocker).bounds;
            PathfindingService service = Singleton<PathfindingService>.Instance;
            // The service takes its block layer by name, so the layer must be named first.
            service.pathfindingBlockLayer = "Blocker";
            Engine.Frame();
            return service;
        }

        static PathRequest Request(PathfindingService service, Vector3 to)
        {
            // Every service query starts at (-3, 0, 0), on the far side of the wall from the
            // targets.
            var request = new PathRequest { from = new Vector3(-3, 0, 0), to = to };
            service.RequestPath(request);
            RunUntil(() => request.status == PathRequest.PathRequestStatus.Success || request.status == PathRequest.PathRequestStatus.Fail);
            return request;
        }

        [Fact]
        public void Service_FindsPathAroundWall()
        {
            PathfindingService service = Service(out Bounds wall);

            PathRequest request = Request(service, new Vector3(3, 0, 0));

            Assert.Equal(PathRequest.PathRequestStatus.Success, request.status);
            Vector3[] points = request.path.waypoints;
            // The end points are only required to lie near the request points, within 2 at the
            // start and within 1 at the goal.
            Assert.True(Vector3.Distance(points[0], request.from) < 2f);
            Assert.True(Vector3.Distance(points[points.Length - 1], request.to) < 1f);
            for (int i = 0; i < points.Length; i++)
            {
                // A unit cube's diagonal is √3 ≈ 1.73, so the bound of 1.8 accepts the farthest of
                // the neighbouring cells and nothing beyond it.
                Assert.False(wall.Contains(points[i]), "inside the wall: " + points[i]);
                // Each step goes to one of the 26 neighbouring cells.
                Assert.True(i == 0 || Vector3.Distance(points[i - 1], points[i]) < 1.8f);
            }

            // A goal in the upper half of the last cell is in that cell.
            Assert.Equal(PathRequest.PathRequestStatus.Success, Request(service, new Vector3(4.7f, 0, 0)).status);
            // The grid follows its bounds' centre: moved to z -2..8, it reaches z = 7.
            service.Initialize(new Bounds(new Vector3(0, 0, 3), Vector3.one * 10));
            // Here the path still has to go round the wall's end at z 2, now inside the moved
            // grid.
            Assert.Equal(PathRequest.PathRequestStatus.Success, Request(service, new Vector3(3, 0, 7)).status);
        }

        // Rules.

        [Fact]
        public void Pathfinder_TargetAcrossGap_CallsOnFailed()
        {
            Pathfinder pathfinder = Initialized(true);

            // The target at x 11 lies on the second floor part, past the gap from x 5 to 8, so no
            // route reaches it.
            Solve(pathfinder, new Vector3(11, 0, 0), out bool succeeded);

            Assert.False(succeeded);
            // A target outside the cells fails too, and says so.
            Assert.Equal(Pathfinder.PathRequest.Status.Failed, Solve(pathfinder, new Vector3(200, 0, 0), out succeeded).status);
            Assert.False(succeeded);
        }

        [Fact]
        public void Pathfinder_LinkLongerThanAThousand_IsFound()
        {
            Engine.Reset();
            // One floor part spans x -5..1015 on the default layer; its two waypoints at x 0 and
            // 1010 are 1010 apart.
            Box(new Vector3(505, -0.5f, 0), new Vector3(1020, 1, 4), 0);
            foreach (float x in new[] { 0f, 1010f })
            {
                var waypoint = new GameObject("Waypoint").AddComponent<Waypoint>();
                waypoint.isCoreWaypoint = true;
                waypoint.transform.position = new Vector3(x, 1, 0);
            }
            Pathfinder pathfinder = Singleton<Pathfinder>.Instance;
            pathfinder.StartCoroutine(pathfinder.Initialize());
            RunUntil(() => pathfinder.isInitialized);

            Solve(pathfinder, new Vector3(1010, 0, 0), out bool succeeded);

            Assert.True(succeeded);
        }

        [Fact]
        public void Pathfinder_WithoutSettings_FallsBackToDefaultLayer()
        {
            // The floor is put on layer 0 because without settings both masks fall back to 1 (1 <<
            // 0) and the height limit to 1.
            Pathfinder pathfinder = Initialized(false, 0);

            Assert.Equal(1, pathfinder.walkableLayer.value);
            Assert.Equal(1, pathfinder.blockLayer.value);
            Assert.Equal(1f, pathfinder.heightLimit);
        }

        [Theory]
        [InlineData(0.2f)]
        [InlineData(20f)]
        public void Service_TargetInWallOrOutsideGrid_Fails(float x)
        {
            // x 0.2 puts the goal inside the wall, and x 20 puts it outside the grid; both must
            // fail rather than return a partial path.
            PathfindingService service = Service(out _);

            Assert.Equal(PathRequest.PathRequestStatus.Fail, Request(service, new Vector3(x, 0, 0)).status);
        }

        [Fact]
        public void Service_PendingRequest_IsQueuedOnce()
        {
            PathfindingService service = Service(out _);
            var request = new PathRequest { from = new Vector3(-3, 0, 0), to = new Vector3(3, 0, 0) };

            service.RequestPath(request);
            // Sending the same pending request twice must not queue it twice.
            service.RequestPath(request);
            Engine.Frame();

            Assert.Equal(1, service.queueSize);
        }

        [Fact]
        public void Service_GoalAsLastOpenArea_Succeeds()
        {
            Engine.Reset();
            LayerMask.layerNames[Blocker] = "Blocker";
            // Every neighbour of the corner cell but the goal's is blocked, so the goal is the last open area.
            foreach (Vector3 cell in new[] { new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(1, 1, 0), new Vector3(1, 0, 1), new Vector3(0, 1, 1), Vector3.one })
            {
                // Offsetting each cell by -4.5 centres a unit box in that cell, as the grid corner
                // at -5 and unit cells imply; (0, 1, 0), for example, becomes a box at (-4.5,
                // -3.5, -4.5).
                Box(cell - Vector3.one * 4.5f, Vector3.one, Blocker);
            }
            PathfindingService service = Singleton<PathfindingService>.Instance;
            service.pathfindingBlockLayer = "Blocker";
            Engine.Frame();
            // The start at -4.8 lies in corner cell (0, 0, 0); the goal's x of -3.8 is 1.2 past
            // -5, which is cell (1, 0, 0), the corner's only open neighbour.
            var request = new PathRequest { from = Vector3.one * -4.8f, to = new Vector3(-3.8f, -4.8f, -4.8f) };

            service.RequestPath(request);
            Engine.Frames(3);

            Assert.Equal(PathRequest.PathRequestStatus.Success, request.status);
        }
    }
}
