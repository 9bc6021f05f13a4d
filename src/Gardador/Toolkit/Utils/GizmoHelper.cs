using UnityEngine;

namespace Gardador.Toolkit.Utils
{
    public static class GizmoHelper
    {
        /// <summary>
        /// A horizontal circle (XZ plane) made of the given number of lines.
        /// </summary>
        public static void DrawCircle(Vector3 center, float radius, int segments)
        {
            float step = 2f * Mathf.PI / segments;
            Vector3 previous = center + new Vector3(radius, 0f, 0f);
            for (int i = 1; i <= segments; i++)
            {
                float angle = step * i;
                Vector3 next = center + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
                Gizmos.DrawLine(previous, next);
                previous = next;
            }
        }

        /// <summary>
        /// A line with two head lines at its end, a fifth of its length long.
        /// </summary>
        public static void DrawArrow(Vector3 from, Vector3 to)
        {
            Gizmos.DrawLine(from, to);

            Vector3 direction = to - from;
            float headLength = direction.magnitude * 0.2f;
            if (headLength <= 0f)
            {
                return;
            }

            // The head opens sideways in the horizontal plane; a vertical arrow opens along x.
            Vector3 side = Vector3.Cross(direction, Vector3.up);
            side = side.sqrMagnitude > 0f ? side.normalized : Vector3.right;

            Vector3 back = to - direction.normalized * headLength;
            Gizmos.DrawLine(to, back + side * headLength * 0.5f);
            Gizmos.DrawLine(to, back - side * headLength * 0.5f);
        }
    }
}
