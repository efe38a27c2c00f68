/*
 * Animates one gust on the LineRenderer: progress runs from 0 to 1 over Duration seconds, and
 * negative progress is a random wait. On passing 1 the gust waits again, and Respawn moves it to a
 * random point in SpawnBox. Each visible frame rebuilds 20 points along a fixed curve, with width
 * and brightness eased by progress.
 */
using UnityEngine;

[RequireComponent( typeof( LineRenderer ))]
public class Wind : MonoBehaviour {
	public LineRenderer LineRenderer;

	public float Duration = 3;
	public float TimePower = 4;
	public float MaxWaitTime = 5;
	public float Length = 1;
	public float StartWidth = 0.1f;
	public float EndWidth;
	public BoxCollider SpawnBox;
	public float SpawnProgVariationMin = -0.7f;
	public float SpawnProgVariationMax;
	float progress;
	float progVariation;

	void Start() {
		LineRenderer = GetComponent<LineRenderer>();

		// The wait is in progress units, so it lasts up to MaxWaitTime * Duration seconds, 15 with
		// the defaults.
		progress = -Random.Range(0, MaxWaitTime);
	}

	void LateUpdate() {
		bool wasSleeping = progress < 0;

		progress += Time.deltaTime / Duration;

		if (progress > 1) {
			progress = - MaxWaitTime * Random.value;
			
			Respawn();
		}

		// The frame right after a respawn is still drawn, but with progress at or below 0,
		// timePower is 0, so width and colour are zero.
		if (wasSleeping && progress < 0)
			return;


		LineRenderer.SetVertexCount(20);


		// Ease-out: progress 0.5 gives 1 - 0.5^4 = 0.9375.
		float timePower = 1-Mathf.Pow(Mathf.Clamp01(1-progress), TimePower);
		float widthPower = timePower* (2.7f/(2.7f+Length));

		// These reduce to clamp(timePower * 2.7 - Length) and clamp(timePower * 2.7): the head
		// travels 0 to 2.7 along the curve with the tail Length behind, and the lerp below pulls
		// the tail onto the head; with Length 1 and timePower 0.5 the span is 0.85 to 1.35.
		float fromProg = Mathf.Clamp(widthPower * (2.7f+Length) - Length, 0, 2.7f) + progVariation;
		float toProg = Mathf.Clamp(widthPower * (2.7f+Length), 0, 2.7f) + progVariation;

		fromProg = Mathf.Lerp(fromProg, toProg, timePower);

		for (int i = 0; i < 20; i++) {
			float curve = Mathf.Lerp(fromProg, toProg, i / 19f);

			float x = 1 - (Mathf.Sin(curve * Mathf.PI) + (curve / 0.6f)); 
			float y = Mathf.Cos(curve * Mathf.PI)*0.6f;
			if (y > 0)
				y *= 1 - y * 0.5f;

			LineRenderer.SetPosition(i, transform.TransformPoint(new Vector3(x, -y, 0)));
		}


		float widthProg = Mathf.Clamp01(timePower);
		LineRenderer.SetWidth(EndWidth, StartWidth * widthProg);

		// (1 - w) * w peaks at 0.25 when w is 0.5, so dividing by 0.25 makes the brightest moment
		// exactly white.
		var fade = (1-widthProg)*widthProg;
		LineRenderer.SetColors(Color.clear, Color.white * (fade / 0.25f));
	}

	private void Respawn() {
		if (SpawnBox != null) {
			var bounds = new Bounds(SpawnBox.center, SpawnBox.size);
			// Picks a point in the collider's local box, then maps it through the collider's
			// transform into world space.
			transform.position = new Vector3(Random.Range(bounds.min.x, bounds.max.x), Random.Range(bounds.min.y, bounds.max.y), Random.Range(bounds.min.z, bounds.max.z));
			transform.position = SpawnBox.transform.TransformPoint(transform.position);
		}

		progVariation = Random.Range(SpawnProgVariationMin, SpawnProgVariationMax);
	}

}
