/*
 * Scene node for a waypoint graph search. It carries per-search fields (F, G, H, parent, open and
 * closed flags) that Reset clears, a floor point found by raycast, and lists of connections and
 * closed routes. AddConnection links both directions, so each connection it adds is mirrored on
 * the other node. Awake starts both lists empty. Raycast tests line of sight in both directions
 * between this node's raised floor point and another point through Pathfinder.IsPointVisible.
 */
using System.Collections.Generic;
using Gardador.Toolkit.Utils;
using UnityEngine;

namespace Gardador.Toolkit.Pathfinding
{
    public class Waypoint : MonoBehaviour
    {
        [HideInInspector]
        public bool isOpen;
        [HideInInspector]
        public bool isClosed;

        /// <summary>
        /// Search scores and the parent link; Reset returns them to zero and null.
        /// </summary>
        [HideInInspector]
        public float F;
        [HideInInspector]
        public float G;
        [HideInInspector]
        public float H;
        [HideInInspector]
        public Waypoint parent;

        [Tooltip("Ignores distance imits and directly connects to other core waypoints. Use this to build reliable waypoint mesh")]
        public bool isCoreWaypoint;

        [Tooltip("This waypoint will not be deleted even if it overlaps with others")]
        public bool ignoreInOverlapDeletion;



        public List<Waypoint> connections;
        public List<Waypoint> closedRoutes;

        public void Reset()
        {
            parent = null;
            F = 0;
            G = 0;
            H = 0;
            isOpen = false;
            isClosed = false;
        }

        /// <summary>
        /// Set only by Initialize, so it stays the zero vector until Initialize runs.
        /// </summary>
        public Vector3 floorPoint { get; private set; }

        void Awake()
        {
            connections = new List<Waypoint>();
            closedRoutes = new List<Waypoint>();
        }

        /// <summary>
        /// Clears what a search left behind, so a pathfinder initialized again starts clean. Drops
        /// floorPoint onto walkable ground within 100 units below, and falls back to the transform
        /// position when none is found.
        /// </summary>
        internal void Initialize()
        {
            Reset();
            RaycastHit result;
            if (Physics.Raycast(transform.position, Vector3.down, out result, 100, Pathfinder.Instance.walkableLayer))
            {
                floorPoint = result.point;
            }
            else
            {
                floorPoint = transform.position;
            }
        }

        public Vector3 position { get { return transform.position; } }

        public void AddConnection(Waypoint wp)
        {
            // Unity's overloaded bool check also treats a destroyed waypoint as missing.
            if (!wp)
            {
                return;
            }

            // Each side is checked separately, so repeated calls never add duplicates.
            if (!connections.Contains(wp))
            {
                connections.Add(wp);
            }

            if (!wp.connections.Contains(this))
            {
                wp.connections.Add(this);
            }
        }

        /// <summary>
        /// In play mode it draws at the floor point; in edit mode it draws at the transform, with
        /// an extra ring for core waypoints. Connection lines are drawn heightLimit above each
        /// floor point, and closed routes are drawn at floor level.
        /// </summary>
        protected virtual void OnDrawGizmos()
        {
            if (Application.isPlaying)
            {
                Gizmos.color = Color.red;
                GizmoHelper.DrawCircle(floorPoint, .25f, 8);
                Gizmos.DrawSphere(floorPoint, .125f);
            }
            else
            {
                Gizmos.color = new Color(1, 1, 1, 1);
                Gizmos.DrawSphere(transform.position, .25f);

                GizmoHelper.DrawCircle(transform.position, .5f, 10);

                if (isCoreWaypoint)
                {
                    Gizmos.color = Color.Lerp(Color.magenta, Color.black, .25f);
                    GizmoHelper.DrawCircle(transform.position, 1.5f, 10);
                }

                Gizmos.color = new Color(0, 1, 1, 0.33f);
            }

            if (connections == null || connections.Count == 0)
                return;
            Gizmos.color = new Color(0, 0.5f, 1, 0.33f);
            for (int i = 0; i < connections.Count; i++)
            {
                if (!connections[i])
                {
                    continue;
                }

                Vector3 dir = (connections[i].position - transform.position).normalized;

                Gizmos.DrawLine(floorPoint + Vector3.up * Pathfinder.Instance.heightLimit, connections[i].floorPoint + Vector3.up * Pathfinder.Instance.heightLimit);
            }

            Gizmos.color = Color.red;
            for (int i = 0; i < closedRoutes.Count; i++)
            {
                Gizmos.DrawLine(floorPoint, closedRoutes[i].floorPoint);
            }
        }

        /// <summary>
        /// Edit-mode preview of where a downward ray from the waypoint hits any collider, unlike
        /// Initialize, which only tests walkable layers.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            if (Application.isPlaying == false)
            {
                Gizmos.color = Color.red;

                RaycastHit hit;
                if (Physics.Raycast(transform.position, Vector3.down, out hit))
                {
                    GizmoHelper.DrawCircle(hit.point, .25f, 8);

                    Gizmos.DrawLine(transform.position, hit.point);
                }
            }
        }

        /// <summary>
        /// Both directions must report the point visible. The floorOffset raises the floor point as
        /// the eye height, and the mask and radius are passed straight through.
        /// </summary>
        public bool Raycast(Vector3 b, int mask, float radius, float floorOffset)
        {

            return Pathfinder.IsPointVisible(floorPoint + Vector3.up * floorOffset, b, mask, radius, true) && Pathfinder.IsPointVisible(b, floorPoint + Vector3.up * floorOffset, mask, radius, true);
        }
    }
}
