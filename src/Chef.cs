/*
 * Controls a sleeping chaser that wakes once the round's animal gets more than WakeupDistance
 * ahead of it in x. It then follows the animal through its Follower and celebrates once the animal
 * is dead and the follower has stopped. BeginRound supplies the target and EndRound puts the
 * chaser back at its start and to sleep. While a target is set, Update keeps the follower slotted
 * behind the animal's followers. While awake, it feeds the animator a vertical speed estimated
 * from the change in position between frames.
 */
using UnityEngine;

public class Chef : MonoBehaviour 
{
	public Animator Animator;

	public Follower Follower;

	private Animal target;
	
	private Vector3 startPosition;
	private Quaternion startRotation;

	public bool IsAwake;
	public bool IsCelebrating;
	public float WakeupDistance;
	public float SleepRotation = -90f;

	/// <summary>
	/// Null after EndRound so the first awake frame reports zero speed instead of a jump from the
	/// previous round's position.
	/// </summary>
	private Vector3? lastPosition;

	protected void Start()
	{
		startPosition = transform.position;
		startRotation = transform.rotation;

		BeginSleep();
	}

	public void BeginRound(Animal animal)
	{
		Follower.Target = animal;

		target = animal;

		// Clears the follower's path node so it picks a new one near its position.
		Follower.UnbindFromIslands();
	}

	public void EndRound()
	{
		transform.position = startPosition;
		lastPosition = null;

		Follower.Target = null;

		target = null;

		BeginSleep();
	}

	private void BeginSleep()
	{
		IsAwake = false;
		IsCelebrating = false;
		Animator.SetTrigger("Sleep");

		transform.rotation = Quaternion.AngleAxis(SleepRotation, Vector3.up);
	}

	private void BeginRunning()
	{
		IsAwake = true;
		IsCelebrating = false;
		Animator.SetTrigger("WakeUp");

		transform.rotation = startRotation;
	}

	private void BeginCelebration()
	{
		IsCelebrating = true;
		Animator.Play("Celebrate");

		transform.rotation = Quaternion.AngleAxis(90f, Vector3.up);
	}

	protected void Update()
	{
		if (!IsAwake && target != null && !target.TutorialActive) 
		{
			if (target.Position.x> transform.position.x + WakeupDistance)
			{
				BeginRunning();
			}
		}

		Follower.enabled = IsAwake;

		if (Follower.Target != null)
		{
			Follower.FollowerIndex =  Follower.Target.Followers.Count;
			// The chaser takes the slot after the existing followers and adds the leftover chase
			// distance. For example, ChaseDistance 10, spacing 2 and 3 followers give 10 - 8 = 2;
			// it never goes below 0.
			Follower. ExtraFollowDistance = Mathf.Max(0f,  Follower.Target.ChaseDistance - Follower.Target.FollowerSpacing * ( Follower.Target.Followers.Count + 1));
		}

		if (IsAwake)
		{
			Vector3 velocity = Vector3.zero;

			if (lastPosition != null)
			{
				Vector3 delta = transform.position - lastPosition.Value;
				velocity = delta / Time.deltaTime;
			}

			lastPosition = transform.position;

			Animator.SetBool("IsJumping",  Follower.IsJumping);
			Animator.SetFloat("VelocityY", velocity.y);

			if (Follower.Target.IsDead)
			{
				if (!IsCelebrating && Follower.IsStopped)
				{
					BeginCelebration();
				}
			}
			else 
			{
				// The target is alive while celebrating, so the chaser goes back to sleep.
				if (IsCelebrating) 
				{
					BeginSleep();
				}
			}
		}	
	}

}
