using System;
using System.Collections.Generic;
using UnityEngine;

namespace DORDETEC
{
    /// <summary>
    /// Pool for managed objects, used to manage temporary instantiated objects.
    /// </summary>
    public class ManagedPool : Singleton<ManagedPool>, ISerializationCallbackReceiver
    {
        [Serializable]
        public class PoolPrefill
        {
            public GameObject Prefab;
            public int TargetCount;
        }

        [Serializable]
        public class Pool
        {
            public string Identifier;
            public int RecycleCount;
            public GameObject Prefab;
            public Stack<GameObject> Objects = new Stack<GameObject>();
        }

        public PoolPrefill[] PoolPrefills;
        public List<Pool> Pools;

        public int PoolHits;
        public int PoolMisses;

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Pools is the serialized list; this rebuilds the prefab lookup after load. A prefab
            // listed twice keeps its first pool, and the later duplicates are left out of the
            // lookup.
            for (int index = 0; index < Pools.Count; index++)
            {
                var pool = Pools[index];
                if (poolsByPrefab.ContainsKey(pool.Prefab))
                    continue;

                poolsByPrefab.Add(pool.Prefab, pool);
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }

        protected void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Returns the pool for the prefab and creates and registers one on first use, so obtaining
        /// and releasing never fail for an unseen prefab.
        /// </summary>
        private Pool RequirePool(GameObject prefab)
        {
            Pool pool = null;
            if (!poolsByPrefab.TryGetValue(prefab, out pool))
            {
                pool = new Pool() { Identifier = prefab.name, Prefab = prefab };
                poolsByPrefab.Add(prefab, pool);
                Pools.Add(pool);
            }
            return pool;
        }

        private GameObject CreateFromPrefab(GameObject prefab)
        {
            // Every instance made here carries a ManagedPoolSpawn that points back at its prefab.
            // Release uses it to find the right pool.
            var instance = UnityEngine.Object.Instantiate(prefab);
            var spawn = instance.GetComponent<ManagedPoolSpawn>();
            if (spawn == null)
                spawn = instance.AddComponent<ManagedPoolSpawn>();

            spawn.Prefab = prefab;
            return instance;
        }

        /// <summary>
        /// Obtains an instance from the specified prefab.
        /// </summary>
        /// <param name="prefab">Prefab</param>
        /// <returns>Object</returns>
        public GameObject Obtain(GameObject prefab)
        {
            if (prefab == null)
                throw new ArgumentException("Cannot obtain from null prefab", "prefab");

            Pool pool = RequirePool(prefab);
            GameObject instance = null;
            // Entries on the stack can be destroyed Unity objects that compare equal to null. Such
            // entries are thrown away and the loop tries again until it pops a live one or builds
            // a new one.
            while (instance == null)
            {
                if (pool.Objects.Count == 0)
                {
                    instance = CreateFromPrefab(prefab);
                    // A miss means a fresh instance was built. A hit means a pooled one was
                    // reused.
                    PoolMisses++;
                }
                else
                {
                    instance = pool.Objects.Pop();
                    if (instance == null)
                        continue;

                    pool.RecycleCount++;
                    PoolHits++;

                    // Only reused instances get OnPoolReused. Every instance, fresh or reused,
                    // gets OnPoolObtain below.
                    instance.SendMessage("OnPoolReused", SendMessageOptions.DontRequireReceiver);
                }
            }

            // Handed-out objects are moved out from under the pool to the pool's own parent, so
            // they are no longer grouped with pooled objects.
            instance.transform.parent = transform.parent;
            instance.SetActive(true);
            instance.SendMessage("OnPoolObtain", SendMessageOptions.DontRequireReceiver);

            return instance;
        }

        /// <summary>
        /// Returns an instance to the pool, later to be reused by Obtain.
        /// </summary>
        /// <param name="gameObject">Object</param>
        public void Release(GameObject gameObject)
        {
            if (gameObject == null)
                throw new ArgumentException("Cannot destroy null game object", "gameObject");

            var spawn = gameObject.GetComponent<ManagedPoolSpawn>();
            // Objects not made by the pool, or marked unusable, are really destroyed instead of
            // being pooled.
            if (spawn == null || spawn.Prefab == null)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }

            Pool pool = RequirePool(spawn.Prefab);
            // Nothing here stops the same object from being pushed twice. A double release would
            // let Obtain hand it out twice.
            pool.Objects.Push(gameObject);

            gameObject.transform.parent = transform;

            // OnPoolRelease is sent while the object is still active, so receivers can clean up
            // before it is disabled.
            gameObject.SendMessage("OnPoolRelease", SendMessageOptions.DontRequireReceiver);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Marks an object as unusable for pooling (eg adding the object to a list which you later Clear()).
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        public void MarkUnusable(GameObject gameObject)
        {
            // Clearing Prefab and removing the tag makes a later Release destroy the object
            // instead of pooling it.
            ManagedPoolSpawn poolSpawn = gameObject.GetComponent<ManagedPoolSpawn>();
            if (poolSpawn != null)
            {
                poolSpawn.Prefab = null;
                UnityEngine.Object.Destroy(poolSpawn);
            }
        }

        /// <summary>
        /// Tops each configured pool up to TargetCount inactive instances. Pools that already hold
        /// that many are left as they are.
        /// </summary>
        public void Prefill()
        {
            for (int index = 0; index < PoolPrefills.Length; index++)
            {
                var prefill = PoolPrefills[index];
                var pool = RequirePool(prefill.Prefab);

                // With TargetCount 5 and 2 already pooled, 3 instances are created.
                while (prefill.TargetCount > pool.Objects.Count)
                {
                    GameObject instance = CreateFromPrefab(prefill.Prefab);
                    instance.transform.parent = transform;
                    instance.SetActive(false);

                    pool.Objects.Push(instance);
                    instance.SendMessage("OnPoolPrefill", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        private Dictionary<GameObject, Pool> poolsByPrefab = new Dictionary<GameObject, Pool>();

        /// <summary>
        /// Instantiate pooled instance of the specified object.
        /// Acts exactly the same as UnityEngine.Object.Instantiate, except
        /// using the pool instead of directly instantiating the object.
        /// </summary>
        /// <param name="prefab">Prefab</param>
        /// <returns>Object</returns>
        public static UnityEngine.Object InstantiatePooled(UnityEngine.Object prefab)
        {
            if (prefab == null)
                throw new ArgumentNullException("prefab");

            var prefabGameObject = prefab as GameObject;
            var prefabComponent = prefab as Component;
            if (prefabGameObject != null)
            {
                return Singleton<ManagedPool>.Instance.Obtain(prefabGameObject);
            }
            else if (prefabComponent != null)
            {
                var instance = Singleton<ManagedPool>.Instance.Obtain(prefabComponent.gameObject);
                // The component is looked up by the prefab component's runtime type, so the first
                // component of that type on the instance is returned.
                return instance.GetComponent(prefabComponent.GetType());
            }
            else
            {
                throw new ArgumentException("Expected GameObject, or Component", "prefab");
            }
        }

        /// <summary>
        /// Instantiate pooled instance of the specified object.
        /// Acts exactly the same as UnityEngine.Object.Instantiate, except
        /// using the pool instead of directly instantiating the object.
        /// </summary>
        /// <param name="prefab">Prefab</param>
        /// <param name="position">Position</param>
        /// <param name="rotation">Rotation</param>
        /// <returns>Object</returns>
        public static UnityEngine.Object InstantiatePooled(UnityEngine.Object prefab, Vector3 position, Quaternion rotation)
        {
            var instance = InstantiatePooled(prefab);

            var instanceObject = instance as GameObject;
            var instanceComponent = instance as Component;

            Transform instanceComponentTransform = null;
            if (instanceObject != null)
            {
                instanceComponentTransform = instanceObject.transform;
            }
            else if (instanceComponent != null)
            {
                instanceComponentTransform = instanceComponent.transform;
            }

            if (instanceComponentTransform != null)
            {
                instanceComponentTransform.position = position;
                instanceComponentTransform.rotation = rotation;
            }

            return instance;
        }

        /// <summary>
        /// Instantiate pooled instance of the specified object.
        /// Acts exactly the same as UnityEngine.Object.Instantiate, except
        /// using the pool instead of directly instantiating the object.
        /// </summary>
        /// <param name="prefab">Prefab</param>
        /// <returns>Object</returns>
        public static ComponentTy InstantiatePooled<ComponentTy>(ComponentTy prefab) where ComponentTy : Component
        {
            return (ComponentTy)InstantiatePooled((UnityEngine.Object)prefab);
        }

        /// <summary>
        /// Instantiate pooled instance of the specified object.
        /// Acts exactly the same as UnityEngine.Object.Instantiate, except
        /// using the pool instead of directly instantiating the object.
        /// </summary>
        /// <param name="prefab">Prefab</param>
        /// <param name="position">Position</param>
        /// <param name="rotation">Rotation</param>
        /// <returns>Object</returns>
        public static ComponentTy InstantiatePooled<ComponentTy>(ComponentTy prefab, Vector3 position, Quaternion rotation) where ComponentTy : Component
        {
            return (ComponentTy)InstantiatePooled((UnityEngine.Object)prefab, position, rotation);
        }

        /// <summary>
        /// Only GameObjects can be released. Passing a component throws.
        /// </summary>
        public static void Destroy(UnityEngine.Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject == null)
                throw new ArgumentException("Expected non-null GameObject", "obj");

            Singleton<ManagedPool>.Instance.Release(gameObject);
        }

        public static void DestroyImmediate(UnityEngine.Object any)
        {
            throw new NotImplementedException("Destroy immediate is not implemented for pooling");
        }
    }
}
