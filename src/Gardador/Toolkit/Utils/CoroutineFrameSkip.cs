using UnityEngine;

namespace Gardador.Toolkit.Utils
{
    /// <summary>
    /// A time budget for coroutines: true once the given milliseconds have passed since it was last
    /// true (or created), after which it counts again. Used as `if (frameSkip) yield return ...`.
    /// </summary>
    public class CoroutineFrameSkip
    {
        private readonly float milliseconds;
        private float lastSkip;

        public CoroutineFrameSkip(float milliseconds)
        {
            this.milliseconds = milliseconds;
            lastSkip = Time.realtimeSinceStartup;
        }

        public bool Skip()
        {
            float now = Time.realtimeSinceStartup;
            if ((now - lastSkip) * 1000f >= milliseconds)
            {
                lastSkip = now;
                return true;
            }
            return false;
        }

        public static implicit operator bool(CoroutineFrameSkip f)
        {
            return f != null && f.Skip();
        }
    }
}
