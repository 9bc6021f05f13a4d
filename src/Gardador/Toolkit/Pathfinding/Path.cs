/*
 * A found path, held as an array of world-space waypoint positions.
 */
using UnityEngine;

namespace Gardador.Toolkit.Pathfinding
{
    public class Path
    {
        public Vector3[] waypoints;
    }
}
