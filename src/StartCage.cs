/*
 * Holds the hero in the starting cage and then releases it. Bind returns the cage to its start
 * pose, loops the idle animation and records the hero. BeginRound records the smash time and plays
 * the start animation, and the hero becomes free StartAnimationTime / StartAnimationSpeed seconds
 * later. Until then, Update pins the hero inside the cage. After release it restarts the hero
 * once, plays the smash clip just before release, and fades the cage renderers whenever FadedOut
 * changes.
 */
using UnityEngine;

public class StartCage : MonoBehaviour
{
    Vector3 startPosition;
    Quaternion startRotation;

    public Transform AnimalParent;

    public float AnimalFreeTime
    {
        // Example: a smash at 10 s with StartAnimationTime 2 and speed 2 gives 11 s. Before
        // BeginRound, smashTime is NaN, so the result is NaN and IsAnimalFree stays false.
        get { return smashTime + StartAnimationTime / StartAnimationSpeed; }
    }

    public bool IsAnimalFree
    {
        get { return Time.time > AnimalFreeTime; }
    }

    public bool FadedOut
    {
        get; set;
    }

    public float FadeOutLerp
    {
        get; set;
    }

    bool wasPlayerFree;
    /// <summary>
    /// NaN means the cage has not been smashed yet; Bind sets it back to NaN.
    /// </summary>
    float smashTime = float.NaN;

    public float StartAnimationTime;
    public float StartAnimationSpeed;
    public float IdleAnimationSpeed;

    public AudioClip SmashClip;
    public GameManager GameManager;

    public Animal Hero;

    public void Start()
    {
        // Captured once, so that each Bind can put the cage back in this pose.
        startPosition = transform.position;
        startRotation = transform.rotation;

        if (GameManager == null)
        {
            GameManager = FindObjectOfType<GameManager>();
        }

        FadedOut = false;
        FadeOutLerp = 0f;
    }

    public void BeginRound(Animal animal)
    {
        smashTime = Time.time;
        GetComponent<Animation>().Play("start");

        foreach (AnimationState state in GetComponent<Animation>())
        {
            // Every clip runs at StartAnimationSpeed, the same speed AnimalFreeTime divides the
            // start animation length by.
            state.speed = StartAnimationSpeed;
        }

        wasPlayerFree = false;
        // Animator layer 1 is turned off here and turned back on by Bind while the hero is caged.
        animal.Visuals.Animator.SetLayerWeight(1, 0f);
    }

    public void Bind(Animal animal)
    {
        smashTime = float.NaN;
        transform.position = startPosition;
        transform.rotation = startRotation;
        GetComponent<Animation>().Play("loop");

        foreach (AnimationState state in GetComponent<Animation>())
        {
            state.speed = IdleAnimationSpeed;
        }
        
        animal.Visuals.Animator.SetLayerWeight(1, 1f);
        Hero = animal;

        Debug.Log("Bound to " + animal);
    }

    public void Update()
    {
        Animal animal = Hero;

        if (animal != null)
        {
            if (!IsAnimalFree)
            {
                // Moves the hero from a point one radius behind AnimalParent toward a point above
                // the cage as FadeOutLerp goes from 0 to 1.
                animal.transform.position = Vector3.Lerp(
                    AnimalParent.TransformPoint(animal.Radius * -1f, 0f, 0f),
                    this.transform.TransformPoint(0f, animal.Radius * 0.6f, 0f),
                    FadeOutLerp);

                if (float.IsNaN(smashTime))
                {
                    animal.transform.localRotation =
                        Quaternion.AngleAxis(45f, Vector3.up) * AnimalParent.localRotation *
                        Quaternion.AngleAxis(90f, Vector3.forward) * Quaternion.AngleAxis(animal.CagedRotation - 55f, Vector3.up);
                    animal.transform.localScale = AnimalParent.localScale;
                }
                else
                {
                    // The spin starts 0.3 s after the smash and takes 0.5 s; at 0.55 s
                    // rotationLerp is 0.5, a half turn.
                    var rotationLerp = Mathf.Clamp01((Time.time - smashTime - 0.3f) / (0.5f));

                    animal.transform.rotation = Quaternion.identity;
                    animal.Visuals.transform.rotation = Quaternion.AngleAxis(rotationLerp * -360f, Vector3.forward);
                }

                // Keeping this false lets the release branch below run exactly once, on the first
                // free frame.
                wasPlayerFree = false;
            }
            else if (!wasPlayerFree)
            {
                animal.ResetRunner();
                animal.Paused = false;
                animal.transform.rotation = Quaternion.identity;
                animal.PlayMovementSound(animal.LandSound);
                wasPlayerFree = true;
            }

            var lastTime = Time.time - Time.deltaTime;
            var time = Time.time;
            var smashSoundTime = AnimalFreeTime - 0.3f;
            // Only the frame whose step crosses the point 0.3 s before release passes this test,
            // so the clip plays once per round; with a NaN smash time the comparisons fail and
            // nothing plays.
            if (lastTime < smashSoundTime && time >= smashSoundTime && SmashClip != null)
            {
                AudioSource.PlayClipAtPoint(SmashClip, transform.position);
            }
        }

        if ((FadedOut && FadeOutLerp < 1f) || (!FadedOut && FadeOutLerp > 0f))
        {
            // Steps by deltaTime / 0.4 toward 1 when fading out and toward 0 when fading back in,
            // so a full fade takes 0.4 s.
            FadeOutLerp = Mathf.Clamp01(FadeOutLerp + ((FadedOut ? 1 : -1) * Time.deltaTime / 0.4f));
            var fadeOut = Easing.PowerInOut(1, 0f, 2, FadeOutLerp);

            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = fadeOut > 0f;
                renderer.material.color = Color.white * fadeOut;
                // Renderers are hidden at zero; while partly faded they use queue 4000, which
                // draws after the default 2000 geometry queue.
                renderer.material.renderQueue = fadeOut < 1f ? 4000 : 2000;
            }
        }
    }
}
