/*
 * Steers a Unity object along a waypoint path by computing movementDirection each frame, and
 * leaves actual motion to other code. Each frame it finds the floor under the transform. It then
 * scans every waypoint for the highest-indexed one that is visible, within the step and drop
 * height limits, and not past an edge, and makes that one the current target. UpdatePath hands the
 * agent's position and targetPosition to Pathfinder.Instance along with the single request object
 * created in Awake, which UpdateMovement also reads, so Awake must run first. slopeTestDistance is
 * a self-tuning probe length shared across frames: it lengthens as the agent nears its target and
 * shortens when the ground ahead holds.
 */
using System.Collections;
using Gardador.Toolkit.Data;
using Gardador.Toolkit.Utils;
using UnityEngine;

namespace Gardador.Toolkit.Pathfinding
{
    public class PathfinderAgent : MonoBehaviour
    {
        /// <summary>
        /// A quarter of the radius is the visibility sweep radius, and radius + edgeDetectorMin is
        /// the shortest length the edge probe tightens toward.
        /// </summary>
        public float radius = 0.5f;
        public float waypointArriveDistance = 0.15f;

        public Vector3 movementDirection { get; private set; }
        /// <summary>
        /// The floor point raised by floorOffset; for example, a floor at y = 2 with the default
        /// 0.75 gives y = 2.75. It is the eye point for the visibility checks and the height
        /// limits.
        /// </summary>
        public Vector3 worldPosition { get { return floorPoint + Vector3.up * floorOffset; } }

        public float floorOffset = 0.75f;
        /// <summary>
        /// A waypoint more than stepThreshold above or more than dropThreshold below worldPosition
        /// is skipped by the scan. dropThreshold also bounds how far the ground may fall away at
        /// the slope probe.
        /// </summary>
        public float stepThreshold = 0.5f;
        public float dropThreshold = 1f;
        /// <summary>
        /// Horizontal length of the probe that TestSlope drops a ray from; it is retuned every
        /// frame in UpdateMovement.
        /// </summary>
        private float slopeTestDistance = 2f;

        [Tooltip("Layers that block visibility")]
        public LayerMask visibilityBlockMask;

        /// <summary>
        /// Bounds and rates for slopeTestDistance. Loosen is the rate in units per second toward
        /// longer or random lengths, Tighten is the rate back toward radius + edgeDetectorMin, and
        /// LoosenPower is the exponent applied to closenessToCurrentTarget.
        /// </summary>
        public float edgeDetectorMin = 0.5f;
        public float edgeDetectorMax = 8f;
        public float edgeDetectorLoosen = 5f;
        public float edgeDetectorTighten = 1.2f;
        public float edgeDetectorLoosenPower = 4f;

        public Vector3 targetPosition;
        protected Pathfinder.PathRequest pathRequest;
        private Vector3 floorPoint;
        Vector3 dodgeVector = Vector3.zero;
        /// <summary>
        /// 0 when the current waypoint is 8 or more units away horizontally, rising to 1 on
        /// arrival.
        /// </summary>
        private float closenessToCurrentTarget;
        public float slopeValue;
        public virtual Pathfinder.PathRequest UpdatePath()
        {
            // Returns the same pathRequest instance that UpdateMovement reads each frame.
            Pathfinder.Instance.RequestPath(worldPosition, targetPosition, pathRequest, floorOffset, stepThreshold);
            return pathRequest;
        }

        void Awake()
        {
            pathRequest = new Pathfinder.PathRequest();
        }

        /// <summary>
        /// True while the current waypoint is not yet the last one; for example, with 4 waypoints
        /// it holds for currentIndex 0 to 2.
        /// </summary>
        public bool hasPath { get { return pathRequest != null && pathRequest.path != null && pathRequest.path.currentIndex < pathRequest.path.waypoints.Count - 1; } }

        void Update()
        {
            UpdateMovement();
        }

        protected virtual void UpdateMovement()
        {

            // Eases the probe toward closeness raised to edgeDetectorLoosenPower, by at most
            // edgeDetectorLoosen per second. For example, closeness 0.5 with power 4 aims it at
            // 0.0625, and closeness 1 aims it at 1.
            slopeTestDistance = Mathf.MoveTowards(slopeTestDistance, Mathf.Pow(closenessToCurrentTarget, edgeDetectorLoosenPower), edgeDetectorLoosen * Time.deltaTime);

            RaycastHit floorPointHit;
            // Casts down from 1 unit above the transform for up to 2 * floorOffset against the
            // walkable layers in the settings database. On a miss, the transform position itself
            // is treated as the floor.
            if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out floorPointHit, floorOffset * 2, Database<PathfinderSettings, PathfinderSettingsEntry>.instance.walkableLayers))
            {
                floorPoint = floorPointHit.point;
            }
            else
            {
                floorPoint = transform.position;
            }

            if (pathRequest.path.waypoints.Count > 0)
            {
                // A finished path yields zero movement and skips all steering until the path is
                // replaced or reset.
                if (pathRequest.path.isFinished)
                {
                    this.movementDirection = Vector3.zero;
                    return;
                }

                //Check all points and set current to the last in the list that is visible
                int best = -1;
                // Because i falls, the first waypoint that passes sets best to the highest passing
                // index. The loop still visits the rest, since each passing waypoint also retunes
                // slopeTestDistance. The chosen index may be lower than currentIndex.
                for (int i = pathRequest.path.waypoints.Count - 1; i > -1; i--)
                {
                    float stepOffset = pathRequest.path.waypoints[i].position.y - worldPosition.y;
                    // The current waypoint is exempt from the height limits, so it stays
                    // selectable even on a tall step.
                    if (i == pathRequest.path.currentIndex)
                    {
                        stepOffset = 0;
                    }
                    if (stepOffset < stepThreshold && stepOffset > -dropThreshold && Pathfinder.IsPointVisible(worldPosition, pathRequest.path.waypoints[i].position, visibilityBlockMask, radius * 0.25f, false))
                    {
                        // The probe points horizontally from the floor point toward the waypoint,
                        // slopeTestDistance ahead.
                        Vector3 directionTocheck = pathRequest.path.waypoints[i].position - floorPoint;
                        directionTocheck.y = 0;

                        float slope = TestSlope(directionTocheck.normalized * slopeTestDistance);

                        // The slope is how far the ground ahead lies below floor level. Anything
                        // under dropThreshold counts as passable, and a miss returns 1000, which
                        // is always rejected.
                        if (slope < dropThreshold)
                        {
                            // Passable ground pulls the probe back toward radius +
                            // edgeDetectorMin, which is 1.0 with the defaults.
                            slopeTestDistance = Mathf.MoveTowards(slopeTestDistance, radius + edgeDetectorMin, edgeDetectorTighten * Time.deltaTime);

                            if (i >= best)
                            {
                                best = i;
                            }
                        }
                        else
                        {
                            // A drop sends the probe toward a random length between
                            // edgeDetectorMin and edgeDetectorMax, so later frames sample the
                            // ground at other distances.
                            slopeTestDistance = Mathf.MoveTowards(slopeTestDistance, Random.Range(edgeDetectorMin, edgeDetectorMax), edgeDetectorLoosen * Time.deltaTime);
                        }
                    }
                }

                // When no waypoint passes, best stays -1 and currentIndex is kept.
                if (best > -1 && best < pathRequest.path.waypoints.Count)
                {
                    pathRequest.path.currentIndex = best;
                }

                //Once we reach the current waypoint, start going towards the next one unless there are no waypoints left
                Vector3 moveDirection = pathRequest.path.waypoints[pathRequest.path.currentIndex].position - this.worldPosition;
                // Height is ignored, so a waypoint above or below counts as reached within
                // waypointArriveDistance measured horizontally.
                moveDirection.y = 0;
                if (moveDirection.magnitude < waypointArriveDistance)
                {
                    // Reaching the last waypoint marks the path finished, which stops steering
                    // from the next frame on. Otherwise the index advances and this frame already
                    // aims at the next waypoint.
                    if (pathRequest.path.currentIndex == pathRequest.path.waypoints.Count - 1)
                    {
                        pathRequest.path.isFinished = true;
                        this.movementDirection = Vector3.zero;
                    }
                    else
                    {
                        pathRequest.path.currentIndex++;
                        moveDirection = pathRequest.path.waypoints[pathRequest.path.currentIndex].position - worldPosition;
                        moveDirection.y = 0;
                    }
                }

                // Turns gradually, moving 5 * deltaTime of the way toward the new heading each
                // frame; that is about 8% at 60 fps.
                this.movementDirection = Vector3.Lerp(this.movementDirection, moveDirection.normalized, Time.deltaTime * 5);

                // dodgeVector is added after smoothing and then decays toward zero at the same
                // rate.
                this.movementDirection += dodgeVector;

                dodgeVector = Vector3.Lerp(dodgeVector, Vector3.zero, Time.deltaTime * 5);

                // For example, a waypoint 2 units away gives 1 - 2/8 = 0.75.
                closenessToCurrentTarget = 1f - Mathf.Clamp01(moveDirection.magnitude / 8f);
            }
            else
            {
                this.movementDirection = Vector3.zero;
            }
        }

        /// <summary>
        /// Every timestep seconds, sphere-casts forward from 0.2 above the transform and nudges
        /// movementDirection sideways along transform.right, with the sign taken from the x of the
        /// rotated hit normal.
        /// </summary>
        IEnumerator UpdateObstacleAvoidance(float distance, float timestep)
        {
            while (true)
            {
                Ray ray = new Ray(transform.position + Vector3.up * 0.2f, transform.forward);
                RaycastHit hit;
                if (Physics.SphereCast(ray, radius + 0.05f, out hit, distance))
                {
                    Vector3 dirCross = (transform.rotation * hit.normal);

                    movementDirection += transform.right * Mathf.Sign(dirCross.x);
                }



                yield return new WaitForSeconds(timestep);
            }
        }

        /// <summary>
        /// Returns how far the ground at floorPoint + offset (flattened) lies below the floor
        /// point. It casts down from 1 unit above that spot, so a hit at distance 1.5 returns 0.5
        /// and higher ground gives a negative value; 1000 means nothing walkable lies within 100
        /// units.
        /// </summary>
        public float TestSlope(Vector3 offset)
        {
            offset.y = 0;
            Vector3 startPoint = floorPoint + offset + Vector3.up;
            Debug.DrawLine(floorPoint + Vector3.up, startPoint);
            Debug.DrawLine(startPoint, startPoint + Vector3.down);

            RaycastHit hit;
            if (Physics.Raycast(new Ray(startPoint, Vector3.down), out hit, 100, Pathfinder.Instance.walkableLayer))
            {
                return hit.distance - 1;
            }

            return 1000;
        }

        /// <summary>
        /// Draws the floor point, the request's source-to-target line, circles and arrows between
        /// consecutive waypoints (the loop stops before the last one), and a green line to the
        /// current waypoint.
        /// </summary>
        void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            GizmoHelper.DrawCircle(floorPoint, 1f, 12);
            if (pathRequest != null)
            {
                Gizmos.color = Color.magenta;
                Gizmos.DrawLine(pathRequest.source, pathRequest.target);
                if (pathRequest.path != null && pathRequest.path.waypoints != null && pathRequest.path.waypoints.Count > 0)
                {
                    for (int i = 0; i < pathRequest.path.waypoints.Count - 1; i++)
                    {
                        Gizmos.color = Color.yellow;
                        GizmoHelper.DrawCircle(pathRequest.path.waypoints[i].position, 0.5f, 10);

                        // The first segment's direction is measured from the agent itself rather
                        // than from waypoint 0.
                        Vector3 startPosition = i == 0 ? transform.position : pathRequest.path.waypoints[i].position;
                        Vector3 endPosition = i == pathRequest.path.waypoints.Count - 1 ? pathRequest.path.waypoints[i].position : pathRequest.path.waypoints[i + 1].position;

                        if (i < pathRequest.path.waypoints.Count - 1)
                        {
                            Vector3 direction = (endPosition - startPosition).normalized;
                            GizmoHelper.DrawArrow(pathRequest.path.waypoints[i].position + direction * 0.5f, pathRequest.path.waypoints[i + 1].position - direction * 0.5f);
                        }
                    }

                    Gizmos.color = Color.green;
                    Gizmos.DrawLine(worldPosition, pathRequest.path.waypoints[pathRequest.path.currentIndex].position);
                }

            }
        }
    }
}
