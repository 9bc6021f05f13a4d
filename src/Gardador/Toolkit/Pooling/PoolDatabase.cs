/*
 * Builds one object pool per valid database entry at load time and hands out pooled instances by
 * pool index, name or prefab. InitializeRuntime creates a shared container transform and an
 * ObjectPool for each entry. Each pool pre-instantiates its objects, disabled, under its own child
 * container. Pop takes an object from a pool's free queue and grows the pool by one when the queue
 * is empty; Push returns the object. Each object stores its pool index, so it can be pushed back
 * without a search. InitializeRuntime must finish before the static methods are used, since they
 * all read instance.objectPools.
 */
using Gardador.Toolkit.Data;
using Gardador.Toolkit.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gardador.Toolkit.Pooling
{

    
    /// <summary>
    /// Entries come from the Database base as data and size; at runtime InitializeRuntime turns
    /// them into ObjectPool instances in objectPools.
    /// </summary>
    [Serializable]
    public class PoolDatabase : Database<PoolDatabase, PoolDatabase.PoolInfo>
    {
        
        // Runtime settings
        [NonSerialized] public List<ObjectPool> objectPools;
        /// <summary>
        /// Set once InitializeRuntime has built every pool.
        /// </summary>
        bool isInitialized = false;
        /// <summary>
        /// Root transform for all pool containers, created in InitializeRuntime and kept across
        /// scene loads; ObjectPool.Create reads it through the singleton instance.
        /// </summary>
        Transform poolContainer;
        


        /// <summary>
        /// A prefab object that has a pooling mechanism. Basically you will use this to pre-instantiate all of the pooled 
        /// objects beforehand, during the load time, to save your framerate from getting dropped during the gameplay.
        /// </summary>
        [System.Serializable]
        public class PoolInfo : DatabaseEntry
        {
            /// <summary>
            /// GameObject that has the pooling mechanism atteached to it. (a poolable component)
            /// </summary>
            public Poolable[] prefab;
            /// <summary>
            /// How many objects are instantiated when initializing the game and creating this pool.
            /// </summary>
            public int initialSize = 32;
        }


        /// <summary>
        /// Runtime pool for one entry; Initialize must run before Pop or Push, since it creates the
        /// collections they use.
        /// </summary>
        public class ObjectPool
        {
            /// <summary>
            /// Per-pool container, created lazily on the first Create call.
            /// </summary>
            private GameObject parentObject;

            /// <summary>
            /// Name of this pool.
            /// </summary>
            public string name;

            /// <summary>
            /// Pooled prefab.
            /// </summary>
            public Poolable[] prefab;

            /// <summary>
            /// The initial size of this pooled prefab.
            /// </summary>
            public int initialSize;

            /// <summary>
            /// Index of this pool.
            /// </summary>
            public int index;


            // this will hold our freeObjects
            private Queue<Poolable> freeObjects;
            // keep track of what objects are active
            private HashSet<GameObject> activeObjects;
            // keep track of all objects for emergency pushes
            private List<Poolable> allObjects;

            
            internal void Initialize() {
                freeObjects = new Queue<Poolable>();
                activeObjects = new HashSet<GameObject>();
                allObjects = new List<Poolable>();
                // Pre-instantiates initialSize objects; with 0 only the container is made, and
                // objects appear on demand in Pop.
                Create(initialSize);
            }

            internal void PushAll()
            {
                // Walks allObjects rather than freeObjects, so every object this pool ever created
                // is checked, including ones handed out and not yet returned.
                for(int i = 0; i < allObjects.Count; i++) {
                    if(allObjects[i].isAlive) {
                        Push(allObjects[i]);
                    }
                }
            }

            public void Push(Poolable obj)
            {
                // The isAlive guard keeps an already pushed object from being queued twice, so a
                // second Push is ignored.
                if(obj.isAlive)
                {
                    freeObjects.Enqueue(obj);
                    obj.OnPush();
                    obj.isAlive = false;
                }
                    
            }

            public Poolable Pop()
            {
                // An empty queue grows the pool by one object instead of failing, so a pool can
                // grow past initialSize.
                if(freeObjects.Count <= 0) Create();

                Poolable obj = freeObjects.Dequeue();
                // isAlive is set before the callbacks because Poolable's late-pop event and
                // binding loop only run while the object is alive.
                obj.isAlive = true;
                // Runs the late-pop event now if the object is active, or defers it to OnEnable
                // while it is still inactive; the static Pop activates it afterwards.
                obj.Internal_OnPop();
                obj.OnPop();
                


                return obj;
            }

            internal void Create(int count = 1) {
                Debug.Log("Creating " + count + " new " + name);
                // The container is parented under the database's poolContainer, so
                // InitializeRuntime must have created that first.
                if(!parentObject) {
                    parentObject = new GameObject(name + " object container");

                    parentObject.transform.parent = Database<PoolDatabase, PoolInfo>.instance.poolContainer;
                }

                for (int i = 0; i < count; i++)
                {
                    // With several prefab variants, each new object picks one at random;
                    // Random.Range with int arguments excludes the upper bound, so the pick runs
                    // from 0 to Length-1.
                    int objType = prefab.Length == 1 ? 0 : UnityEngine.Random.Range(0, prefab.Length);

                    var obj = GameObject.Instantiate(prefab[objType]);
                    obj.transform.parent = parentObject.transform;

                    // Recorded so Poolable.OnPush can reparent the object back here when it is
                    // returned.
                    obj.parentObject = parentObject.transform;

                    Poolable poolObj = obj.GetComponent<Poolable>();
                    // The stored pool index is what the static Push uses to find this pool again.
                    poolObj.SetOwner(index);

                    // New objects start inactive and in the free queue, with OnPush run as for a
                    // returned object.
                    obj.gameObject.SetActive(false);

                    freeObjects.Enqueue(poolObj);
                    allObjects.Add(poolObj);
                    poolObj.isAlive = false;
                    poolObj.OnPush();
                }

            }
        }

        /// <summary>
        /// Returns all active objects to their pools.
        /// </summary>
        public static void CleanUp() {
            for(int i = 0; i < instance.objectPools.Count; i++) {
                instance.objectPools[i].PushAll();
            }
        }

        /// <summary>
        /// Finds the first pool whose prefab list holds this exact prefab object, so a prefab
        /// listed in several pools resolves to the lowest index. An unknown prefab logs an error
        /// and returns null.
        /// </summary>
        public static Poolable Pop(GameObject prefab, bool autoActivate = true) {
            for(int i = 0; i < instance.objectPools.Count; i++) {
                for(int k = 0; k < instance.objectPools[i].prefab.Length; k++) {
                    if(instance.objectPools[i].prefab[k].gameObject == prefab) {
                        return Pop(i, autoActivate);


                    }
                }
            }
            

            Debug.LogError("Pool based on prefab " + prefab.name + " not found!");
            return null;
        }

        /// <summary>
        /// Unlike the prefab lookup, an unknown name throws instead of returning null; the name
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        public static Poolable Pop(string name, bool autoActivate = true) {
            for(int i = 0; i < instance.objectPools.Count; i++) {
                if(instance.objectPools[i].name.Equals(name)) {
                    return Pop(i, autoActivate);
                }
            }

            throw new InvalidOperationException("No such pool: " + name);
        }

        public static Poolable Pop(int index, bool autoActivate = true)
        {
            // Valid indices run from 0 to objectPools.Count-1.
            if (index < 0 || index > instance.objectPools.Count-1)
            {
                Debug.LogError("Pooling error: pool index out of range: " + index);
            }

            Poolable pooledEntity = instance.objectPools[index].Pop();
            // With autoActivate the object is switched on here, which triggers Poolable.OnEnable
            // and any deferred late-pop work; pass false to place or set up the object before
            // activating it.
            if(autoActivate && !pooledEntity.gameObject.activeSelf)
                pooledEntity.gameObject.SetActive(true);

            return pooledEntity;
        }

        public static void Push(Poolable obj) {
            
            // Relies on the object's poolIndex matching its pool's position in objectPools.
            instance.objectPools[obj.poolIndex].Push(obj);
        }

        /// <summary>
        /// Same first-match search as Pop(GameObject), but returns the pool index, or -1 after
        /// logging.
        /// </summary>
        public static int GetObjectIndex(GameObject prefab) {
            for(int i = 0; i < instance.objectPools.Count; i++) {
                for(int k = 0; k < instance.objectPools[i].prefab.Length; k++) {
                    if(instance.objectPools[i].prefab[k].gameObject == prefab) {
                        return i;
                    }
                }
            }
            
            Debug.LogError("Couldn't find prefab: " + prefab.name + " from the object pool");
            return -1;
        }

        /// <summary>
        /// An unknown name returns -1, as an unknown prefab does.
        /// </summary>
        public static int GetObjectIndexByName(string name) {
            for(int i = 0; i < instance.objectPools.Count; i++) {
                if(instance.objectPools[i].name.Equals(name)) {
                    return i;
                }
            }

            Debug.LogError("No such pool: " + name);
            return -1;
        }


    
        /// <summary>
        /// Adds a pool for a single prefab at runtime. Its index is the list count before the add,
        /// so it equals its position; with 3 pools it becomes index 3. The pool is listed before
        /// Initialize fills it, and the returned index is meant for Pop(int).
        /// </summary>
        public static int InsertRuntime(Poolable obj, int initialSize) {
            ObjectPool pool = new ObjectPool();
            pool.name = obj.name + "_runtimepool";
            pool.initialSize = initialSize;
            pool.prefab = new Poolable[]{obj};
            pool.index = instance.objectPools.Count;
            instance.objectPools.Add(pool);
            pool.Initialize();
            return pool.index;
        }



        /// <summary>
        /// Walks the serialized entries, skips null entries and entries without a prefab, and
        /// builds an ObjectPool for each remaining entry.
        /// </summary>
        public override IEnumerator InitializeRuntime(CoroutineFrameSkip frameskip)
        {
            poolContainer = new GameObject("Pool container").transform;
            DontDestroyOnLoad(poolContainer.gameObject);
            List<ObjectPool> pools = new List<ObjectPool>();
            // Counts only built pools, so indices stay contiguous: entries valid, null and valid
            // become pools 0 and 1.
            int poolIndex = 0;
            Debug.Log("Initializing " + size + " pools..");
            for (int i = 0; i < size; i++)
            {
                // When frameskip is set, waits for the end of the frame before each entry, which
                // spreads instantiation over several frames.
                if (frameskip)
                {
                    yield return new WaitForEndOfFrame();
                }
                

                Debug.Log("Initializing pool: " + (data[i] != null ? data[i].name : null));
                if(data[i] == null || data[i].prefab == null || data[i].prefab.Length == 0) {
                    continue;
                }

                
                ObjectPool objectPool = new ObjectPool();
                objectPool.name = data[i].name;
                objectPool.index = poolIndex;
                objectPool.prefab = data[i].prefab;
                objectPool.initialSize = data[i].initialSize;
                objectPool.Initialize();
                poolIndex++;
                pools.Add(objectPool);
            }

            // The pool list is published only after the loop ends, so the static methods never see
            // a partial list.
            objectPools = pools;
            isInitialized = true;
        }
    }
}
