// Example: the toolkit used as a library, on the Unity stand-in: two paths round a wall and an agent
// following one, a pooled object, a save and its load, a player joining and leaving.
// Usage: Toolkit [folder] (saves go to folder/Save).
using System;
using Path = System.IO.Path;
using Gardador.Toolkit.Data;
using Gardador.Toolkit.Pathfinding;
using Gardador.Toolkit.PlayerManagement;
using Gardador.Toolkit.Pooling;
using Gardador.Toolkit.Save;
using Gardador.Toolkit.Utils;
using UnityEngine;

namespace Example
{
    public class Score : SaveManager.SaveData
    {
        public string team;
        public int goals;
    }

    public static class Program
    {
        static void Box(string name, Vector3 centre, Vector3 size, int layer)
        {
            var go = new GameObject(name);
            go.layer = layer;
            go.transform.position = centre;
            go.AddComponent<BoxCollider>().size = size;
        }

        static void RunUntil(Func<bool> done)
        {
            for (int i = 0; i < 600 && !done(); i++)
            {
                Engine.Frame();
            }
        }

        public static void Main(string[] args)
        {
            Engine.Reset();
            LayerMask.layerNames[8] = "Walkable";
            LayerMask.layerNames[9] = "Wall";

            // A floor 8 x 8, top at y = 0; a wall across it, z -5..2 (the way round is at z 2..4), as high
            // as PathfindingService's grid.
            Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(8, 1, 8), 8);
            Box("Wall", new Vector3(0, 0, -1.5f), new Vector3(1, 10, 7), 9);
            // Waypoints 1 above the floor, round the wall.
            float[] xz = { -3, -3, -3, 0, -3, 3, 0, 3, 3, 3, 3, 0, 3, -3 };
            for (int i = 0; i < xz.Length; i += 2)
            {
                new GameObject("Waypoint").AddComponent<Waypoint>().transform.position = new Vector3(xz[i], 1, xz[i + 1]);
            }

            // DataCore indexes and initializes its databases when it becomes active.
            var settings = ScriptableObject.CreateInstance<PathfinderSettings>();
            settings.walkableLayers = 1 << 8;
            settings.blockLayers = 1 << 9;
            var prefab = new GameObject("Spark");
            prefab.SetActive(false);
            var pools = ScriptableObject.CreateInstance<PoolDatabase>();
            pools.data = new[] { new PoolDatabase.PoolInfo { name = "Sparks", prefab = new[] { prefab.AddComponent<Poolable>() }, initialSize = 4 } };
            var core = new GameObject("DataCore");
            core.SetActive(false);
            DataCore dataCore = core.AddComponent<DataCore>();
            dataCore.buildIdentifier = "example-1";
            dataCore.databases = new ScriptableObject[] { settings, pools };
            core.SetActive(true);

            // Pathfinder: waypoint links from the physics, then a path round the wall.
            Pathfinder pathfinder = Singleton<Pathfinder>.Instance;
            pathfinder.StartCoroutine(pathfinder.Initialize());
            RunUntil(() => pathfinder.isInitialized);
            var request = new Pathfinder.PathRequest();
            string outcome = null;
            request.OnSuccess = () => outcome = "found";
            request.OnFailed = () => outcome = "failed";
            pathfinder.RequestPath(new Vector3(-3, 0, -3), new Vector3(3, 0, -3), request);
            RunUntil(() => outcome != null);
            Console.WriteLine("Pathfinder: " + outcome + ": " + string.Join(" ", request.path.waypoints.ConvertAll(w => w.position)));

            // PathfinderAgent: asks for its path round the wall and steers; the example moves it, as a game would.
            var agent = new GameObject("Agent").AddComponent<PathfinderAgent>();
            agent.transform.position = new Vector3(-3, 0, -3);
            agent.targetPosition = new Vector3(3, 0, -3);
            agent.visibilityBlockMask = 1 << 9;
            Engine.Frame();
            Pathfinder.PathRequest agentRequest = agent.UpdatePath();
            RunUntil(() => agentRequest.status == Pathfinder.PathRequest.Status.Solved || agentRequest.status == Pathfinder.PathRequest.Status.Failed);
            for (int i = 0; i < 1200 && agentRequest.status == Pathfinder.PathRequest.Status.Solved && !agentRequest.path.isFinished; i++)
            {
                Engine.Frame();
                agent.transform.position += agent.movementDirection * 3f * Time.deltaTime;
            }
            Console.WriteLine("Agent: from " + new Vector3(-3, 0, -3) + " by " + agentRequest.path.waypoints.Count + " waypoints to " + agent.transform.position);

            // PathfindingService: grid A* round the blocked cells; it starts on the next frame.
            PathfindingService service = Singleton<PathfindingService>.Instance;
            service.pathfindingBlockLayer = "Wall";
            Engine.Frame();
            var gridRequest = new PathRequest { from = new Vector3(-3, 0, -3), to = new Vector3(3, 0, -3) };
            service.RequestPath(gridRequest);
            RunUntil(() => gridRequest.status == PathRequest.PathRequestStatus.Success || gridRequest.status == PathRequest.PathRequestStatus.Fail);
            Console.WriteLine("PathfindingService: " + gridRequest.status + ": " + (gridRequest.path != null ? string.Join(" ", gridRequest.path.waypoints) : ""));

            // Pooling.
            Poolable spark = PoolDatabase.Pop("Sparks");
            Console.WriteLine("Popped " + spark.name + ": alive " + spark.isAlive);
            spark.Push();
            Console.WriteLine("Pushed " + spark.name + ": alive " + spark.isAlive);

            // Saving, in folder/Save: plain, as a scrambled save needs GenerateKey's key, new each run.
            string folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "toolkit-example-" + Guid.NewGuid().ToString("N"));
            Application.dataPath = Path.Combine(folder, "Data");
            SaveManager saves = Singleton<SaveManager>.Instance;
            saves.useEncryption = false;
            saves.WriteToSave(new Score { team = "Reds", goals = 3 });
            saves.Save(0);
            saves.Load(0);
            Score loaded = saves.GetObject<Score>(0);
            Console.WriteLine("Saved and loaded in " + Path.GetFullPath(Path.Combine(folder, "Save")) + ": " + loaded.team + " " + loaded.goals + " (build " + loaded.buildIdentifier + ")");

            // Players: PlayerManager sets its slots in Start.
            PlayerManager players = Singleton<PlayerManager>.Instance;
            Engine.Frame();
            PlayerManager.PlayerPollResult joined = players.PollPlayers(PlayerManager.PlayerPollEvent.Join, 0);
            Console.WriteLine("Join: " + joined.result + ", " + joined.info);
            Console.WriteLine("Leave: " + players.PollPlayers(PlayerManager.PlayerPollEvent.leave, 0).result);
        }
    }
}
