using System;
using UnityEngine;

using DORDETEC;

/// <summary>
/// Cage contains and protects the animal in the level.  Its main job is to 
/// collect any follower animals that jump on it.
/// </summary>
public class Cage : MonoBehaviour {
    /// <summary>
    /// A parent for the random cage character visuals.
    /// </summary>
    public Transform AnimalVisualsParent;

    /// <summary>
    /// A list of possible character visuals.
    /// </summary>
    public AnimalVisuals[] AnimalVisualsPrefabs;

    /// <summary>
    /// The currently active visuals.
    /// </summary>
    public AnimalVisuals AnimalVisuals;

    /// <summary>
    /// The cage's animation controller.
    /// </summary>
    public Animation CageAnimation;

    /// <summary>
    /// A list of fruits that the cage dispenses.
    /// </summary>
    public Fruit[] FruitPrefabs;

    /// <summary>
    /// The prefab for following animals.
    /// </summary>
    public FollowerAnimal FollowerPrefab;

    /// <summary>
    /// Sound played when the hero hits this obstacle.
    /// </summary>
    public SoundGenerator HitSound;

    /// <summary>
    /// Sound played when the hero tramples this obstacle.
    /// </summary>
    public SoundGenerator TrampleSound;

    /// <summary>
    /// Initialization
    /// </summary>
    protected void Start()
    {
        SelectRandomAnimalVisuals();
    }

    /// <summary>
    /// Choose a random animal icon to show in the cage.
    /// </summary>
    void SelectRandomAnimalVisuals()
    {
        if (AnimalVisuals != null)
        {
            Destroy(AnimalVisuals.gameObject);
            AnimalVisuals = null;
        }

        // Range with an int maximum excludes the maximum, so every prefab index is reachable; an
        // empty prefab array throws here.
        AnimalVisuals = Instantiate<AnimalVisuals>(AnimalVisualsPrefabs[UnityEngine.Random.Range(0, AnimalVisualsPrefabs.Length)]);
        AnimalVisuals.transform.parent = AnimalVisualsParent;
        AnimalVisuals.transform.localPosition = Vector3.zero;
        AnimalVisuals.transform.localRotation = Quaternion.identity;
        // Speed zero freezes the caged animal's animation.
        AnimalVisuals.Animator.speed = 0f;
    }

    /// <summary>
    /// Handler for the "hit" interaction.
    /// </summary>
    protected void OnHit(Animal animal)
    {
        CageAnimation.Play("cageHit");

        // The delay lets the hit animation play; marking the object unusable keeps the pool from
        // handing it out again before it is destroyed.
        Destroy(gameObject, 2f);
        ManagedPool.Instance.MarkUnusable(gameObject);

        HitSound.Play();
    }

    /// <summary>
    /// Handler for the "trample" interaction.
    /// </summary>
    protected void OnTrample(Animal animal)
    {
        CageAnimation.Play("cageDashed");

        Destroy(gameObject, 2f);
        ManagedPool.Instance.MarkUnusable(gameObject);

        TrampleSound.Play();

        animal.NotifyRescue();

        // The fruit reward is split into at most six pieces whose sizes add up to the exact total.
        // For example, 10 fruit become pieces 1, 2, 2, 1, 2, 2. A total of zero or less spawns no
        // fruit.
        var totalBoost = Mathf.Min(animal.Features.FruitFromAnimals, 6);

        for (int i = 0; i < totalBoost; i++)
        {
            var fruitStart = i * (animal.Features.FruitFromAnimals) / totalBoost;
            var fruitEnd = (i + 1) * (animal.Features.FruitFromAnimals) / totalBoost;

            var prefab = FruitPrefabs[UnityEngine.Random.Range(0, FruitPrefabs.Length)];
            var fruit = ManagedPool.InstantiatePooled<Fruit>(prefab);
            fruit.transform.position = AnimalVisualsParent.transform.position;
            // Each piece grants one boost, so the boost count equals the number of pieces.
            fruit.BoostGranted = 1;
            fruit.FruitGranted = fruitEnd - fruitStart;
            fruit.transform.parent = transform.parent;
            // Fruit is collected at once instead of waiting for a trigger contact.
            fruit.OnAnimalHit(animal);
        }

        var follower = Instantiate<FollowerAnimal>(
            FollowerPrefab,
            AnimalVisualsParent.transform.position,
            Quaternion.identity);

        // The follower copies the caged visuals, so they are destroyed only afterwards.
        follower.CreateVisuals(AnimalVisuals);
        follower.transform.parent = animal.transform.parent;
        animal.AddFollower(follower.GetComponent<Follower>());

        if (AnimalVisuals != null)
        {
            Destroy(AnimalVisuals.gameObject);
            AnimalVisuals = null;
        }
    }

    /// <summary>
    /// Handler for the "ignore" interaction.
    /// </summary>
    protected void OnIgnored(Animal animal)
    {
        // Ignoring the cage breaks it like a hit, but no follower is freed.
        OnHit(animal);
    }

    /// <summary>
    /// Handler for "pool resue" lifecycle event: Called when a pooled 
    /// instance of this object is "instantiated" (re-used).
    /// </summary>
    public void OnPoolReused()
    {
        SelectRandomAnimalVisuals();
    }
}
