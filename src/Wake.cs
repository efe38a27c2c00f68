/*
 * While Tracking is set, keeps this object at the wave height under it and drags a five-point line
 * behind it with a wobble along z. Once Tracking is null, the ripple grows and fades, and after
 * UntrackedDuration the object returns to its pool; OnPoolObtain resets the timer and trail for
 * reuse.
 */
using System;
using UnityEngine;

public class Wake : MonoBehaviour {
	public Transform Tracking;
	public Transform Ripple;

	public float UntrackedDuration = 2;
	float untrackedTimer;
	
	public LineRenderer LineRenderer;
	public Water Water;

	public void Awake() {
		Water = FindObjectOfType<Water>();
		LineRenderer = GetComponentInChildren<LineRenderer>();
	}

	[NonSerialized]
	Vector3[] positions;

	public void LateUpdate() {
		if (Tracking != null) {
			var pos = Tracking.position;
			pos.y = Water.GetWaveHeightAt(pos.x, pos.z);

			transform.position = pos;

			pos.y += LineRenderer.transform.localPosition.y;

			// Created lazily, so the first frame stacks every point on the current position
			// instead of stretching from the origin.
			if (positions == null) {
				positions = new Vector3[5];
				for (int i = 0; i < positions.Length; i++) {
					positions[i] = pos;
				}
				LineRenderer.SetVertexCount(positions.Length);
			}

			positions[0] = pos;

			for (int i = 1; i < positions.Length; i++) {
				var pos1 = positions[i - 1];
				var pos2 = positions[i];

				// Each point eases toward its predecessor plus a z offset from a sine that lags
				// 0.3 in phase per point; the factor deltaTime * 10 is about 0.17 at 60 frames per
				// second.
				pos2 = Vector3.Lerp(pos2, (pos1 + Vector3.forward * 0.2f * Mathf.Sin(Time.time * 10 - (i * 0.3f))), Time.deltaTime * 10);

				positions[i] = pos2;
			}

			for (int i = 0; i < positions.Length; i++) {
				LineRenderer.SetPosition(i, positions[positions.Length - i - 1]);
			}
		} else {
			untrackedTimer += Time.deltaTime;

			if (untrackedTimer > UntrackedDuration) {
				Ripple.localScale = Vector3.one * 2;
				Ripple.GetComponent<Renderer>().material.color = Color.white;
				DORDETEC.ManagedPool.Destroy(gameObject);
			} else {
				// Scale grows from 2 to 4 over the first second, and the alpha term falls from 1
				// to 0 in that same second.
				Ripple.localScale = Vector3.one * (2 + untrackedTimer * 2);
				Ripple.GetComponent<Renderer>().material.color = Color.white.CloneAlpha(Mathf.Clamp01(1f - untrackedTimer));

			}
		}
	}

	public void OnPoolObtain() {
		untrackedTimer = 0;
		positions = null;
	}
}
