/*
 * When an Animal enters the trigger, this disables the collider, grants the animal a magnet and
 * destroys the pickup.
 */
using UnityEngine;

public class Magnet : MonoBehaviour {
    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null)
        {
            GetComponent<Collider>().enabled = false;

            animal.GrantMagnet();

            Destroy(gameObject);
        }
    }
}
