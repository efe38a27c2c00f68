/*
 * Drops pickups across the gap after its first island: the first island's right edge starts the
 * gap and each later island's left edge ends it.
 */
using UnityEngine;

public class SkipSequence : Sequence {
	private float skipStart;

	public float Margin;
	public float SpawnPeriod;
	public int MaxSpawns;
	public Obstacle SpawnPrefab;
	public float SpawnHeight;
	public float SkipPickupSpawnHeight;

	protected override void OnWillGenerate(Element el)
	{
		// Overrides the y that Generate just set, before AutoGenerateSurface reads it.
		if (this.CurrentElementIndex == this.Elements.Length - 1) {
			el.Builder.AutoSurfaceYStart = -1;
		}

		base.OnWillGenerate(el);
	}

	protected override void OnGenerated(IslandBuilder.Result res)
	{
		if (this.CurrentElementIndex == 0) {
			// CurrentElementIndex is still the element just built, since Generate increments it
			// after this hook.
			this.skipStart = res.Island.RightX + Margin;
		} else {
			float skipEnd = res.Island.LeftX - Margin;
			// One pickup per whole SpawnPeriod of the gap, capped at MaxSpawns, evenly spaced off both
			// edges: 3 spawns sit at t .25, .5, .75.
			int spawns = Mathf.Clamp(Mathf.FloorToInt((skipEnd - this.skipStart) / SpawnPeriod), 0, MaxSpawns);

			for (int i = 0; i < spawns; ++i) {
				float t = (i + 1) / (float)(spawns + 1);
				float x = Mathf.Lerp(this.skipStart, skipEnd, t);

				if (this.SpawnPrefab != null) {
					// Subtracting the island position gives the point relative to the island for
					// Place.
					this.SpawnPrefab.Place(res.Island, new Vector2(x, this.SpawnHeight) - res.Island.Position);
				}
			}
		}

		base.OnGenerated(res);
	}
}
