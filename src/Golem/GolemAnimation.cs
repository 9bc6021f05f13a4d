using UnityEngine;

namespace Golem
{
    /// <summary>
    /// A set of forces on named parts, scaled by weight each physics step.
    /// </summary>
    [System.Serializable]
    public class GolemAnimation
    {
        public string name;
        public float weight;
        public GolemForce[] forces;

        /// <summary>
        /// Rotation applied to forces given in the External space.
        /// </summary>
        public Quaternion externalSpace { get; private set; } = Quaternion.identity;

        public void SetSpace(Quaternion rotation)
        {
            externalSpace = rotation;
        }
    }

    [System.Serializable]
    public class GolemForce
    {
        /// <summary>
        /// Name of the part's GameObject.
        /// </summary>
        public string part;
        public Vector3 force;
        public GolemAnimationForceSpace space;
    }
}
