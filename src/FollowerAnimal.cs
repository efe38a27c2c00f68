/*
 * Drives a follower's visual from its Follower events. It subscribes in Awake, varies the jump
 * height and distance at random in Start, and each frame eases CurrentTilt toward TargetTilt. On
 * the ground the target tilt is the slope of the last move, and in the air it is zero. Landing
 * from a jump or starting a new hop adds a full turn, which the easing unwinds as a roll.
 */
using UnityEngine;

public class FollowerAnimal : MonoBehaviour 
{
	public AnimalVisuals AnimalVisuals;
	public float    JumpHeightVariance;
	public float    JumpDistanceVariance;
	public float    CurrentTilt;
	public float	TargetTilt;
	public float    TiltRate;

	public PathingNode.Transitions LastTransition;

	protected void Awake()
	{
		Follower follower = GetComponent<Follower>();

		follower.Updated += OnFollowerUpdated;
		follower.Skipped += OnFollowerSkipped;
	}

	protected void Start()
	{
		Follower follower = GetComponent<Follower>();

		follower.JumpHeight += Random.Range(-JumpHeightVariance, JumpHeightVariance);
		follower.JumpDistance += Random.Range(-JumpDistanceVariance, JumpDistanceVariance);

		AnimalVisuals.Animator.Play("Running");
	}

	protected void Update()
	{
		CurrentTilt = Easing.PowerEase(CurrentTilt, TargetTilt, 1.5f, TiltRate * Time.deltaTime);

		// EulerRotation takes radians, which matches the Atan2 angle used for TargetTilt.
		AnimalVisuals.transform.localRotation = Quaternion.EulerRotation(0f, 0f, CurrentTilt);
	}

	public void CreateVisuals(AnimalVisuals prefab)
	{
		// Any existing visual is destroyed first so only one is parented here.
		if (AnimalVisuals != null) { Destroy(AnimalVisuals.gameObject); AnimalVisuals = null; }

		AnimalVisuals = Object.Instantiate(prefab);

		AnimalVisuals.transform.parent        = this.transform;
		AnimalVisuals.transform.localPosition = new Vector3(0f, 0.5f);
		AnimalVisuals.transform.localRotation = Quaternion.identity;
	}



	private void OnFollowerUpdated(Follower.UpdateInfo info)
	{
		if (info.Transition == PathingNode.Transitions.Walk)
		{
			if (LastTransition == PathingNode.Transitions.Jump)
			{
				Roll();
			}

			// Atan2 gives the slope angle of this frame's movement in radians.
			TargetTilt = Mathf.Atan2(info.Delta.y, info.Delta.x);

			AnimalVisuals.Animator.SetBool("IsGrounded", true);
		}
		else 
		{
			TargetTilt = 0;

			AnimalVisuals.Animator.SetBool("IsGrounded", false);
		}

		AnimalVisuals.Animator.SetFloat("VelocityY", info.Delta.y / Time.deltaTime);

		LastTransition = info.Transition;
	}

	private void OnFollowerSkipped()
	{
		Roll();
	}

	private void Roll()
	{
		CurrentTilt += 2 * Mathf.PI;

		// Keeps the tilt at or below 4π while keeping its angle; for example, 5π becomes 2π + π =
		// 3π.
		if (CurrentTilt > 4 * Mathf.PI) { CurrentTilt = 2 * Mathf.PI + CurrentTilt % (2 * Mathf.PI); }
	}


}
