/*
 * Moves a circular body through 2D space in sub-steps each frame, either running along an island
 * surface or flying through the air until it hits an island or crosses the water line. Update adds
 * to the time since running changed, then calls UpdateInputs and then UpdatePhysics. UpdatePhysics
 * repeatedly calls DoRunning while a runner is set and DoAir otherwise. An island hit in the air
 * creates a new runner through NotifyCollision. Setting Runner moves the OnSegment subscription to
 * the new runner, and a segment whose gradient is not ground clears the runner, which sends the
 * body back to the air.
 */
using UnityEngine;
using System;

public class Actor : MonoBehaviour 
{
	public const float RunningInterpolationDuration = 0.1f;

	public float Radius;
	public IslandCollection IslandCollection;
	public Water Water;

	[SerializeField]
	private IslandRunner _runner;
	private float timeSinceRunningChanged;

	public Action<Actor, IslandRunner, IslandRunner> OnRunnerChanged;
	public Action<Actor, IslandRunner, Vector2>      OnSegment;
	public Action<Actor, Vector2, Vector2>           OnMovement;

	public IslandRunner Runner
	{
		get
		{
			// A runner whose Island is null reads as null here, so IsGrounded is false for it,
			// while RunningIsland still reads the field directly.
			if (_runner != null && _runner.Island == null) { return null; }

			return _runner;
		}
		set
		{
			// Assigning the same instance again does nothing: the timer is not reset and no
			// handlers fire.
			if (ReferenceEquals(_runner, value)) { return; }

			// Read through the getter, so a stored runner without an island is passed to handlers
			// as null.
			IslandRunner oldRunner = Runner;
			_runner = value;
			timeSinceRunningChanged = 0f;

			NotifyRunnerChanged(oldRunner, _runner);
		}
	}

	public Island RunningIsland
	{
		get { return _runner != null ? _runner.Island : null; }
	}

	public Vector2 Position
	{
		get { return transform.position.XY(); }
		set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
	}

	public Vector2 Velocity {get; protected set;}

	public bool IsGrounded
	{
		get { return Runner != null; }
	}

	public bool IsInWater
	{
		get { return Position.y < global::Water.WaterHeight; }
	}

	public float SubmergedAmount
	{
		get
		{
			float waveHeight = RequireWater().GetWaveHeightAt(Position.x, 0f);

			// Rises as the body sinks below the wave surface, clamped to 0..1. With surface height
			// S, y = S + 0.4 gives 0, y = S gives 0.4, and y = S - 0.6 or lower gives 1.
			return Mathf.Clamp01(0.4f - (Position.y - (global::Water.WaterHeight + waveHeight)));
		}
	}

	protected virtual void Start()
	{
		ResetRunner();
	}

	/// <summary>
	/// Tries each island whose chunks cover Position.x and stops at the first whose surface lies
	/// within Radius + 0.1 of the body. If none is that close, the runner from the last island
	/// tried is kept. With no islands or no collection, the runner is set to null.
	/// </summary>
	public void ResetRunner()
	{
		IslandRunner runner = null;

		if (IslandCollection != null)
		{
			using (IslandBin bin = IslandCollection.FindChunksInRange(Position.x, Position.x))
			{
				for (int i = 0; i < bin.Count; i++)
				{
					runner = new IslandRunner(bin[i]);
					runner.SetPosition(Position);

					if (Vector2.Distance(runner.SurfacePosition, Position) < Radius + 0.1f)
					{
						break;
					}
				}
			}
		}

		Runner = runner;
	}

	protected virtual void Update()
	{
		timeSinceRunningChanged += Time.deltaTime;

		UpdateInputs();
		UpdatePhysics(Time.deltaTime);
	}

	protected virtual void UpdateInputs()
	{
	}

	protected Water RequireWater()
	{
		if (Water == null) { Water = FindObjectOfType<Water>(); }

		return Water;
	}

	/// <summary>
	/// Does nothing unless the runner's gradient counts as ground. If the body is left of the
	/// surface point, it moves toward a point Radius above that point, spending time in proportion.
	/// For example, x 0, surface x 1 and velocity.x 5 give targetTime 0.2; with timeLeft 0.1,
	/// amount is 0.5, so the body moves halfway and timeLeft becomes 0.
	/// </summary>
	public static void DoRunning(ref IslandRunner runner, ref Vector2 position, Vector2 velocity, ref float timeLeft, float radius)
	{
		if (IslandRunner.IsGround(runner.Gradient))
		{
			Vector2 surface = runner.SurfacePosition;

			// catch up with the surface before running along it
			if (position.x < surface.x - float.Epsilon)
			{
				Vector2 target     = surface + new Vector2(0f, radius);
				float   targetTime = (target.x - position.x) / velocity.x;
				// Capped at 1 so the body never passes the target point within one step.
				float   amount     = Mathf.Min(1f, timeLeft / targetTime);

				position = Vector2.Lerp(position, target, amount);
				timeLeft -= amount * targetTime;
				return;
			}

			// ProgressX returns the part of the step it could not take (past a segment end); dividing
			// by velocity.x turns that back into time, so velocity.x must not be zero.
			float progressTime = runner.ProgressX(velocity.x * timeLeft) / velocity.x;

			// Some of the step was taken, so only the time of the part not taken is left (none after
			// a full step), and the loop runs again while any is.
			if (progressTime < timeLeft)
			{
				timeLeft = progressTime;
				position = runner.SurfacePosition + new Vector2(0f, radius);
				return;
			}
		}
	}

	/// <summary>
	/// Casts the rest of this step's displacement against the islands. hitAmount is the fraction of
	/// the step that can be taken. Crossing the water line first replaces any island hit. For
	/// example, y 1, water height 0 and displacement.y -4 give waterAmount 0.25 and hitAmount
	/// 0.251. The extra 0.001 carries the body just past the line, so the next step sees the new
	/// side.
	/// </summary>
	public static void DoAir(IslandCollection islands, ref Vector2 position, Vector2 velocity, ref float timeLeft, float radius, out Island hitIsland, out Vector2 hitNormal, out bool? hitWater)
	{
		Vector2 displacement = velocity * timeLeft;

		float hitAmount = islands.RayCast(position, displacement, radius, out hitIsland, out hitNormal);

		// A negative result from the cast is clamped to zero, so the body never moves backwards
		// along the step.
		if (hitAmount < 0f) { hitAmount = 0f; }

		bool wasInWater  = position.y < global::Water.WaterHeight;
		bool willBeInWater = (position + displacement * hitAmount).y < global::Water.WaterHeight;

		if (wasInWater != willBeInWater)
		{
			float waterAmount = (global::Water.WaterHeight - position.y) / displacement.y;

			if (waterAmount < 0f || waterAmount > hitAmount)
			{
				Debug.LogError("Amount is invalid! " + waterAmount + " from " + hitAmount);
			}

			hitAmount = waterAmount + 0.001f;
			hitIsland = null;
			// Set to true when entering the water and false when leaving it; hitIsland is cleared
			// so the caller handles only the water change.
			hitWater  = willBeInWater;
		}
		else
		{
			hitWater = null;
		}

		position += displacement * hitAmount;
		// hitAmount is the fraction of the step taken, so that fraction of the time is spent.
		timeLeft -= hitAmount * timeLeft;

		if (hitAmount <= float.Epsilon && !hitWater.HasValue && hitIsland == null)
		{
			Debug.Log("No island or water hit, with 0 amount!" + hitAmount);
		}

		// After an island hit, the body is pushed out of the surface with a sideways nudge of at
		// most 0.1, and the x distance moved is charged to the remaining time.
		if (hitIsland != null && !hitWater.HasValue)
		{
			Vector2 resolved = ResolveCollision(position, hitIsland, Mathf.Clamp(velocity.x * timeLeft, -0.1f, 0.1f), radius);

			timeLeft -= (resolved.x - position.x) / velocity.x;
			position = resolved;
		}
	}
	
	/// <summary>
	/// Runs at most 51 passes, with i from 0 to 50, while more than 1e-6 seconds remain. Each pass
	/// appends R or A to steps. On the last pass it logs that trace and returns without raising
	/// NotifyMovement for that pass.
	/// </summary>
	protected virtual void UpdatePhysics(float dt)
	{
		float  timeLeft = dt;
		string steps    = string.Empty;

		for (int i = 0; i <= 50 && timeLeft > 1e-06f; i++)
		{
			Vector2 startPosition = Position;

			if (Runner != null)
			{
				steps += "R";

				// The position and runner are copied into locals because properties cannot be
				// passed by ref; Position is written back after the call.
				IslandRunner runner   = Runner;
				Vector2      position = Position;

				DoRunning(ref runner, ref position, Velocity, ref timeLeft, Radius);

				Position = position;
			}
			else
			{
				steps += "A";

				Vector2 position = Position;
				Island  hitIsland;
				Vector2 hitNormal;
				bool?   hitWater;

				DoAir(IslandCollection, ref position, Velocity, ref timeLeft, Radius, out hitIsland, out hitNormal, out hitWater);

				Position = position;

				if (hitWater.HasValue)
				{
					NotifyWaterState(hitWater.Value);
				}

				if (hitIsland != null)
				{
					NotifyCollision(hitIsland, hitNormal);
				}
			}

			if (i == 50)
			{
				Debug.LogError("Spun out while " + (Runner != null ? "Running" : "Falling") + " with " + timeLeft + " remaining, doing " + steps);
				return;
			}

			NotifyMovement(startPosition, Position);
		}
	}

	protected virtual void NotifyMovement(Vector3 from, Vector3 to)
	{
		if (OnMovement != null)
		{
			OnMovement(this, from, to);
		}
	}

	protected virtual void NotifyWaterState(bool inWater)
	{
	}

	/// <summary>
	/// Shifts the point sideways by movement. If that point is within radius of the island's
	/// nearest surface point, it is pushed out along the same direction to exactly radius away. For
	/// example, with radius 0.5 and a distance of 0.3, the point is moved out to 0.5.
	/// </summary>
	private static Vector2 ResolveCollision(Vector2 position, Island island, float movement, float radius)
	{
		Vector2 target  = position + new Vector2(movement, 0f);
		Vector2 surface = island.GetNearestSurfacePoint(target);

		if ((target - surface).sqrMagnitude < radius * radius)
		{
			target = surface + (target - surface).normalized * radius;
		}

		if (Mathf.Abs(target.x - position.x) > 1f)
		{
			Debug.LogError("Incremetal physics resulted in massive change! with movement of " + movement);
		}

		return target;
	}

	/// <summary>
	/// Zeroes vertical speed and attaches a runner at the landing point. It then calls
	/// NotifySegment at once, so landing on a segment that is not ground clears the runner again.
	/// It always returns false.
	/// </summary>
	protected virtual bool NotifyCollision(Island island, Vector2 normal)
	{
		Velocity = new Vector2(Velocity.x, 0f);

		IslandRunner runner = new IslandRunner(island, Radius);
		runner.SetPosition(Position);

		Runner = runner;

		NotifySegment(runner, runner.Gradient);

		return false;
	}

	/// <summary>
	/// Handlers see the change before the segment subscription moves from the old runner to the new
	/// one.
	/// </summary>
	protected virtual void NotifyRunnerChanged(IslandRunner oldRunner, IslandRunner newRunner)
	{
		if (OnRunnerChanged != null)
		{
			OnRunnerChanged(this, oldRunner, newRunner);
		}

		if (oldRunner != null)
		{
			oldRunner.OnSegment -= NotifySegment;
		}

		if (newRunner != null)
		{
			newRunner.OnSegment += NotifySegment;
		}
	}

	/// <summary>
	/// The ground test reads runner.Gradient rather than the gradient argument.
	/// </summary>
	protected virtual void NotifySegment(IslandRunner runner, Vector2 gradient)
	{
		if (OnSegment != null)
		{
			OnSegment(this, runner, gradient);
		}

		if (!IslandRunner.IsGround(runner.Gradient))
		{
			Runner = null;
		}
	}

}
