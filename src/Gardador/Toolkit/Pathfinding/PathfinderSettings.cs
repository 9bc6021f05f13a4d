/*
 * Serializable settings database for pathfinding: a pathfinder switch, layer masks for blocking
 * and walkable geometry, a per-frame time budget in milliseconds, and grid and waypoint size
 * limits. The entry type adds no fields.
 */
using Gardador.Toolkit.Data;
using UnityEngine;

namespace Gardador.Toolkit.Pathfinding
{

    [System.Serializable]
    public class PathfinderSettingsEntry : DatabaseEntry
    {

    }

    [System.Serializable]
    public class PathfinderSettings : Database<PathfinderSettings, PathfinderSettingsEntry>
    {
        public bool enablePathfinder;
        public LayerMask blockLayers;
        public LayerMask walkableLayers;

        public float maxMSPerFrame = 16f;
        public float waypointRadius = 10f;
        public float cellSize = 20f;
        public float heightLimit = 2f;
    }
}
