using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hero: runs along islands at the speed of its features, jumps and dashes on input, turns fruit
/// into boost charges, loses HP on obstacles and dies in the water unless a bubble skips it across.
/// </summary>
public class Animal : Actor
{
	public const string BrambleIdentifier = "Bramble";

	public enum HitResponses
	{
		TakeDamage,
		Destroy,
		Ignore,
	}

	public AnimalVisuals Visuals;
	public AnimalFeatures Features;
	public StatCounter RunStats;
	public GameObject BubbleVisual;

	public float Gravity = 40f;
	public float DashDuration = 0.5f;
	public float DashSpeedFactor = 1.8f;
	public float SpeedRampDistance = 1000f;
	public float InvulnerableTime = 1f;
	public float GameOverDelay = 1.5f;
	public float FollowerSpacing = 1.5f;
	public float ChaseDistance = 8f;
	public float CagedRotation;
	public float MagnetDuration = 10f;
	public float MagnetRadius = 6f;
	public float MagnetSpeed = 20f;
	public float ScoreMultiplierDuration = 10f;
	public float ScoreMultiplier = 2f;

	public SoundGenerator LandSound;
	public SoundGenerator JumpSound;
	public SoundGenerator DashSound;
	public SoundGenerator HitSound;

	public bool AllowJump = true;
	public bool Paused = true;

	public List<Follower> Followers = new List<Follower>();

	public Action<Animal> OnDash;
	public Action<Animal, Fruit> OnFruit;

	private float tutorialEnd = float.NegativeInfinity;
	private float deathTime;
	private float megaBoostTimer;
	private float magnetTimer;
	private float scoreMultiplierTimer;
	private bool slidingDown;

	public float Boost { get; private set; }
	public float HP { get; private set; }
	public float TimeSinceBoost { get; private set; } = float.NaN;
	public float TimeSinceObstacle { get; private set; } = float.PositiveInfinity;
	public bool IsDead { get; private set; }
	public bool IsGameOver { get; private set; }
	public int BubbleCounter { get; private set; }

	/// <summary>
	/// Metres run since the tutorial, with the score multiplier applied.
	/// </summary>
	public float Distance { get; private set; }

	public int BoostMax { get { return Features.BoostMax; } }
	public int HPMax { get { return Features.HPMax; } }

	public bool TutorialActive { get { return Position.x < tutorialEnd; } }

	/// <summary>
	/// While dashing, or mega-boosted, obstacles are trampled. A NaN TimeSinceBoost is no dash.
	/// </summary>
	public bool IsDashing { get { return TimeSinceBoost < DashDuration || megaBoostTimer > 0f; } }

	/// <summary>
	/// Fresh state for a round; the hero stays paused until the start cage lets it go. With the
	/// tutorial on, the tutorial lasts until SetTutorialEnd says where it ends.
	/// </summary>
	public void BeginRound(bool tutorial)
	{
		ClearFollowers();
		Boost = 0f;
		HP = HPMax;
		TimeSinceBoost = float.NaN;
		TimeSinceObstacle = float.PositiveInfinity;
		IsDead = false;
		IsGameOver = false;
		Distance = 0f;
		AllowJump = true;
		Paused = true;
		megaBoostTimer = magnetTimer = scoreMultiplierTimer = 0f;
		tutorialEnd = tutorial ? float.PositiveInfinity : float.NegativeInfinity;
		Velocity = Vector2.zero;
		Runner = null;
		slidingDown = false;
		SetBubbleCounter(0);
		RunStats.Reset();

		if (Visuals != null) { Visuals.Animator.Play("Running"); }
	}

	/// <summary>
	/// Alive again with full HP, dropped onto the island from above its left end.
	/// </summary>
	public void Revive(Island island)
	{
		IsDead = false;
		IsGameOver = false;
		HP = HPMax;
		TimeSinceObstacle = 0f;
		Velocity = Vector2.zero;
		Runner = null;
		slidingDown = false;

		if (island != null)
		{
			Position = new Vector2(Mathf.Max(Position.x, island.LeftX + 1f), island.Position.y + island.Bounds.yMax + Radius + 1f);
		}
	}

	public void SetTutorialEnd(float x)
	{
		tutorialEnd = x;
	}

	protected override void Update()
	{
		if (Paused) { return; }

		float dt = Time.deltaTime;
		TimeSinceBoost += dt;
		TimeSinceObstacle += dt;
		megaBoostTimer -= dt;
		magnetTimer -= dt;
		scoreMultiplierTimer -= dt;

		if (IsDead)
		{
			deathTime += dt;
			IsGameOver = deathTime >= GameOverDelay;
			return;
		}

		HP = Mathf.Min(HPMax, HP + Features.HPRegen * dt);

		if (magnetTimer > 0f) { AttractFruit(dt); }

		base.Update();

		if (Visuals != null)
		{
			Visuals.Animator.SetBool("IsGrounded", IsGrounded);
			Visuals.Animator.SetFloat("VelocityY", Velocity.y);
		}
	}

	protected override void UpdateInputs()
	{
		bool jump = Input.GetButtonDown("Jump");
		bool dash = false;

		// Taps on the left half jump and on the right half dash, where the tutorial draws its
		// "Jump" and "Dash" buttons; taps on GUI controls are left to them.
		if (Input.GetMouseButtonUp(0) && GUIUtility.hotControl == 0)
		{
			if (Input.mousePosition.x < Screen.width * 0.5f) { jump = true; }
			else { dash = true; }
		}

		if (jump) { Jump(); }
		if (dash) { Dash(); }
	}

	public void Jump()
	{
		if (!AllowJump || !IsGrounded) { return; }

		Velocity = new Vector2(Velocity.x, Features.JumpSpeed);
		Runner = null;
		PlayMovementSound(JumpSound);
	}

	/// <summary>
	/// Spends one whole boost charge.
	/// </summary>
	public void Dash()
	{
		if (Boost < 1f || IsDashing) { return; }

		Boost -= 1f;
		TimeSinceBoost = 0f;
		PlayMovementSound(DashSound);

		if (OnDash != null) { OnDash(this); }
	}

	protected override void UpdatePhysics(float dt)
	{
		float speed = Mathf.Lerp(Features.RunSpeedMin, Features.RunSpeedMax, Distance / SpeedRampDistance);
		if (IsDashing) { speed *= DashSpeedFactor; }

		// Actor never moves on its own: the run speed is set here and gravity pulls while airborne.
		Velocity = new Vector2(speed, IsGrounded ? Velocity.y : Velocity.y - Gravity * dt);

		if (slidingDown)
		{
			// Against an island's side the hero can only drop, until the water takes it.
			Position += new Vector2(0f, Velocity.y * dt);
			if (IsInWater) { slidingDown = false; NotifyWaterState(true); }
			return;
		}

		base.UpdatePhysics(dt);
	}

	protected override bool NotifyCollision(Island island, Vector2 normal)
	{
		float fallSpeed = Velocity.y;
		PlayMovementSound(LandSound);

		bool result = base.NotifyCollision(island, normal);

		// A wall is no landing: the runner was dropped again, and the hero slides down the side.
		if (!IsGrounded)
		{
			Velocity = new Vector2(Velocity.x, fallSpeed);
			slidingDown = true;
		}

		return result;
	}

	protected override void NotifyMovement(Vector3 from, Vector3 to)
	{
		if (!TutorialActive && to.x > from.x)
		{
			Distance += (to.x - from.x) * (scoreMultiplierTimer > 0f ? ScoreMultiplier : 1f);
		}

		base.NotifyMovement(from, to);
	}

	/// <summary>
	/// Entering the water splashes; a bubble bounces the hero back up, otherwise it drowns.
	/// </summary>
	protected override void NotifyWaterState(bool inWater)
	{
		if (!inWater || IsDead) { return; }

		bool skip = BubbleCounter > 0;
		Water water = RequireWater();

		if (water != null)
		{
			Vector3 splash = new Vector3(Position.x, global::Water.WaterHeight, transform.position.z);
			water.AddRipple(splash, 0.5f, 4f, 1f, skip);
			water.PlaySplashSound(splash);
		}

		if (skip)
		{
			SetBubbleCounter(BubbleCounter - 1);
			Velocity = new Vector2(Velocity.x, Features.JumpSpeed);
		}
		else
		{
			Die();
		}
	}

	void Die()
	{
		IsDead = true;
		deathTime = 0f;
	}

	public HitResponses HitObstacle(DangerousObstacle obstacle)
	{
		if (IsDashing)
		{
			if (obstacle.Identifier == BrambleIdentifier) { RunStats.Increment("BramblesSmashed"); }

			return HitResponses.Destroy;
		}

		// No damage while dead, in the tutorial or just after a hit.
		if (IsDead || TutorialActive || TimeSinceObstacle < InvulnerableTime)
		{
			return HitResponses.Ignore;
		}

		TimeSinceObstacle = 0f;
		HP = Mathf.Max(0f, HP - 1f);
		PlayMovementSound(HitSound);

		if (HP <= 0f) { Die(); }

		return HitResponses.TakeDamage;
	}

	public void PickupFruit(Fruit fruit, bool spawnChain)
	{
		Boost = Mathf.Min(BoostMax, Boost + fruit.BoostGranted * Features.BoostPerFruit);

		if (OnFruit != null) { OnFruit(this, fruit); }

		// Hidden rather than released: the island gives pooled fruit back when it is recycled.
		fruit.gameObject.SetActive(false);
	}

	public void GrantMagnet()
	{
		magnetTimer = MagnetDuration;
	}

	public void GrantMegaBoost(float duration)
	{
		megaBoostTimer = duration;
	}

	public void GrantScoreMultiplier()
	{
		scoreMultiplierTimer = ScoreMultiplierDuration;
	}

	public void SetBubbleCounter(int count)
	{
		BubbleCounter = count;

		if (BubbleVisual != null) { BubbleVisual.SetActive(count > 0); }
	}

	void AttractFruit(float dt)
	{
		foreach (Fruit fruit in FindObjectsOfType<Fruit>())
		{
			Vector3 position = fruit.transform.position;

			if ((position - transform.position).sqrMagnitude < MagnetRadius * MagnetRadius)
			{
				fruit.transform.position = Vector3.MoveTowards(position, transform.position, MagnetSpeed * dt);
			}
		}
	}

	public void AddFollower(Follower follower)
	{
		follower.Target = this;
		follower.FollowerIndex = Followers.Count;
		follower.IslandCollection = IslandCollection;
		follower.Water = RequireWater();

		Followers.Add(follower);
	}

	public void ClearFollowers()
	{
		foreach (Follower follower in Followers)
		{
			if (follower != null) { Destroy(follower.gameObject); }
		}

		Followers.Clear();
	}

	public void NotifyRescue()
	{
		RunStats.Increment("AnimalsRescued");
	}

	public void PlayMovementSound(SoundGenerator sound)
	{
		if (sound != null) { sound.Play(transform.position); }
	}
}
