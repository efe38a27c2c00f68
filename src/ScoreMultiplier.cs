/*
 * When an Animal enters the trigger, this disables the collider, grants the animal a score
 * multiplier and destroys the pickup.
 */
using UnityEngine;

public class ScoreMultiplier : MonoBehaviour {
    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null)
        {
            GetComponent<Collider>().enabled = false;

            animal.GrantScoreMultiplier();

            Destroy(gameObject);
        }
    }
}
