/*
 * Spins the object about its parent-space Z axis at Rate degrees per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
    public float Rate;

    public void Update()
    {
        transform.localRotation = Quaternion.AngleAxis(Rate * Time.deltaTime, Vector3.forward) * transform.localRotation;
    }
}
