/*
 * When an Animal enters the trigger, this disables the collider, grants the animal a mega boost
 * lasting Duration and destroys the pickup.
 */
using UnityEngine;

public class MegaBoost : MonoBehaviour {
    public float Duration;

    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null) {
            GetComponent<Collider>().enabled = false;

            animal.GrantMegaBoost(Duration);

            Destroy(gameObject);
        }
    }
}
