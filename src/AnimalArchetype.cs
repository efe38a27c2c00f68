using UnityEngine;

/// <summary>
/// What an animal is: its base features, the upgrade paths it offers and its achievements.
/// </summary>
public class AnimalArchetype : ScriptableObject
{
	public AnimalFeatures BaseFeatures = new AnimalFeatures();
	public UpgradePath[] UpgradePaths;

	public string NoFruitAchievement;
	public string JumpOverHiveAchievement;

	/// <summary>
	/// The base features raised by each path's level; levels are indexed like UpgradePaths.
	/// </summary>
	public AnimalFeatures GetFeatures(int[] upgradeLevels)
	{
		AnimalFeatures features = BaseFeatures.Clone();
		features.Archetype = this;

		for (int i = 0; i < UpgradePaths.Length; i++)
		{
			UpgradePath path = UpgradePaths[i];
			if (path == null || upgradeLevels == null || i >= upgradeLevels.Length) { continue; }

			features.Raise(path.Feature, path.AmountPerLevel * upgradeLevels[i]);
		}

		return features;
	}
}
