/*
 * Holds one animal's stats. AnimalArchetype.GetFeatures clones the base set and applies Raise once
 * per upgrade path.
 */
using System;
using UnityEngine;

/// <summary>
/// The tuned stats of the hero for one animal after its upgrades.
/// </summary>
[Serializable]
public class AnimalFeatures
{
	public enum Feature
	{
		RunSpeed,
		JumpSpeed,
		BoostMax,
		BoostPerFruit,
		HPMax,
		HPRegen,
		FruitFromAnimals,
	}

	public AnimalArchetype Archetype;

	public float RunSpeedMin = 8f;
	public float RunSpeedMax = 12f;
	public float JumpSpeed = 14f;
	public int BoostMax = 3;
	public float BoostPerFruit = 0.125f;
	public int HPMax = 3;
	/// <summary>
	/// HP regained per second.
	/// </summary>
	public float HPRegen = 0.05f;
	public int FruitFromAnimals = 10;

	public AnimalFeatures Clone()
	{
		// The copy is shallow, so it shares the Archetype reference and copies every other field
		// by value.
		return (AnimalFeatures)MemberwiseClone();
	}

	/// <summary>
	/// Integer stats add the amount rounded to the nearest whole number, so 1.6 adds 2 and 0.4 adds
	/// 0.
	/// </summary>
	public void Raise(Feature feature, float amount)
	{
		switch (feature)
		{
			case Feature.RunSpeed:
				// Both ends of the run-speed ramp move together, so the speed gap between them
				// stays the same.
				RunSpeedMin += amount;
				RunSpeedMax += amount;
				break;
			case Feature.JumpSpeed: JumpSpeed += amount; break;
			case Feature.BoostMax: BoostMax += Mathf.RoundToInt(amount); break;
			case Feature.BoostPerFruit: BoostPerFruit += amount; break;
			case Feature.HPMax: HPMax += Mathf.RoundToInt(amount); break;
			case Feature.HPRegen: HPRegen += amount; break;
			case Feature.FruitFromAnimals: FruitFromAnimals += Mathf.RoundToInt(amount); break;
		}
	}
}
