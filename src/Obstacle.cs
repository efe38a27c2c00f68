using UnityEngine;

using DORDETEC;

/// <summary>
/// A prop placed on an island surface: brambles, hives, cages, fruit and pickups.
/// </summary>
public class Obstacle : MonoBehaviour
{
	/// <summary>
	/// Obstacles only keep clear of each other when they share a layer.
	/// </summary>
	[System.Flags]
	public enum Layers
	{
		None = 0,
		Ground = 1,
		Air = 2,
	}

	/// <summary>
	/// Half-width kept clear around the obstacle along x.
	/// </summary>
	public float Margin = 1f;

	[EnumFlags]
	public Layers Layer = Layers.Ground;

	/// <summary>
	/// Footprint over which the surface height is sampled.
	/// </summary>
	public float PlacementWidth = 1f;

	/// <summary>
	/// Sit on the highest sampled surface point instead of the lowest.
	/// </summary>
	public bool PlaceUpwards;

	/// <summary>
	/// Degrees of wobble when the hero runs past; zero never wobbles.
	/// </summary>
	public float WobbleAmount;

	/// <summary>
	/// The rest rotation that wobbles start from and return to.
	/// </summary>
	public Quaternion StartRotation { get; private set; }

	/// <summary>
	/// Takes an instance from the pool and puts it at a position local to the island.
	/// </summary>
	public Obstacle Place(Island island, Vector2 position)
	{
		Obstacle instance = ManagedPool.InstantiatePooled(this);

		instance.transform.parent = island.transform;
		instance.transform.localPosition = position;
		instance.transform.localRotation = transform.localRotation;
		instance.StartRotation = instance.transform.localRotation;

		return instance;
	}
}
