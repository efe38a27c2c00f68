using UnityEngine;

/// <summary>
/// Represents a single unit of fruit collection (boost & increment) by the hero.
/// </summary>
public class Fruit : MonoBehaviour {
    /// <summary>
    /// Represents a group of fruit that make up one "combo" count.
    /// </summary>
    public class ComboGroup {
        /// <summary>
        /// Shared by every fruit in a group; it is counted down as each fruit is picked up.
        /// </summary>
        public int Counter;
    }

    /// <summary>
    /// Represents a probability-weighted option for this fruits visual model representation.
    /// </summary>
    [System.Serializable]
    public class Option {
        public Mesh Mesh;
        public Color FruitColor;
    }

    public ComboGroup Group;

    public Color FruitColor = Color.white;

    public int FruitGranted = 1;

    public int BoostGranted = 1;

    public Option[] Options;

    /// <summary>
    /// Notification from Unity that the collider has hit (enter) another object
    /// </summary>
    protected void OnTriggerEnter(Collider other)
    {
        var animal = other.GetComponent<Animal>();
        if (animal != null)
        {
            OnAnimalHit(animal);
        }
    }

    public void OnAnimalHit(Animal animal)
    {
        // Disabled first, so a fruit that is also collected directly by a cage cannot be picked up
        // a second time.
        GetComponent<Collider>().enabled = false;

        bool spawnChain = false;
        if (Group != null)
        {
            // Only the last fruit of the group reaches zero and tells the animal to spawn the
            // chain. Fruit without a group never does.
            if (--Group.Counter == 0)
            {
                spawnChain = true;
            }
        }

        animal.PickupFruit(this, spawnChain);
    }

    /// <summary>
    /// Handler for pool resuse lifecycle event: "Called when a pooled 
    /// instance of this object is "instantiated" (re-used)
    /// </summary>
    public void OnPoolObtain()
    {
        GetComponent<Collider>().enabled = true;

        // Values changed by a cage reward return to the default of one when the fruit is reused.
        FruitGranted = 1;
        BoostGranted = 1;
    }
}
