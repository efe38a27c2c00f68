/*
 * When an Animal enters the trigger, this disables its own collider so it counts only once, adds
 * one to the animal's bubble counter and destroys the pickup.
 */
using UnityEngine;

public class BubblePickup : MonoBehaviour {
    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null) {
            GetComponent<Collider>().enabled = false;

            animal.SetBubbleCounter(animal.BubbleCounter + 1);

            Destroy(gameObject);
        }
    }
}
