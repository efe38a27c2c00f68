/*
 * A target that responds only to the first Animal entering its trigger. It marks itself consumed,
 * adds one to the TargetsHit run stat, plays its sound and starts a coroutine that turns it about
 * Y from its starting rotation.
 */
using UnityEngine;
using System.Collections;

public class Objective : MonoBehaviour {
    public bool IsConsumed;
    public float AnimationRate;
    public SoundGenerator PickupSound;
    private Quaternion startRotation;

    void Start()
    {
        startRotation = transform.localRotation;
    }

    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null && !IsConsumed) {
            GetComponent<Collider>().enabled = false;
            StartCoroutine(AnimateVisuals());
            IsConsumed = true;
            animal.RunStats.Increment("TargetsHit", 1);
            PickupSound.Play();
        }
    }

    System.Collections.IEnumerator AnimateVisuals()
    {
        var timer = 0f;

        while (timer < 1f) {
            // AnimationRate scales progress, so a rate of 2 finishes in about half a second; the
            // loop stops once timer reaches 1.
            timer += Time.deltaTime * AnimationRate;
            transform.localRotation = Quaternion.EulerRotation(0f, Easing.BubbleEase(0f, Mathf.PI, 1, 3f, timer), 0f) * startRotation;

            yield return null;
        }
    }
}
