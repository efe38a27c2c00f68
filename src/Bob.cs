/*
 * Moves the object's local Y along a sine wave around the height it had on its first Update,
 * starting at a random phase. OnPoolObtain clears that base height, so a reused object picks up
 * its current height again.
 */
using UnityEngine;

/// <summary>
/// Oscillates an object up and down in a repeating pattern.
/// </summary>
public class Bob : MonoBehaviour {
    public float Period;
    public float Amount;

    float? initialY;
    float timer;

    protected void Start()
    {
        timer = Random.value * Period;
    }

    protected void Update()
    {
        if (initialY == null) {
            initialY = transform.localPosition.y;
        }

        timer = (timer + Time.deltaTime) % Period;
        var progress = timer / Period;

        var position = transform.localPosition;
        position.y = initialY.Value + Mathf.Sin(progress * Mathf.PI * 2f) * Amount;
        transform.localPosition = position;
    }

    public void SetTiming(float value)
    {
        // value is a fraction of one period; for example, 0.5 starts the wave half a cycle in,
        // heading downward from the base.
        timer = value * Period;
    }

    public void OnPoolObtain()
    {
        initialY = null;
    }
}
