/*
 * A pooled bee swarm. On Start and on each pool reuse, it shows a random subset of up to
 * ActiveBees of its bee transforms and resets its animator to idle. Aggro sets a target animal,
 * moves the swarm under the target's parent, sets IsAngry, starts Timer and plays buzz audio.
 * Update then chases the target at MoveSpeed, and when Timer runs out it plays the death state and
 * returns the swarm to the pool half a second later. Pool release cancels that pending return and
 * clears the target.
 */
using UnityEngine;

using DORDETEC;

public class Swarm : MonoBehaviour
{
    public Animator Animator;

    public Transform[] Bees;
    public int ActiveBees;

    public Animal Target;
    public bool IsDead;
    public float LifeTime;
    public float Timer;

    public float MoveSpeed;

    public SoundGenerator BuzzSound;
    public AudioSource BuzzSource;

    protected void OnPoolObtain()
    {
        Animator.Play("Idle");
        Animator.SetBool("IsAngry", false);
        Animator.SetBool("IsDead", false);
        IsDead = false;
        BuzzSource.Stop();
        RandomizeBees();
    }

    protected void OnPoolRelease()
    {
        // Cancels a pending DestroyMe so the released swarm is not handed back to the pool a
        // second time.
        CancelInvoke();
        Target = null;
    }

    public void Aggro(Animal target)
    {
        Target = target;
        // Detaches the swarm from its previous parent, such as the hive, so it no longer moves
        // with it.
        transform.parent = target.transform.parent;
        Animator.SetBool("IsAngry", true);
        Timer = LifeTime;

        AudioClip clip;
        float pitch;

        // Audio starts only when the generator returns a clip; the pitch comes from the same call.
        if (BuzzSound.GetClip(out clip, out pitch) && clip != null)
        {
            BuzzSource.clip = clip;
            BuzzSource.pitch = pitch;
            BuzzSource.Play();
        }
    }

    protected void Start()
    {
        RandomizeBees();
    }

    void RandomizeBees()
    {
        var enabledBees = new System.Collections.Generic.List<Transform>();
        var disabledBees = new System.Collections.Generic.List<Transform>(Bees);

        // Picks without repeats; if ActiveBees exceeds Bees.Length every bee is shown, and zero or
        // less shows none.
        for( int i = 0; i < ActiveBees && disabledBees.Count > 0; ++i )
        {
            var index = UnityEngine.Random.Range(0, disabledBees.Count);

            enabledBees.Add(disabledBees[index]);
            disabledBees.RemoveAt(index);
        }

        for( int i = 0; i < enabledBees.Count; ++i )
        {
            enabledBees[i].gameObject.SetActive(true);

        }
        for( int i = 0; i < disabledBees.Count; ++i )
        {
            disabledBees[i].gameObject.SetActive(false);
        }
    }

    protected void Update()
    {
        if( Target != null )
        {
            transform.position = Vector3.MoveTowards(transform.position, Target.transform.position, MoveSpeed * Time.deltaTime);

            Timer -= Time.deltaTime;
            // IsDead keeps StartDeath from scheduling another DestroyMe while the death animation
            // plays.
            if(!IsDead && Timer <= 0f)
            {
                StartDeath();
            }
        }
    }

    void StartDeath()
    {
        IsDead = true;
        Animator.SetBool("IsDead", true);
        Invoke("DestroyMe", 0.5f);
    }

    protected void DestroyMe()
    {
        ManagedPool.Destroy(gameObject);
    }
}
