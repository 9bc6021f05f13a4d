// Stand-in for Unity's Input: the host holds keys; a key is down on the first frame it is held
// and up on the first frame after.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static HashSet<KeyCode> next = new HashSet<KeyCode>();
        static HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> last = new HashSet<KeyCode>();

        // Holds these keys from the next frame on; no keys releases them all.
        public static void SetKeys(params KeyCode[] keys)
        {
            next = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !last.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !held.Contains(key) && last.Contains(key);
        }

        internal static void BeginFrame()
        {
            last = held;
            held = new HashSet<KeyCode>(next);
        }

        internal static void Reset()
        {
            next.Clear();
            held.Clear();
            last.Clear();
        }
    }
}
