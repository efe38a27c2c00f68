using UnityEngine;

/// <summary>
/// Generates the level ahead of the hero: the tutorial islands first while the tutorial is on,
/// then random sequences from the SequenceTable. Islands follow each other from StartIsland on, are
/// registered in the IslandCollection, take the biome of their stretch of the level, and their
/// paths are linked over the water by a jump.
/// </summary>
public class Composer : MonoBehaviour
{
	public BiomeConfig[] Biomes;
	public IslandCollection IslandCollection;
	public SequenceTable SequenceTable;
	public BaseTutorial[] Tutorials;
	public Island StartIsland;

	/// <summary>
	/// Islands are generated while the last one ends less than this far ahead of the hero.
	/// </summary>
	public float Lookahead = 60f;

	/// <summary>
	/// A tutorial island is repeated or followed only once the hero is this close to its end, so
	/// its task is done by then.
	/// </summary>
	public float TutorialLookahead = 5f;

	public float BiomeLength = 300f;

	private Animal hero;
	private bool isRunning;
	private int tutorialIndex;
	private BaseTutorial tutorial;
	private Sequence sequence;
	private Island lastIsland;
	private int endY;

	public void BeginRound(Animal hero, bool withTutorial)
	{
		EndRound();

		this.hero = hero;
		tutorialIndex = withTutorial ? 0 : Tutorials.Length;
		lastIsland = StartIsland;
		endY = Mathf.RoundToInt(StartIsland.Pathing[StartIsland.Pathing.Length - 1].LocalPosition.y);
		isRunning = true;

		Generate();
	}

	public void EndRound()
	{
		if (tutorial != null) { tutorial.Deactivate(); }
		if (sequence != null) { sequence.Deactivate(); }

		tutorial = null;
		sequence = null;
		isRunning = false;
	}

	protected void Update()
	{
		if (isRunning) { Generate(); }
	}

	void Generate()
	{
		while (tutorial != null ? hero.Position.x > lastIsland.RightX - TutorialLookahead : lastIsland.RightX < hero.Position.x + Lookahead)
		{
			Append(GenerateNext());
		}
	}

	IslandBuilder.Result GenerateNext()
	{
		if (tutorial != null && tutorial.IsDone)
		{
			tutorial.Deactivate();
			tutorial = null;
			tutorialIndex++;
		}

		if (tutorial == null && tutorialIndex < Tutorials.Length)
		{
			tutorial = Tutorials[tutorialIndex];
			tutorial.Activate(this, hero);
		}

		if (tutorial != null)
		{
			// Tutorial islands follow each other without a gap, so they need no jump; an unfinished
			// one comes again.
			IslandBuilder.Result result = tutorial.Generate(Mathf.CeilToInt(lastIsland.RightX), Mathf.RoundToInt(StartIsland.Position.y));
			endY = result.EndY;
			return result;
		}

		if (sequence == null || sequence.IsDone())
		{
			if (sequence != null) { sequence.Deactivate(); }

			sequence = SequenceTable.GetRandomSequence();
			sequence.Activate();
		}

		IslandBuilder.Result next = sequence.Generate(endY, new Vector2(lastIsland.RightX, StartIsland.Position.y));
		endY = next.EndY;
		return next;
	}

	void Append(IslandBuilder.Result result)
	{
		Island island = result.Island;

		if (Biomes != null && Biomes.Length > 0)
		{
			island.Biome = Biomes[Mathf.Abs(Mathf.FloorToInt(island.Position.x / BiomeLength)) % Biomes.Length];
			island.NotifyChanged(Island.ChangedFlags.Biome);
		}

		IslandCollection.Add(island);

		PathingNode last = lastIsland.Pathing[lastIsland.Pathing.Length - 1];
		last.Next = island.Pathing[0];
		last.Transition = PathingNode.Transitions.Jump;

		lastIsland = island;
	}
}
