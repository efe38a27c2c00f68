using UnityEngine;

using DORDETEC;

/// <summary>
/// A bee hive. Releases its swarm at the hero when hit.
/// </summary>
public class Hive : MonoBehaviour {
    public Animator Animator;

    public HeadHive HeadHivePrefab;

    public Swarm SwarmPrefab;

    /// <summary>
    /// Audio played when this hive is hit.
    /// </summary>
    public SoundGenerator HitSound;

    /// <summary>
    /// Audio played when this hive is tramples.
    /// </summary>
    public SoundGenerator TrampleSound;

    public Renderer HiveTopHalfRenderer;

    public Renderer HiveBottomHalfRenderer;

    public float HitFadeDuration = 0.5f;

    public float HitFadeDelay;

    float? hitTime;

    public Swarm BeesPrefab;
    public Swarm Bees;

    public float TimeSinceHit {
        get {
            // Reads 0 until the hive is first hit.
            return hitTime != null ? Time.time - hitTime.Value : 0f;
        }
    }

    /// <summary>
    /// Notification raised when hive is hit.
    /// </summary>
    public void OnHit(Animal animal)
    {
        if (Animator != null) {
            Animator.Play("Hit");
        }

        HitSound.Play(transform.position);

        HeadHivePrefab.InstantiateOrExtend(animal);

        HiveBottomHalfRenderer.enabled = false;

        hitTime = Time.time;

        // The swarm is handed over once and the reference cleared, so a later hit cannot aggro it
        // again.
        if( Bees != null )
        {
            Bees.Aggro(animal);
            Bees = null;
        }
    }

    /// <summary>
    /// Notification raised when hive is tramples.
    /// </summary>
    public void OnTrample(Animal animal)
    {
        if (Animator != null) {
            Animator.Play("Smash");
        }

        TrampleSound.Play(transform.position);
    }

    /// <summary>
    /// Looks like a hit but attaches no hive and releases no bees.
    /// </summary>
    public void OnIgnored(Animal animal)
    {
        if (Animator != null) {
            Animator.Play("Hit");
        }

        HitSound.Play(transform.position);

        HiveBottomHalfRenderer.enabled = false;

        hitTime = Time.time;
    }

    /// <summary>
    /// Notification raised by pool manager when object instance 
    /// is re-used. Resets some variables.
    /// </summary>
    public void OnPoolObtain()
    {
        HiveBottomHalfRenderer.enabled = true;
        hitTime = null;
        HiveTopHalfRenderer.GetComponent<Renderer>().material.color = Color.white;
        Animator.Play("Idle");

        // A new swarm is spawned only when the old one was released to the animal.
        if( Bees == null )
        {
            Bees = ManagedPool.InstantiatePooled<Swarm>(BeesPrefab);
            Bees.transform.parent = transform;

            var anchor = transform.Find("Visuals/HiveAnchor");
            Bees.transform.position = anchor.position;
        }
    }

    public void Update()
    {
        if (hitTime == null) {
            return;
        }

        // The top half stays opaque for HitFadeDelay, then fades out over HitFadeDuration.
        var t = Mathf.Clamp01( (TimeSinceHit - HitFadeDelay) / HitFadeDuration );
        HiveTopHalfRenderer.GetComponent<Renderer>().material.color = Color.white.CloneAlpha(1f - t);
    }
}
