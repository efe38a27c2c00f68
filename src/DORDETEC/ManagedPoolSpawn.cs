using UnityEngine;

namespace DORDETEC
{
    /// <summary>
    /// Tag that adds data for object when spawned ManagedPool.
    /// </summary>
    public class ManagedPoolSpawn : MonoBehaviour
    {
        /// <summary>
        /// Prefab this instance came from. When it is null, Release destroys the object instead of
        /// pooling it.
        /// </summary>
        public GameObject Prefab;
    }
}
