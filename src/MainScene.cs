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
	public MenuManager Menus;
	public UIResources UIResources;
	public SoundPlayer SoundPlayer;
	public MusicPlayer MusicPlayer;
	public PausedMenu PausedMenu;
	/// <summary>Inactive dialog templates: a yes/no question and a notice with one button.</summary>
	public ConfirmationButtons ConfirmationDialog, InformationDialog;
	public Water Water;
	public IslandCollection IslandCollection;
	public Island IslandPrefab;
	public Island StartIsland;
	public BiomeConfig Biome;

	public static MainScene Build()
	{
		var scene = new MainScene();
		scene.Camera = new GameObject("Main Camera").AddComponent<Camera>();
		scene.Camera.transform.position = new Vector3(0f, 2f, -20f);
		BuildSocial(scene);
		BuildAds(scene);
		BuildSound(scene);
		BuildMenus(scene);
		BuildIslands(scene);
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

	static void BuildSound(MainScene scene)
	{
		scene.SoundPlayer = new GameObject("SoundPlayer").AddComponent<SoundPlayer>();
		scene.MusicPlayer = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
		scene.MusicPlayer.MenuMusic = new AudioClip("menu music");
		scene.MusicPlayer.GameplayMusic = new AudioClip("gameplay music");
		new GameObject("SoundSourcePool").AddComponent<SoundSourcePool>();
	}

	public static SoundGenerator Sound(string clip)
	{
		var sound = ScriptableObject.CreateInstance<SoundGenerator>();
		sound.name = clip;
		sound.Clips = new[] { new AudioClip(clip) };
		sound.MinPitch = 0.95f;
		sound.MaxPitch = 1.05f;
		return sound;
	}

	public static UIStyle Style(string name, int fontSize, Texture2D background = null)
	{
		var style = ScriptableObject.CreateInstance<UIStyle>();
		style.name = name;
		style.Style.fontSize = fontSize;
		style.Style.normal.textColor = Color.white;
		style.Style.normal.background = background;
		return style;
	}

	/// <summary>
	/// The menu manager with the shared UI resources, and the menus it shows. Menus draw their
	/// buttons as a frame, an icon and a label; textures are named after what they show.
	/// </summary>
	static void BuildMenus(MainScene scene)
	{
		var go = new GameObject("Menus");
		var res = go.AddComponent<UIResources>();
		res.WindowFrame = Style("WindowFrame", 24, new Texture2D(64, 64) { name = "window" });
		res.LabelFont = Style("LabelFont", 16);
		res.ItemFrame = Style("ItemFrame", 16, new Texture2D(64, 64) { name = "frame" });
		res.WhitePanel = Style("WhitePanel", 16, new Texture2D(16, 16) { name = "panel" });
		res.ItemSelected = Style("ItemSelected", 16, new Texture2D(64, 64) { name = "selected frame" });
		res.ButtonClick = Sound("click");
		scene.UIResources = res;
		scene.Menus = go.AddComponent<MenuManager>();
		scene.Menus.DefaultResources = res;

		var paused = new GameObject("PausedMenu").AddComponent<PausedMenu>();
		paused.transform.parent = go.transform;
		paused.MenuButton = new Texture2D(128, 128) { name = "home" };
		paused.ResumeButton = new Texture2D(128, 128) { name = "play" };
		paused.DimBackground = new Texture2D(4, 4) { name = "dim" };
		paused.LabelContent = new GUIContent("paused");
		paused.LabelFont = Style("PausedFont", 48);
		paused.MusicPlayer = scene.MusicPlayer;
		scene.PausedMenu = paused;

		scene.ConfirmationDialog = Dialog(go, "ConfirmationButtons", new GUIContent("yes", new Texture2D(128, 128) { name = "tick" }), new GUIContent("no", new Texture2D(128, 128) { name = "cross" }));
		scene.InformationDialog = Dialog(go, "InformationButtons", new GUIContent("ok", new Texture2D(128, 128) { name = "tick" }), new GUIContent());
	}

	static ConfirmationButtons Dialog(GameObject parent, string name, GUIContent confirm, GUIContent cancel)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.parent = parent.transform;
		var dialog = go.AddComponent<ConfirmationButtons>();
		dialog.ConfirmContent = confirm;
		dialog.CancelContent = cancel;
		dialog.Description = new GUIContent("");
		dialog.DescriptionText = Style("DescriptionFont", 20);
		return dialog;
	}

	static T Make<T>(string name, Transform parent = null) where T : Component
	{
		var o = new GameObject(name);
		if (parent != null) o.transform.parent = parent;
		return o.AddComponent<T>();
	}

	/// <summary>The water line, the island prefab and biome, and the collection with the permanent start island.</summary>
	static void BuildIslands(MainScene scene)
	{
		var water = new GameObject("Water");
		water.transform.position = new Vector3(0f, -2f, 0f);
		scene.Water = water.AddComponent<Water>();

		scene.Biome = Make<BiomeConfig>("Biome");
		scene.Biome.BlockMaterial = new Material(Shader.Find("Island/Block")) { name = "block" };
		scene.Biome.GrassMaterial = new Material(Shader.Find("Island/Grass")) { name = "grass" };
		scene.Biome.GrassEdgeMaterial = new Material(Shader.Find("Island/GrassEdge")) { name = "grass edge" };

		var prefab = Engine.Prefab("Island");
		scene.IslandPrefab = prefab.AddComponent<Island>();
		scene.IslandPrefab.Biome = scene.Biome;
		prefab.AddComponent<MeshFilter>();
		prefab.AddComponent<MeshRenderer>();
		prefab.AddComponent<IslandVisual>();

		scene.IslandCollection = Make<IslandCollection>("Islands");
		scene.IslandCollection.UnloadDistance = 40f;

		// The start island runs from x -20 to 10 at height 0.
		var builder = Make<IslandBuilder>("Start Island Builder");
		builder.EmptyIslandPefab = scene.IslandPrefab;
		builder.AddSurfaceVertex(0, 0);
		builder.AddSurfaceVertex(30, 0);
		scene.StartIsland = builder.Finish(new Vector2(-20f, 0f)).Island;
		scene.StartIsland.IsPermanent = true;
		scene.IslandCollection.Add(scene.StartIsland);
	}
}
