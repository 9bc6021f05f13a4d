// Stand-in for Unity's GameObject: plain, only the members the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool keep;
        bool active;

        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        // A RectTransform among the types takes the place of the Transform, as for UI objects.
        public GameObject(string name, params Type[] components) : this(name, true, Array.Find(components, t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform))
        {
            foreach (Type t in components)
            {
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
            }
        }

        internal GameObject(string name, bool active, Type transformType)
        {
            this.name = name;
            this.active = active;
            Engine.gameObjects.Add(this);
            transform = (Transform)AddComponent(transformType);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (!transform.parent || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
                Engine.OnHierarchyActive(this, !was);
        }

        internal void SetActiveQuietly(bool value)
        {
            active = value;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                    return t;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
                if (activeInHierarchy)
                    Engine.Activate(mb);
            }
            return c;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            foreach (Component c in t.gameObject.components)
            {
                if (c is T item)
                    found.Add(item);
            }
            foreach (Transform child in t.children)
                Collect(child, found);
        }

        // Calls the method on every behaviour of this object that has it; none is needed.
        public void SendMessage(string methodName, object value)
        {
            // Unity's default logs an error when no behaviour has the method; nothing is logged
            // here.
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb && mb)
                    mb.Call(methodName, value);
            }
        }
    }
}
