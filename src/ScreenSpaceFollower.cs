/*
 * Each frame, places this object at the main camera's viewport point (ScreenX, ScreenY, range 0 to
 * 1) at Distance depth, then adds a world-space Offset.
 */
using UnityEngine;

public class ScreenSpaceFollower : MonoBehaviour
{
    public float ScreenX;
    public float ScreenY;
    public float Distance;
    public Vector3 Offset;

    protected void Update()
    {
        Camera cam = Camera.main;
        transform.position = cam.ViewportToWorldPoint(new Vector3(ScreenX, ScreenY, Distance)) + Offset;
    }
}
