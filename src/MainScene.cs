using UnityEngine;

/// <summary>
/// The start: builds in code what the Unity scene and its prefabs hold, in their plainest working
/// form. The host program and the tests call Build, then drive the frame loop.
/// </summary>
public class MainScene
{
	public Camera Camera;
	public Social Social;
	public DORDETEC.GamingConfig GamingConfig;
	public AdvertManager Adverts;

	public static MainScene Build()
	{
		var scene = new MainScene();
		scene.Camera = new GameObject("Main Camera").AddComponent<Camera>();
		scene.Camera.transform.position = new Vector3(0f, 2f, -20f);
		BuildSocial(scene);
		BuildAds(scene);
		return scene;
	}

	/// <summary>
	/// The GamingConfig resource with the achievement and leaderboard ids the game names, and the
	/// Social manager, which logs in silently on Start.
	/// </summary>
	static void BuildSocial(MainScene scene)
	{
		var config = Engine.Prefab("GamingConfig").AddComponent<DORDETEC.GamingConfig>();
		config.Achievements = new[] {
			Achievement("AllAnimals", 8), Achievement("AllUpgrades", 1),
			Achievement("FruitTotal0", 100), Achievement("FruitTotal1", 500), Achievement("FruitTotal2", 1000),
			Achievement("FruitTotal3", 5000), Achievement("FruitTotal4", 10000),
		};
		config.Leaderboards = new[] { new DORDETEC.GamingConfig.Leaderboard { LeaderboardId = "Main", GooglePlayId = "Main", IOSGameCenterId = "Main" } };
		Resources.Register("DORDETEC/GamingConfig", config.gameObject);
		scene.GamingConfig = config;
		scene.Social = new GameObject("Social").AddComponent<Social>();
	}

	/// <summary>The rewarded-video manager.</summary>
	static void BuildAds(MainScene scene)
	{
		scene.Adverts = new GameObject("Adverts").AddComponent<AdvertManager>();
	}

	static DORDETEC.GamingConfig.Achievement Achievement(string id, int target)
	{
		return new DORDETEC.GamingConfig.Achievement { AchievementId = id, TargetValue = target, GooglePlayId = id, IOSGameCenterId = id };
	}
}
