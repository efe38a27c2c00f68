/*
 * Handles head attachments. InstantiateOrExtend is called on the prefab: it asks the subclass for
 * the animal's current instance and either extends that instance's Timer or has the subclass
 * create and store a copy on the root bone, using the prefab's local transform. Each frame the
 * instance counts Timer down and shrinks to zero over the last ScaleOutTime seconds. When Timer
 * reaches zero, it detaches its particle systems so they can fade out, then destroys itself.
 */
using UnityEngine;

/// <summary>
/// For head-attachment inconveniences like bees and spikes.
/// </summary>
public abstract class HeadObject : MonoBehaviour
{
    public float LifeTime;
    public float Timer;

    public float ScaleOutTime;

    Vector3 initialScale;

    protected abstract HeadObject GetExisting(Animal animal);
    protected abstract HeadObject AttachNew(Animal animal);

    public void InstantiateOrExtend(Animal animal)
    {
        var existing = GetExisting(animal);
        if( existing != null ) {
            // Reset timers
            existing.Timer = Mathf.Max(LifeTime, existing.Timer);
        }
        else {
            existing = AttachNew(animal);
            existing.Timer = LifeTime;
            existing.transform.parent = animal.Visuals.RootBone;
            existing.transform.localPosition = transform.localPosition;
            existing.transform.localRotation = transform.localRotation;
            existing.transform.localScale = transform.localScale;
        }
    }

    protected void Start()
    {
        initialScale = transform.localScale;
    }

    protected void Update()
    {
        Timer -= Time.deltaTime;

        if (Timer <= 0f) {
            End();
        }

        // Scale stays at 1 until Timer drops below ScaleOutTime; with ScaleOutTime 1 and Timer
        // 0.25, the object is at a quarter of its size.
        var scale = Mathf.Clamp(Timer, 0f, ScaleOutTime) / ScaleOutTime;
        transform.localScale = initialScale * scale;
    }

    public void End()
    {
        foreach( var particles in GetComponentsInChildren<ParticleSystem>() ) {
            // Unparenting lets the stopped particles keep showing after this object is destroyed
            // below, until their own delayed destroy.
            particles.transform.parent = transform.parent;
            particles.Stop();
            Destroy(particles.gameObject, particles.startLifetime);
        }

        Destroy(gameObject);
    }
}
