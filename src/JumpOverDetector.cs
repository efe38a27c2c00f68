using UnityEngine;

/// <summary>
/// Detects when an animal jumps over an obstacle (and awards the animal the corresponding achievemnet)
/// </summary>
public class JumpOverDetector : MonoBehaviour {

    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null) {
            // Disabled so the achievement check runs only once per obstacle; DangerousObstacle
            // disables this detector after a contact.
            GetComponent<Collider>().enabled = false;

            var achievement = animal.Features.Archetype.JumpOverHiveAchievement;
            if( !string.IsNullOrEmpty(achievement) ) {
                Social.UnlockAchievement(achievement);
            }
        }
    }
}
