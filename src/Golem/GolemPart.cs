using UnityEngine;

namespace Golem
{
    /// <summary>
    /// A body part that animations push through its rigidbody. Found by its GameObject's name.
    /// </summary>
    public class GolemPart : MonoBehaviour
    {
        public Rigidbody rigidbody;

        void Awake()
        {
            if (!rigidbody)
            {
                rigidbody = GetComponent<Rigidbody>();
            }
        }
    }
}
