using UnityEngine;

namespace Gardador.Toolkit.Pathfinding
{
    /// <summary>
    /// A path asked of the PathfindingService, in world space; path is set on Success.
    /// </summary>
    public class PathRequest
    {
        public enum PathRequestStatus
        {
            Idle,
            Pending,
            Calculating,
            Success,
            Fail
        }

        public PathRequestStatus status;
        public Vector3 from;
        public Vector3 to;
        public Path path;
    }
}
