/*
 * Pulses the renderer's alpha on a sine wave between AlphaMin and AlphaMax over Period seconds,
 * starting at a random phase. It draws with its own copy of the material, so other renderers that
 * share the original are not faded.
 */
using UnityEngine;

/// <summary>
/// Fades in and out between two given alpha levels.
/// </summary>
public class FadeInOut : MonoBehaviour {
    Material material;
    float timer;

    public float AlphaMin;
    public float AlphaMax;
    public float Period;

    void Start()
    {
        material = new Material(  GetComponent<Renderer>().material );
        GetComponent<Renderer>().material = material;
        timer = Random.value * Period;
    }

    void Update()
    {
        timer = (timer + Time.deltaTime) % Period;

        var t = Mathf.Sin(Mathf.PI * 2 * timer / Period) * 0.5f + 0.5f;
        material.color = new Color(1, 1, 1, Mathf.Lerp(AlphaMin, AlphaMax, t));
    }
}
