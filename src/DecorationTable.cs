using System;
using UnityEngine;

/// <summary>
/// Scatters obstacles over an island being built: about Density placements per unit of surface,
/// each a weighted pick from Entries.
/// </summary>
public class DecorationTable : MonoBehaviour
{
	[Serializable]
	public class Entry
	{
		public Obstacle Prefab;
		public float Weight = 1f;
	}

	public Entry[] Entries;
	public float Density;

	public void GenerateDecorations(IslandBuilder builder)
	{
		if (Entries.Length == 0) { return; }

		float length = builder.Surface[builder.Surface.Count - 1].X - builder.Surface[0].X;
		int count = MathHelper.RoundToRandomInt(length * Density);

		// A full island simply rejects the placement, so the count is an upper bound.
		for (int i = 0; i < count; i++)
		{
			builder.AttemptPlacement(SelectPrefab());
		}
	}

	Obstacle SelectPrefab()
	{
		float total = 0f;
		for (int i = 0; i < Entries.Length; i++) { total += Entries[i].Weight; }

		float pick = UnityEngine.Random.value * total;
		for (int i = 0; i < Entries.Length; i++)
		{
			pick -= Entries[i].Weight;
			if (pick < 0f) { return Entries[i].Prefab; }
		}

		return Entries[Entries.Length - 1].Prefab;
	}
}
