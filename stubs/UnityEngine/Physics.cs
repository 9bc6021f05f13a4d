// Stand-in for Unity's physics: ray and sphere casts against axis-aligned boxes, plain body motion, only the members the project calls.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public class Collision
    {
        public Collider collider;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        private static HashSet<Pair> touching = new HashSet<Pair>();

        private readonly struct Pair : IEquatable<Pair>
        {
            public readonly Collider a;
            public readonly Collider b;

            public Pair(Collider a, Collider b)
            {
                this.a = a;
                this.b = b;
            }

            public bool Equals(Pair o)
            {
                return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            }

            public override bool Equals(object obj)
            {
                return obj is Pair && Equals((Pair)obj);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
            }
        }

        internal static void Clear()
        {
            colliders.Clear();
            bodies.Clear();
            touching.Clear();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Cast(origin, direction, 0f, float.PositiveInfinity, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(origin, direction, 0f, maxDistance, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Cast(origin, direction, 0f, maxDistance, layerMask, out hit);
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, out hit);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, DefaultRaycastLayers, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, out hitInfo);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            // The rotated box is widened to an axis-aligned box and tested against collider
            // bounds, so it can return colliders that Unity's oriented overlap test would not.
            Vector3 extents = RotatedExtents(halfExtents, orientation);
            Vector3 min = center - extents;
            Vector3 max = center + extents;
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Usable())
            {
                Bounds b = c.bounds;
                if (InMask(c, layerMask) && Overlap(b.min, b.max, min, max, false))
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Moves bodies only by their velocity and drag: no gravity, no contact response and no
        /// OnCollisionStay, OnCollisionExit or trigger messages, all of which Unity's step
        /// provides.
        /// </summary>
        public static void Simulate(float step)
        {
            bodies.RemoveAll(b => !b);
            Rigidbody[] all = bodies.ToArray();
            foreach (Rigidbody body in all)
            {
                if (body.isKinematic || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                float damp = Mathf.Clamp01(1f - body.drag * step);
                body.velocity = body.velocity * damp;
                // Angular velocity is damped with the linear drag, whereas Unity uses the body's
                // separate angularDrag.
                body.angularVelocity = body.angularVelocity * damp;
                Transform t = body.transform;
                t.position = t.position + body.velocity * step;
                t.rotation = Quaternion.Euler(body.angularVelocity * (step * Mathf.Rad2Deg)) * t.rotation;
            }

            List<Collider> solid = Usable().FindAll(c => !c.isTrigger);
            HashSet<Pair> now = new HashSet<Pair>();
            List<Collision[]> events = new List<Collision[]>();
            foreach (Rigidbody body in all)
            {
                // Kinematic bodies are not skipped here, so a kinematic body touching a static
                // collider gets OnCollisionEnter, a pair Unity sends no collision message for.
                if (!body || !body.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // Only a solid collider on the body's own GameObject counts, whereas Unity also
                // takes colliders on child objects as part of the body.
                Collider own = solid.Find(c => c.gameObject == body.gameObject);
                if (own == null)
                {
                    continue;
                }
                Bounds ob = own.bounds;
                foreach (Collider other in solid)
                {
                    if (other.gameObject == body.gameObject)
                    {
                        continue;
                    }
                    Bounds b = other.bounds;
                    Pair pair = new Pair(own, other);
                    if (!Overlap(ob.min, ob.max, b.min, b.max, true) || !now.Add(pair) || touching.Contains(pair))
                    {
                        continue;
                    }
                    events.Add(new Collision[] { new Collision { collider = other }, new Collision { collider = own } });
                }
            }
            touching = now;

            foreach (Collision[] e in events)
            {
                if (e[1].collider && e[0].collider)
                {
                    e[1].collider.gameObject.SendMessage("OnCollisionEnter", e[0]);
                }
                if (e[0].collider && e[1].collider)
                {
                    e[0].collider.gameObject.SendMessage("OnCollisionEnter", e[1]);
                }
            }
        }

        internal static Vector3 RotatedExtents(Vector3 half, Quaternion rotation)
        {
            Vector3 ax = rotation * new Vector3(half.x, 0f, 0f);
            Vector3 ay = rotation * new Vector3(0f, half.y, 0f);
            Vector3 az = rotation * new Vector3(0f, 0f, half.z);
            return new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
        }

        private static List<Collider> Usable()
        {
            colliders.RemoveAll(c => !c);
            return colliders.FindAll(c => c.enabled && c.gameObject.activeInHierarchy);
        }

        private static bool InMask(Collider c, int layerMask)
        {
            return ((1 << c.gameObject.layer) & layerMask) != 0;
        }

        private static float Axis(Vector3 v, int i)
        {
            return i == 0 ? v.x : (i == 1 ? v.y : v.z);
        }

        private static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax, bool closed)
        {
            for (int i = 0; i < 3; i++)
            {
                float lo = Math.Max(Axis(aMin, i), Axis(bMin, i));
                float hi = Math.Min(Axis(aMax, i), Axis(bMax, i));
                if (closed ? lo > hi : lo >= hi)
                {
                    return false;
                }
            }
            return true;
        }

        private static Vector3 Closest(Vector3 p, Vector3 min, Vector3 max)
        {
            return new Vector3(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y), Math.Clamp(p.z, min.z, max.z));
        }

        private static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (maxDistance < 0f || direction.magnitude < 1e-12f)
            {
                return false;
            }
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (Collider c in Usable())
            {
                if (!InMask(c, layerMask))
                {
                    continue;
                }
                // Every collider is tested as its axis-aligned bounds, so rotated boxes, spheres
                // and meshes are hit where their bounding box is, not where Unity would find their
                // real shape.
                Bounds b = c.bounds;
                Vector3 min = b.min;
                Vector3 max = b.max;
                if (radius > 0f && (Closest(origin, min, max) - origin).magnitude <= radius)
                {
                    continue;
                }
                // Growing the box by the radius on every side gives square corners, so a sphere
                // cast here hits near box edges and corners where Unity's swept sphere would pass
                // by.
                Vector3 grow = new Vector3(radius, radius, radius);
                float t;
                Vector3 normal;
                if (!RayBox(origin, dir, min - grow, max + grow, out t, out normal) || t > maxDistance || (found && t >= hitInfo.distance))
                {
                    continue;
                }
                found = true;
                hitInfo.distance = t;
                hitInfo.normal = normal;
                hitInfo.point = Closest(origin + dir * t, min, max);
                hitInfo.collider = c;
            }
            return found;
        }

        private static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            int axis = -1;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i);
                float d = Axis(dir, i);
                float lo = Axis(min, i);
                float hi = Axis(max, i);
                if (o < lo || o > hi)
                {
                    inside = false;
                }
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o) / d;
                float t2 = (hi - o) / d;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    axis = i;
                }
                exit = Math.Min(exit, t2);
                if (enter > exit)
                {
                    return false;
                }
            }
            if (inside || exit < 0f || axis < 0 || enter < 0f)
            {
                return false;
            }
            t = enter;
            float sign = Axis(dir, axis) > 0f ? -1f : 1f;
            normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
            return true;
        }
    }
}
