// Stand-in for the part of Unity that runs the game: the host calls Frame, and Reset for a fresh
// world; the rest is the engine's own order of calls within a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float frameStep = 1f / 60f;

        internal static List<GameObject> gameObjects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<ScriptableObject> assets = new List<ScriptableObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static List<KeyValuePair<int, AsyncOperation>> sceneQueue = new List<KeyValuePair<int, AsyncOperation>>();
        static double fixedTime;
        static bool atEndOfFrame;

        // One frame: Start for new components, the fixed steps with physics, Update, coroutines,
        // WaitForEndOfFrame, then destruction and scene loads.
        public static void Frame()
        {
            Time.BeginFrame(frameStep);
            Input.BeginFrame();
            RunStarts();

            fixedTime += Time.deltaTime;
            while (fixedTime >= Time.fixedDeltaTime - 1e-6)
            {
                fixedTime -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Send("FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                }
                finally
                {
                    Time.inFixedStep = false;
                }
            }

            // LateUpdate is never sent here; Unity calls it after Update each frame.
            Send("Update");
            RunCoroutines();
            atEndOfFrame = true;
            try
            {
                RunCoroutines();
            }
            finally
            {
                atEndOfFrame = false;
            }
            EndOfFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        // Destroys everything at once and clears time, input and the scene hooks; the preferences
        // held are dropped (a fresh store, or the host's file read again).
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.ToArray())
                Kill(go, false);
            foreach (ScriptableObject asset in assets)
                asset.destroyed = true;
            gameObjects.Clear();
            behaviours.Clear();
            assets.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            sceneQueue.Clear();
            fixedTime = 0;
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Physics.Clear();
            SceneManager.Reset();
            Random.InitState(0);
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb && !mb.started && mb.awoken && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        any = true;
                        mb.Call("Start", null);
                    }
                }
            }
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb && mb.started && mb.isActiveAndEnabled)
                    mb.Call(message, null);
            }
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                mb.Call("Awake", null);
            }
            if (mb && mb.enabled && mb.gameObject.activeInHierarchy)
                mb.Call("OnEnable", null);
        }

        // Called when go became active or inactive in the hierarchy; its children follow.
        internal static void OnHierarchyActive(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb)
                    continue;
                if (active)
                {
                    Activate(mb);
                }
                else
                {
                    StopCoroutines(mb);
                    if (mb.enabled && mb.awoken)
                        mb.Call("OnDisable", null);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                    OnHierarchyActive(child.gameObject, active);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == (object)owner)
                    c.done = true;
            }
            coroutines.RemoveAll(c => c.owner == (object)owner);
        }

        static void Step(Coroutine c)
        {
            if (!c.routine.MoveNext())
            {
                c.done = true;
                coroutines.Remove(c);
                return;
            }
            object y = c.routine.Current;
            c.wait = y;
            c.yieldFrame = Time.frameCount;
            c.yieldedAtEndOfFrame = atEndOfFrame;
            if (y is WaitForSeconds ws)
                c.waitUntil = Time.scaledTime + ws.seconds;
            else if (y is WaitForSecondsRealtime wr)
                c.waitUntil = Time.realTime + wr.seconds;
            else if (y is IEnumerator nested)
                c.wait = StartCoroutine(c.owner, nested);
        }

        static bool Ready(Coroutine c)
        {
            object y = c.wait;
            if (atEndOfFrame)
                return y is WaitForEndOfFrame && (c.yieldFrame < Time.frameCount || !c.yieldedAtEndOfFrame);
            if (y is WaitForEndOfFrame)
                return false;
            if (y is Coroutine nested)
                return nested == null || nested.done;
            if (y is AsyncOperation op)
                return op.isDone;
            if (c.yieldFrame >= Time.frameCount)
                return false;
            if (y is WaitForSeconds)
                return Time.scaledTime >= c.waitUntil - 1e-9;
            if (y is WaitForSecondsRealtime)
                return Time.realTime >= c.waitUntil - 1e-9;
            return true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.owner && Ready(c))
                    Step(c);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.scaledTime + t));
        }

        internal static void LoadScene(int buildIndex, AsyncOperation op)
        {
            sceneQueue.Add(new KeyValuePair<int, AsyncOperation>(buildIndex, op));
        }

        static void EndOfFrame()
        {
            foreach (var pair in destroyQueue.ToArray())
            {
                if (pair.Value <= Time.scaledTime + 1e-9)
                {
                    destroyQueue.Remove(pair);
                    Kill(pair.Key, true);
                }
            }
            while (sceneQueue.Count > 0)
            {
                var load = sceneQueue[0];
                sceneQueue.RemoveAt(0);
                foreach (GameObject go in gameObjects.ToArray())
                {
                    if (go && !go.transform.parent && !go.keep)
                        Kill(go, true);
                }
                SceneManager.OnLoaded(load.Key);
                if (load.Value != null)
                    load.Value.isDone = true;
            }
            gameObjects.RemoveAll(go => !go);
            behaviours.RemoveAll(mb => !mb);
        }

        /// <summary>
        /// OnDestroy is never sent here, unlike Unity, which calls it on each destroyed behaviour
        /// that had awoken.
        /// </summary>
        static void Kill(Object obj, bool notify)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                if (notify && go.activeInHierarchy)
                    OnHierarchyActive(go, false);
                foreach (Transform child in go.transform.children.ToArray())
                    Kill(child.gameObject, false);
                foreach (Component c in go.components)
                    Kill(c, false);
                if (go.transform.parent)
                    go.transform.parent.children.Remove(go.transform);
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (notify && mb.awoken && mb.isActiveAndEnabled)
                        mb.Call("OnDisable", null);
                    StopCoroutines(mb);
                }
                if (notify)
                    c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }
    }
}
