using UnityEngine;

namespace Gardador.Toolkit.Utils
{
    /// <summary>
    /// One component of type T per scene. Instance finds it, or creates it on a new GameObject;
    /// Exists only looks. A cached instance that was destroyed (e.g. by a scene load) is looked up
    /// again.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<T>();
                    if (!instance)
                    {
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return instance;
            }
        }

        public static bool Exists
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }
    }
}
