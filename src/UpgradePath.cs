using UnityEngine;

/// <summary>
/// One upgradable feature of an animal: each level adds AmountPerLevel to Feature.
/// </summary>
public class UpgradePath : ScriptableObject
{
	public string Identifier;
	public string DisplayName;
	public string Description;
	public Texture2D Icon;
	public int MaxLevel;

	public AnimalFeatures.Feature Feature;
	public float AmountPerLevel;
}
