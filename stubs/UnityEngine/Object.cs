// Stand-in for Unity's Object and ScriptableObject: plain, only the members the project calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // A destroyed object equals null and is false, as in Unity.
        public static implicit operator bool(Object o)
        {
            return !(o is null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : (other is null && !this);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            // Gives only the name here, while Unity also appends the object's type in parentheses.
            return name;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        // Takes effect at the end of the frame, or once t seconds of scaled time have passed.
        public static void Destroy(Object obj, float t)
        {
            if (obj)
                Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (!go && target is Component c)
                go = c.gameObject;
            if (go)
                go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject;
            Component component = original as Component;
            if (component)
                source = component.gameObject;
            // Unity can also instantiate other objects such as a ScriptableObject; this stub
            // throws for anything that is neither a GameObject nor a Component.
            if (!source)
                throw new ArgumentException("The object to instantiate is null or not a GameObject or Component.");

            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, null, map);
            CopyFields(map);
            copy.name = source.name + "(Clone)";
            copy.SetActive(source.activeSelf);
            return component ? (T)map[component] : (T)(Object)copy;
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false, source.transform.GetType());
            go.layer = source.layer;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            if (parent)
            {
                go.transform.SetParent(parent, false);
                go.SetActiveQuietly(source.activeSelf);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                map[c] = go.AddComponent(c.GetType());
            }
            foreach (Transform child in source.transform.children)
                Clone(child.gameObject, go.transform, map);
            return go;
        }

        // Copies what Unity serializes: public or [SerializeField] instance fields, with references
        // into the copied hierarchy pointed at their copies.
        static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in map)
            {
                if (!(pair.Key is Component) || pair.Key is Transform)
                    continue;
                for (Type t = pair.Key.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                            continue;
                        object value = f.GetValue(pair.Key);
                        if (value is Object o && map.TryGetValue(o, out Object mapped))
                            value = mapped;
                        // Lists, arrays and other reference values end up shared between original
                        // and copy, whereas Unity's serialization gives the copy its own
                        // collections.
                        f.SetValue(pair.Value, value);
                    }
                }
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        // Finds components on active objects only, in the order they were created.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are matched, so GameObject or ScriptableObject types yield an empty
            // array here, unlike Unity.
            var found = new List<T>();
            foreach (GameObject go in Engine.gameObjects.ToArray())
            {
                if (!go || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components)
                {
                    if (c is T t && c)
                        found.Add(t);
                }
            }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            // Unity leaves the name of a new instance empty; this stub sets it to the type's name.
            asset.name = typeof(T).Name;
            Engine.assets.Add(asset);
            return asset;
        }
    }
}
