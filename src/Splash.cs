/*
 * Drives a splash quad's scale, position and opacity from the time since Start, on a clock running
 * at twice real time. The x and y offsets shift where the width and height curves start; a
 * negative offset holds its curve at zero until that much doubled time has passed.
 */
using UnityEngine;

public class Splash : MonoBehaviour 
{
	public float xsTimeOffsets;
    public float xsScale = 1.5f;
	public float ysTimeOffsets;
    public float ysScale = 1.5f;
	public float yOff = -0.2f;
    public float alpha = 1.0f;

    private Vector3 localScale;
    private Vector3 localPosition;
    private float timeCreated;

    public void Start()
    {
        timeCreated = Time.time;
        localScale = transform.localScale;
        localPosition = transform.localPosition;
    }

    public float TimeSinceCreated { get { return Time.time - this.timeCreated; } }

    public void Update()
    {
        float t = TimeSinceCreated * 2;

		float x = Mathf.Max(t + xsTimeOffsets, 0.0f);
		float y = Mathf.Max(t + ysTimeOffsets, 0.0f);

        float localPositionY = (-0.2f * y * (y - 0.4f)) / (y + 1);
        float scalex = 0.1f + ((x * x) / (x * x + 0.3f));
        float scaley = (y * Mathf.Max(2 - y, 0)) * (2 - y) + y / ((y * y) * 10 + 0.05f) / 1.5f;
        // Opacity reaches zero once y hits √2, about 0.71 s after Start with a zero offset.
        float opacity = Mathf.Clamp(1 - ((y * y) / 2), 0, 1) * alpha;

        transform.localScale = new Vector3(scalex * xsScale, scaley * scaley * ysScale + yOff, 1);
        // The height offset is multiplied by the new scale, so the quad rises by 40% of its height
        // plus the scaled bounce.
        transform.localPosition = Vector3.Scale(new Vector3(0, 0.4f + localPositionY, 0), transform.localScale);
        GetComponent<Renderer>().material.color = new Color(1, 1, 1, opacity);
	}
}
