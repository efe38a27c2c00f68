using UnityEngine;

/// <summary>
/// A camera pose that a menu refers to; its transform holds the position and rotation.
/// </summary>
public class BaseCamera : MonoBehaviour
{
}
