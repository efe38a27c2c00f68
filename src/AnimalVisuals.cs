using UnityEngine;

/// <summary>
/// The model of an animal, shared by the hero, caged animals and followers.
/// </summary>
public class AnimalVisuals : MonoBehaviour
{
	public Animator Animator;
	public Transform RootBone;

	public HeadHive HeadHive { get; set; }
	public Thorns Thorns { get; set; }
}
