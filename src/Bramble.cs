/*
 * Switches among three child visuals (intact, stretching and broken) when the obstacle is hit,
 * trampled or ignored, and plays the matching animation and sound. Start and OnPoolObtain both
 * restore the intact visual, so a pooled bramble comes back unbroken.
 */
using UnityEngine;

public class Bramble : MonoBehaviour {
    public GameObject staticBramble;
    public GameObject stretchBramble;
    public GameObject breakBramble;
    public SoundGenerator HitSound;
    public SoundGenerator TrampleSound;

    public Thorns ThornsPrefab;

    void Start()
    {
        staticBramble.SetActive(true);
        stretchBramble.SetActive(false);
        breakBramble.SetActive(false);
    }

    void OnPoolObtain()
    {
        staticBramble.SetActive(true);
        stretchBramble.SetActive(false);
        breakBramble.SetActive(false);
    }

    public void OnHit(Animal animal)
    {
        staticBramble.SetActive(false);
        stretchBramble.SetActive(true);
        breakBramble.SetActive(false);
        // The stretch child is activated just above, before its Animator is told to play.
        stretchBramble.GetComponent<Animator>().Play("Stretch");
        HitSound.Play(transform.position);
        // Only a hit puts thorns on the animal's head; OnIgnored shows the same stretch and sound
        // without them.
        ThornsPrefab.InstantiateOrExtend(animal);
    }

    public void OnTrample(Animal animal)
    {
        staticBramble.SetActive(false);
        breakBramble.SetActive(true);
        stretchBramble.SetActive(false);
        breakBramble.GetComponent<Animator>().Play("Break");
        TrampleSound.Play(transform.position);
    }

    public void OnIgnored(Animal animal)
    {
        staticBramble.SetActive(false);
        stretchBramble.SetActive(true);
        breakBramble.SetActive(false);
        stretchBramble.GetComponent<Animator>().Play("Stretch");
        HitSound.Play(transform.position);
    }
}
