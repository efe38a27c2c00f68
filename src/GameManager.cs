using System;
using UnityEngine;

/// <summary>
/// Runs the rounds: puts the hero in the start cage, starts the islands, the chef and the
/// tutorials, counts the round's fruit and banks it when the round ends.
/// </summary>
public class GameManager : MonoBehaviour
{
	public Animal Hero;
	public Chef Chef;
	public StartCage StartCage;
	public Composer Composer;
	public IslandCollection IslandCollection;
	public InGameUI InGameUI;
	public UnlocksManager UnlocksManager;

	public Action<Animal, Fruit> OnFruit;

	private int bankedFruit;
	private bool inRound;
	private bool tutorialPending;

	/// <summary>
	/// Whole metres run this round.
	/// </summary>
	public int Score { get { return Hero != null ? Mathf.FloorToInt(Hero.Distance) : 0; } }

	public int GameFruit { get; private set; }
	public int ReviveCount { get; private set; }

	public bool IsTutorialActive { get { return Hero != null && Hero.TutorialActive; } }

	/// <summary>
	/// The tutorial of the island the hero runs on; the previous one keeps fading out.
	/// </summary>
	public BaseTutorial CurrentlyRunningTutorial { get; private set; }
	public BaseTutorial PreviousRunningTutorial { get; private set; }

	protected void Start()
	{
		Hero.OnFruit += Hero_OnFruit;
		Hero.OnRunnerChanged += Hero_RunnerChanged;

		if (InGameUI == null) { InGameUI = FindObjectOfType<InGameUI>(); }
		if (InGameUI != null) { OnFruit += InGameUI.Game_OnFruit; }

		LoadSelectedAnimal();
	}

	protected void Update()
	{
		// Passing the tutorial's end finishes it for good.
		if (inRound && tutorialPending && !Hero.Paused && !Hero.TutorialActive)
		{
			tutorialPending = false;
			UnlocksManager.NotifyTutorialFinished();
		}
	}

	public void BeginRound()
	{
		GameFruit = 0;
		bankedFruit = 0;
		ReviveCount = 0;
		tutorialPending = UnlocksManager.IsTutorialEnabled;
		SetRunningTutorial(null);
		PreviousRunningTutorial = null;

		Hero.BeginRound(tutorialPending);
		IslandCollection.BeginRound(Hero.transform);
		Composer.BeginRound(Hero, tutorialPending);
		StartCage.BeginRound(Hero);
		Chef.BeginRound(Hero);

		inRound = true;
	}

	/// <summary>
	/// Banks the round's fruit; the score, hero and chef stay as they are for the end screen.
	/// </summary>
	public void EndRound()
	{
		IslandCollection.EndRound();

		UnlocksManager.AddFruitCurrency(GameFruit - bankedFruit, UnlocksManager.FruitIncomeDomains.Gathered);
		bankedFruit = GameFruit;

		if (UnlocksManager.TutorialState == UnlocksManager.TutorialStates.OneRound)
		{
			UnlocksManager.NotifyTutorialFinished();
		}

		inRound = false;
	}

	/// <summary>
	/// Back to the start: the hero in the cage, the chef asleep, no followers or tutorial.
	/// </summary>
	public void Reset()
	{
		if (inRound) { EndRound(); }

		Composer.EndRound();
		Chef.EndRound();
		Hero.ClearFollowers();
		Hero.Paused = true;
		StartCage.Bind(Hero);
		SetRunningTutorial(null);
		PreviousRunningTutorial = null;
	}

	public void Restart()
	{
		Reset();
		BeginRound();
	}

	/// <summary>
	/// Goes on with the same round, the hero dropped onto the first island ahead.
	/// </summary>
	public void Revive()
	{
		ReviveCount++;
		inRound = true;
		IslandCollection.UnloadFrontier = Hero.transform;

		Island ahead = null;
		foreach (Island island in IslandCollection.Islands)
		{
			if (island.RightX > Hero.Position.x && (ahead == null || island.LeftX < ahead.LeftX)) { ahead = island; }
		}

		Hero.Revive(ahead);
	}

	public float GetTutorialUIActivation<T>(float duration, float offset) where T : BaseTutorial
	{
		if (CurrentlyRunningTutorial is T) { return CurrentlyRunningTutorial.GetUIActivation(duration, offset); }
		if (PreviousRunningTutorial is T) { return PreviousRunningTutorial.GetUIActivation(duration, offset); }

		return 0f;
	}

	void SetRunningTutorial(BaseTutorial tutorial)
	{
		if (tutorial == CurrentlyRunningTutorial) { return; }

		if (CurrentlyRunningTutorial != null)
		{
			CurrentlyRunningTutorial.NotifyUIActive(false);
			PreviousRunningTutorial = CurrentlyRunningTutorial;
		}

		CurrentlyRunningTutorial = tutorial;

		if (tutorial != null) { tutorial.NotifyUIActive(true); }
	}

	void Hero_RunnerChanged(Actor actor, IslandRunner oldRunner, IslandRunner newRunner)
	{
		if (inRound && newRunner != null)
		{
			SetRunningTutorial(newRunner.Island.Tutorial);
		}
	}

	void Hero_OnFruit(Animal animal, Fruit fruit)
	{
		GameFruit += fruit.FruitGranted;

		if (OnFruit != null) { OnFruit(animal, fruit); }
	}

	public void SetStartHero(UnlockAnimal animal)
	{
		SyncedPlayerPrefs.SetString(UnlocksManager.CurrentAnimalPrefsKey, animal.Identifier);
		SyncedPlayerPrefs.Save();
	}

	/// <summary>
	/// The stored selection if it is unlocked, else the first unlocked animal, else null.
	/// </summary>
	public UnlockAnimal GetSelectedStartAnimal()
	{
		string identifier = SyncedPlayerPrefs.GetString(UnlocksManager.CurrentAnimalPrefsKey, string.Empty);
		UnlockAnimal first = null;

		foreach (UnlockAnimal animal in UnlocksManager.Animals)
		{
			if (!animal.Unlocked) { continue; }
			if (animal.Identifier == identifier) { return animal; }
			if (first == null) { first = animal; }
		}

		return first;
	}

	public void LoadSelectedAnimal()
	{
		UnlockAnimal animal = GetSelectedStartAnimal();

		if (animal != null) { ChangeHeroVariant(animal); }
	}

	/// <summary>
	/// Gives the hero the animal's model, name and features with its current upgrade levels.
	/// </summary>
	public void ChangeHeroVariant(UnlockAnimal animal)
	{
		if (Hero.Visuals != null) { Destroy(Hero.Visuals.gameObject); }

		Hero.Visuals = Instantiate(animal.Visuals);
		Hero.Visuals.transform.parent = Hero.transform;
		Hero.Visuals.transform.localPosition = Vector3.zero;
		Hero.Visuals.transform.localRotation = Quaternion.identity;

		Hero.name = animal.name;
		Hero.Features = animal.Archetype.GetFeatures(animal.UpgradeLevels);

		if (!inRound) { StartCage.Bind(Hero); }
	}
}
