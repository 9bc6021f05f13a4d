// Stand-in for Unity's physics: plain rigid bodies moved by velocity, only the members the project calls.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity = Vector3.zero;
        public Vector3 angularVelocity = Vector3.zero;
        public bool isKinematic;
        public float mass = 1f;
        public float drag = 0f;

        public Rigidbody()
        {
            Physics.bodies.Add(this);
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                // Changes velocity at once, unlike Unity, which applies added forces in its next
                // physics step.
                velocity = velocity + Change(force, mode);
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic)
            {
                angularVelocity = angularVelocity + Change(torque, mode);
            }
        }

        /// <summary>
        /// Torque is divided by mass here, not by Unity's inertia tensor.
        /// </summary>
        private Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    return f * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration:
                    return f * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return f * (1f / mass);
                default:
                    return f;
            }
        }
    }
}
