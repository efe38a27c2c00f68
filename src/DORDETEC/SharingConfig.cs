/*
 * Holds the Facebook app id and Twitter related handles used for sharing.
 */
using UnityEngine;

namespace DORDETEC
{
    [AddComponentMenu("")]
    public class SharingConfig : MonoBehaviour
    {
        public string FacebookAppId;
        public string[] TwitterRelatedHandles;
    }
}
