using UnityEngine;

namespace Golem
{
    /// <summary>
    /// Each physics step, applies every animation's forces to its parts, times the animation's
    /// weight.
    /// </summary>
    public class GolemAnimator : MonoBehaviour
    {
        public GolemPart[] parts;
        public GolemAnimation[] animations;

        public GolemAnimation GetAnimation(string name)
        {
            if (animations == null)
            {
                return null;
            }

            for (int i = 0; i < animations.Length; i++)
            {
                if (animations[i] != null && animations[i].name == name)
                {
                    return animations[i];
                }
            }
            return null;
        }

        public GolemPart GetPart(string name)
        {
            if (parts == null)
            {
                return null;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] && parts[i].gameObject.name == name)
                {
                    return parts[i];
                }
            }
            return null;
        }

        void FixedUpdate()
        {
            if (animations == null)
            {
                return;
            }

            for (int i = 0; i < animations.Length; i++)
            {
                GolemAnimation current = animations[i];
                if (current == null || current.weight == 0f || current.forces == null)
                {
                    continue;
                }

                for (int k = 0; k < current.forces.Length; k++)
                {
                    GolemForce force = current.forces[k];
                    GolemPart part = GetPart(force.part);
                    if (!part || !part.rigidbody)
                    {
                        continue;
                    }

                    Vector3 f = force.force * current.weight;
                    switch (force.space)
                    {
                        case GolemAnimationForceSpace.Self:
                            f = part.transform.rotation * f;
                            break;
                        case GolemAnimationForceSpace.External:
                            f = current.externalSpace * f;
                            break;
                    }

                    part.rigidbody.AddForce(f, ForceMode.Force);
                }
            }
        }
    }
}
