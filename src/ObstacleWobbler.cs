/*
 * Rocks obstacles about their z axis in a decaying sine when the hero passes them or dashes. The
 * component follows the GameManager's current hero, moving its movement and dash subscriptions
 * whenever the hero changes. Those handlers call BeginWobble to queue WobbleInstance records.
 * Update animates each queued record from its start time and drops it once its time runs out or
 * its obstacle is gone.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ObstacleWobbler : MonoBehaviour
{
	[Serializable]
	public class WobbleInstance
	{
		public Obstacle Obstacle;
		public float AmountModifier;		// added to the wobble amount
		public float StartTime;
		public float DurationFactor = 1.0f;
		public float CountFactor = 1.0f;
		public float AmountFactor = 1.0f;
		public float TimePower = 1.0f;
		
		/// <summary>
		/// Base amount scaled, then offset: amount 10 with factor -1 and modifier -6 gives -16.
		/// </summary>
		public float WobbleAmount
		{
			get
			{
				return Obstacle.WobbleAmount * AmountFactor + AmountModifier;
			}
		}
		public Quaternion StartRotation
		{
			get
			{
				return Obstacle.StartRotation;
			}
		}
	}
	
	public GameManager Game;
	
	public float Duration = 1.0f;
	public int WobbleCount = 4;
	public float WobbleFactor = -1.0f;
	
	public List<WobbleInstance> Wobbles = new List<WobbleInstance>();
	
	private Animal hero;
	
    void Start()
    {
        if (Game == null)
		{
			Game = GameObject.FindObjectOfType<GameManager>();
		}
    }
	
	void OnDisable()
	{
		SetHero(null);
	}
	
	void SetHero(Animal animal)
	{
		if (hero == animal)
		{
			return;
		}
		if (hero != null)
		{
			hero.OnMovement -= Hero_Movement;
			hero.OnDash -= Hero_Dash;
		}
		hero = animal;
		if (hero != null)
		{
			hero.OnMovement += Hero_Movement;
			hero.OnDash += Hero_Dash;
		}
	}
	
	void Update()
	{
		// Runs every frame so subscriptions follow a replaced hero; SetHero returns early when the
		// hero is unchanged.
		SetHero(this.Game.Hero);
		
		for (int i = 0; i < Wobbles.Count; i++)
		{
			if (Wobbles[i].Obstacle == null)
			{
				// A destroyed obstacle compares equal to null in Unity, and i-- keeps the index on
				// the entry shifted into this slot.
				Wobbles.RemoveAt(i--);
				continue;
			}
			
			WobbleInstance instance = Wobbles[i];
			Obstacle obstacle = instance.Obstacle;
			
			float t = Mathf.Clamp01((Time.time - instance.StartTime) / (Duration * instance.DurationFactor));
			
			// Angle = sin(t·3.14·count) × (1 − t^power) × amount × WobbleFactor. With 4 wobbles it
			// swings through about four half-waves, and the envelope reaches 0 at t = 1, leaving
			// the start rotation.
			obstacle.transform.localRotation = Quaternion.AngleAxis(Mathf.Sin(t * 3.14f * WobbleCount * instance.CountFactor) * (1.0f - Mathf.Pow(t, instance.TimePower)) * (instance.WobbleAmount * WobbleFactor), Vector3.forward) * instance.StartRotation;
			
			if (t >= 1.0f)
			{
				Wobbles.RemoveAt(i--);
				continue;
			}
		}
	}
	
	public ObstacleWobbler.WobbleInstance BeginWobble(Obstacle obstacle)
	{
		// If there's one already...
		for (int i = 0; i < Wobbles.Count; i++)
		{
			if (Wobbles[i].Obstacle == obstacle)
			{
				// Just reset it
				Wobbles[i].Obstacle.transform.localRotation = Wobbles[i].StartRotation;
				// Restores the rotation before dropping the entry, so the new wobble starts from
				// rest rather than mid-swing.
				Wobbles.RemoveAt(i--);
			}
		}

		WobbleInstance instance = new WobbleInstance
		{
			Obstacle = obstacle,
			StartTime = Time.time
		};
		Wobbles.Add(instance);
		return instance;
	}
	
	void Hero_Movement(Actor actor, Vector2 from, Vector2 to)
	{
		if (actor.Runner == null)
		{
			return;
		}
		// Passing obstacles do not wobble while a dash is running.
		if (actor is Animal && ((Animal)actor).TimeSinceBoost < ((Animal)actor).DashDuration)
		{
			return;
		}
		
		Island island = actor.Runner.Island;
		foreach (Obstacle o in island.Obstacles)
		{
			if (o.WobbleAmount == 0.0f)
			{
				continue;
			}
			Vector3 op = o.transform.position;
			
			// Only obstacles whose x the actor crossed left to right during this move are wobbled.
			if (from.x < op.x && to.x >= op.x)
			{
				BeginWobble(o);
			}
		}
	}
	
	void Hero_Dash(Animal actor)
	{
		// Every obstacle from 10 units behind to 100 ahead of the hero gets a shorter, reversed
		// wobble: half duration, a quarter of the count, negated amount plus -6. Zero-amount
		// obstacles are not skipped here, so they still swing by -6.
		using (var iter = Game.IslandCollection.FindChunksInRange(hero.Position.x - 10.0f, hero.Position.x + 100.0f))
		{
			for (int i = 0; i < iter.Count; i++)
			{
				Island island = iter[i];

				for (int j = 0; j < island.Obstacles.Length; j++)
				{
					Obstacle o = island.Obstacles[j];
					WobbleInstance info = BeginWobble(o);
					
					info.AmountFactor = -1.0f;
					info.CountFactor = 0.25f;
					info.DurationFactor = 0.5f;
					info.TimePower = 1.0f;
					info.AmountModifier = -6.0f;
				}
			}
		}
	}
}
