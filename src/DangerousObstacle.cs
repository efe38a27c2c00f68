using UnityEngine;

/// <summary>
/// Describes any part of a level that the hero can jump into.
///
/// Extends MonoBehaviour.
/// </summary>
[RequireComponent(typeof(Obstacle))]
public class DangerousObstacle : MonoBehaviour {
    /// <summary>
    /// Identifier for the type of object (usually the name of the Unity prefab)
    /// </summary>
    public string Identifier;

    /// <summary>
    /// Handler for Trigger collision.
    ///
    /// Notifies the obstacle GameObject on the obstacle "collider" with the type
    /// of interaction was performed.
    /// </summary>
    protected void OnTriggerEnter(Collider other)
    {
        // We're only interested in animals
        var animal = other.GetComponent<Animal>();
        if (animal != null) {
            // The animal decides the response first; the collider is then disabled so the obstacle
            // reacts only once.
            var result = animal.HitObstacle(this);
            GetComponent<Collider>().enabled = false;

            // Unknown responses fall through to a normal hit.
            switch (result) {
                case Animal.HitResponses.Destroy:
                    SendMessage("OnTrample", animal);
                    break;
                case Animal.HitResponses.Ignore:
                    SendMessage("OnIgnored", animal);
                    break;
                case Animal.HitResponses.TakeDamage:
                default:
                    SendMessage("OnHit", animal);
                    break;
            }

            // If it was a bramble or inflatable you jump on,
            // then you can't jump over it either
            var jumpOverDetector = GetComponentInChildren<JumpOverDetector>();
            if (jumpOverDetector != null) {
                jumpOverDetector.enabled = false;
            }
        }
    }

    /// <summary>
    /// Handler for "pool resue" lifecycle event: Called when a pooled 
    /// instance of this object is "instantiated" (re-used).
    /// </summary>
    public void OnPoolObtain()
    {
        // Reuse turns the collider and jump-over detection back on, undoing what a previous
        // contact turned off.
        GetComponent<Collider>().enabled = true;

        var jumpOverDetector = GetComponentInChildren<JumpOverDetector>();
        if (jumpOverDetector != null) {
            jumpOverDetector.enabled = true;
        }
    }
}
