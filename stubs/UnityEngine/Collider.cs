// Stand-in for Unity's physics: plain box colliders, only the members the project calls.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Collider()
        {
            Physics.colliders.Add(this);
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Quaternion rotation = transform.rotation;
                Vector3 worldCenter = transform.position + rotation * center;
                return new Bounds(worldCenter, Physics.RotatedExtents(size * 0.5f, rotation) * 2f);
            }
        }
    }
}
