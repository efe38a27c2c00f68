/*
 * Moves an object along x behind an Animal target and sets its height from a linked list of path
 * nodes. While the target lives, x eases forward toward a slot behind the target, and the first
 * pathing node of an island at that x is taken as the start. After the target dies, x keeps
 * advancing at a wind-down speed that may decay near the screen edges. Height is interpolated on
 * Walk segments and drawn as a row of hops on Jump segments, with a splash and the Skipped event
 * each time a new hop starts. Each frame raises Updated with the old and new positions and the
 * current transition.
 */
using UnityEngine;
using System;
using System.Linq;

public class Follower : MonoBehaviour 
{
	public IslandCollection IslandCollection;
	public Animal			Target;
	public Water			Water;

	public int    FollowerIndex;
	public float  ExtraFollowDistance;
	public float  SpeedConstant;
	public float  SpeedDistanceFactor;
	public bool   SlowDownAfterTargetDies;
	public float  SlowDownDeceleration;
	public float  WaterDip;
	public float  JumpHeight;
	public float  JumpDistance;
	public bool   IsJumping
	{
		get { return lastJump != null; }
	}

	public bool   IsStopped
	{
		get { return SlowDownAfterTargetDies && Mathf.Abs(windDownVelocity) < 0.01f; }
	}

	private PathingNode currentNode;
	private int?        lastJump;

	private float lastTargetVelocity;
	private float windDownVelocity;

	public event Action<UpdateInfo> Updated;
	public event Action 			Skipped;

	protected void Update()
	{
		UpdateInfo info = new UpdateInfo { LastPosition = transform.position, Transition = PathingNode.Transitions.Walk };

		float newX = transform.position.x;

		if (!Target.IsDead)
		{
			// For example, target x 20, FollowerIndex 1, spacing 2 and extra distance 1 give a
			// slot at 20 - 4 - 1 = 15.
			float newTarget = Target.transform.position.x - (FollowerIndex + 1) * Target.FollowerSpacing - ExtraFollowDistance;

			// The follower only moves forward; a slot behind it leaves x unchanged.
			if (newTarget > newX)
			{
				// Speed grows with the gap. SpeedConstant 2, SpeedDistanceFactor 0.5 and a gap of
				// 4 give 4 units per second, and MoveTowards stops at the slot.
				newX = Mathf.MoveTowards(newX, newTarget, (SpeedConstant + SpeedDistanceFactor * Mathf.Abs(newTarget - newX)) * Time.deltaTime);
			}

			if (currentNode == null && IslandCollection != null)
			{
				IslandBin bin = IslandCollection.FindChunksAt(newX);

				try
				{
					for (int i = 0; i < bin.Count; i++)
					{
						Island island = bin[i];

						if (island.Pathing != null && island.Pathing.Length > 0)
						{
							currentNode = island.Pathing[0];
							break;
						}
					}
				}
				finally
				{
					// Returning the bin in finally hands it back to the collection even if the
					// loop throws.
					IslandCollection.Recycle(bin);
				}
			}

			// The speed kept for after death is the midpoint of the run speed range, not a
			// measured speed.
			lastTargetVelocity = Mathf.Lerp(Target.Features.RunSpeedMin, Target.Features.RunSpeedMax, 0.5f);
			windDownVelocity   = lastTargetVelocity;

		}
		else
		{
			if (!SlowDownAfterTargetDies)
			{
				windDownVelocity = lastTargetVelocity;
			}
			else if (currentNode != null && currentNode.Transition == PathingNode.Transitions.Jump)
			{
				// we don't have any "in water acceleration implemented yet, so just maintain velocity
				windDownVelocity = lastTargetVelocity;
			}
			else // slow down if on screen
			{
				Vector3 pos = Camera.main.WorldToViewportPoint(transform.position);

				// Deceleration applies only while the follower is vertically on screen and within
				// the outer 15% at the left or right; elsewhere the speed holds.
				if (pos.y >= 0 && pos.y <= 1)
				{
					if ((pos.x >= 0 && pos.x <= 0.15f) || (pos.x >= 0.85f && pos.x <= 1f))
					{
						windDownVelocity = Mathf.MoveTowards(windDownVelocity, 0f, SlowDownDeceleration * Time.deltaTime);
					}
				}
			}

			newX += windDownVelocity * Time.deltaTime;
		}

		float newY = transform.position.y;

		if (currentNode != null)
		{
			// Node traversal only moves forward; UnbindFromIslands clears the node so a new start
			// is looked up.
			while (currentNode.Next != null && currentNode.Next.Position.x < newX)
			{
				currentNode = currentNode.Next;
			}

			if (currentNode.Next != null)
			{
				float interpolation = Mathf.Clamp01((newX - currentNode.Position.x) / (currentNode.Next.Position.x - currentNode.Position.x));

				if (currentNode.Transition == PathingNode.Transitions.Walk)
				{
					newY = Mathf.Lerp(currentNode.Position.y, currentNode.Next.Position.y, interpolation);

					lastJump = null;
				}
				else if (currentNode.Transition == PathingNode.Transitions.Jump)
				{
					float jumpDistance = currentNode.Next.Position.x - currentNode.Position.x;

					// One hop per JumpDistance, rounded and at least one. For example, a gap of 7
					// with JumpDistance 2.5 gives round(2.8) = 3 hops.
					int jumpCount = Mathf.Max(Mathf.RoundToInt(jumpDistance / JumpDistance), 1);

					int jumpIndex    = Mathf.Clamp(Mathf.FloorToInt(interpolation * jumpCount), 0, jumpCount - 1);
					// For example, interpolation 0.5 with 3 hops gives 1.5, so hop index 1 is
					// halfway done.
					float jumpAmount = (interpolation * jumpCount) % 1f;

					// The first hop starts at the node's height and later hops start at the water
					// line. The last hop ends at the next node's height and the others end
					// WaterDip below the water. The sine term peaks at JumpHeight in the middle of
					// each hop.
					float jumpStart = jumpIndex == 0             ? currentNode.Position.y      : Water.WaterHeight;
					float jumpEnd   = jumpIndex == jumpCount - 1 ? currentNode.Next    .Position.y : Water.WaterHeight - WaterDip;

					newY = Mathf.Lerp(jumpStart, jumpEnd, jumpAmount) + Mathf.Abs(Mathf.Sin(interpolation * Mathf.PI * jumpCount)) * JumpHeight;

					// A change of hop index means a hop just ended at the water, so a ripple and
					// splash are made there.
					if (lastJump == null) 
					{
						lastJump = jumpIndex;
					}
					else if (lastJump.Value != jumpIndex)
					{
						if (Water == null) { Water = FindObjectOfType<Water>(); }

						if (Water != null)
						{
							Vector3 position = transform.position;
							position.y = Water.WaterHeight;

							Water.AddRipple     (position, 0.5f, 4f, 1f);
							Water.PlaySplashSound(position, 0.5f);
						}

						lastJump = jumpIndex;

						if (Skipped != null) { Skipped(); }
					}
				}
			}
		}

		transform.position = new Vector3(newX, newY, transform.position.z);

		info.CurrentPosition = transform.position;

		if (currentNode != null)
		{
			info.Transition = currentNode.Transition;
		}

		if (Updated != null)
		{
			Updated(info);
		}
	}

	public void UnbindFromIslands()
	{
		currentNode = null;
	}

	/// <summary>
	/// Frame result passed to Updated; Delta is the movement made this frame.
	/// </summary>
	public struct UpdateInfo
	{
		public Vector3 LastPosition;
		public Vector3 CurrentPosition;

		public PathingNode.Transitions Transition;

		public Vector3 Delta { get { return CurrentPosition - LastPosition; } }
	}
}
