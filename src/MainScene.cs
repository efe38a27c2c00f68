/*
 * Builds the whole game as plain GameObjects and components, with no scene file. Build runs its
 * builders in a fixed order, because each stores what it makes in MainScene's fields and later
 * builders read them. The unlocks take the dialogs from BuildMenus, the themes take the biome from
 * BuildIslands, the screens link the game, store, themes and water, and the ads need the store and
 * the HUD. Objects whose components need their fields when they wake are created inactive, filled
 * in, then activated. Small helpers make textures, styles, sounds, child objects and prefab parts
 * with fixed names and settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The start: builds in code what the Unity scene and its prefabs hold, in their plainest working
/// form. The host program and the tests call Build, then drive the frame loop.
/// </summary>
public class MainScene
{
	/// <summary>
	/// The main camera. The camera manager and theme manager receive it, and the animal select
	/// camera starts at its position.
	/// </summary>
	public Camera Camera;
	public Social Social;
	public DORDETEC.GamingConfig GamingConfig;
	public AdvertManager Adverts;
	public InterstitialManager Interstitials;
	public MenuManager Menus;
	public UIResources UIResources;
	public SoundPlayer SoundPlayer;
	public MusicPlayer MusicPlayer;
	public PausedMenu PausedMenu;
	/// <summary>Inactive dialog templates: a yes/no question and a notice with one button.</summary>
	public ConfirmationButtons ConfirmationDialog, InformationDialog;
	public MainMenu MainMenu;
	public InGameUI InGameUI;
	public TapToBreakMenu TapToBreakMenu;
	public EndGameUI EndGameUI;
	public OptionsMenu OptionsMenu;
	public AnimalSelectListMenu AnimalSelectMenu;
	public ShopMenu ShopMenu;
	public QualityManager QualityManager;
	public ThemeManager ThemeManager;
	public Store Store;
	public WaterVisual WaterVisual;
	public Water Water;
	public IslandCollection IslandCollection;
	/// <summary>
	/// Given to every island builder here as its empty-island prefab.
	/// </summary>
	public Island IslandPrefab;
	/// <summary>
	/// Marked permanent and added to the collection. It goes to the composer, and to the theme
	/// manager as the only island it repaints.
	/// </summary>
	public Island StartIsland;
	/// <summary>
	/// The default biome: the composer's only biome and the Paradise theme's biome.
	/// </summary>
	public BiomeConfig Biome;
	public GameManager Game;
	public UnlocksManager UnlocksManager;
	/// <summary>
	/// Built in BuildGame. Its run stats drive the stat achievements.
	/// </summary>
	public Animal Hero;
	public Chef Chef;
	public StartCage StartCage;
	public Composer Composer;
	public CameraManager CameraManager;
	public BackdropManager Backdrop;
	/// <summary>
	/// Filled through ObstaclePrefab's out parameter in BuildGame, then used by the decoration
	/// table and the tutorials.
	/// </summary>
	public Obstacle BramblePrefab, HivePrefab, CagePrefab, FruitPrefab, BubblePrefab, MagnetPrefab, MegaBoostPrefab, ScoreMultiplierPrefab;
	public FollowerAnimal FollowerPrefab;

	/// <summary>
	/// Returns the filled scene, and callers reach every built object through its fields. The calls
	/// below must keep each builder after the builders whose fields it reads.
	/// </summary>
	public static MainScene Build()
	{
		var scene = new MainScene();
		// At z -20 with no rotation, the camera looks along +z toward the islands near z 0 and the
		// backdrop at z 40.
		scene.Camera = new GameObject("Main Camera").AddComponent<Camera>();
		scene.Camera.transform.position = new Vector3(0f, 2f, -20f);
		BuildSocial(scene);
		// Sound comes before the menus, because the paused menu takes the music player.
		BuildSound(scene);
		// Menus come before the animals, because the unlocks manager takes the menu manager and
		// both dialog templates.
		BuildMenus(scene);
		// Islands come before the animals, whose Paradise theme reuses the default biome, and
		// before the water effects, which hang off the water made there.
		BuildIslands(scene);
		BuildWaterEffects(scene);
		// This also builds the themes and the store, which the game, the screens and the ads use
		// later.
		BuildAnimals(scene);
		BuildGame(scene);
		// Achievements come after the game, which creates the hero whose run stats they follow,
		// and after the unlocks that list the animals.
		BuildAchievements(scene);
		BuildScreens(scene);
		// Ads come last, because they link the store and the in-game HUD that BuildScreens made.
		BuildAds(scene);
		return scene;
	}

	/// <summary>
	/// The GamingConfig resource with the achievement and leaderboard ids the game names, and the
	/// Social manager, which logs in silently on Start.
	/// </summary>
	static void BuildSocial(MainScene scene)
	{
		// Registered under a resource path, so a load by that path returns this instance.
		// BuildAchievements fills in its achievements later.
		var config = Engine.Prefab("GamingConfig").AddComponent<DORDETEC.GamingConfig>();
		// A single leaderboard, with the same id on both platforms.
		config.Leaderboards = new[] { new DORDETEC.GamingConfig.Leaderboard { LeaderboardId = "Main", GooglePlayId = "Main", IOSGameCenterId = "Main" } };
		Resources.Register("DORDETEC/GamingConfig", config.gameObject);
		scene.GamingConfig = config;
		// The end-of-round screen receives this manager in BuildScreens.
		scene.Social = new GameObject("Social").AddComponent<Social>();
	}

	/// <summary>
	/// The rewarded-video manager, and the interstitial manager that the HUD asks for an ad when a
	/// round starts.
	/// </summary>
	static void BuildAds(MainScene scene)
	{
		scene.Adverts = new GameObject("Adverts").AddComponent<AdvertManager>();
		var go = new GameObject("Interstitials");
		// Inactive while its fields are set, so its Awake and OnEnable see the values below.
		go.SetActive(false);
		var ads = scene.Interstitials = go.AddComponent<InterstitialManager>();
		// The store exists by now: BuildStore ran inside BuildAnimals.
		ads.Shop = scene.Store;
		ads.AttemptsBeforeFirstAd = 3;
		ads.SecondsBetweenAds = 120;
		ads.LoadRetryCooldown = 30f;
		// One id serves both platforms.
		ads.AndroidInterstitialId = ads.iOSInterstitialId = "interstitial";
		// The HUD asks for the ads, so it needs this manager. It exists because BuildScreens ran
		// first.
		scene.InGameUI.Interstitials = ads;
		go.SetActive(true);
	}

	static DORDETEC.GamingConfig.Achievement Achievement(string id, int target)
	{
		// The same id fills the achievement id and both platform ids.
		return new DORDETEC.GamingConfig.Achievement { AchievementId = id, TargetValue = target, GooglePlayId = id, IOSGameCenterId = id };
	}

	static void BuildSound(MainScene scene)
	{
		scene.SoundPlayer = new GameObject("SoundPlayer").AddComponent<SoundPlayer>();
		scene.MusicPlayer = new GameObject("MusicPlayer").AddComponent<MusicPlayer>();
		scene.MusicPlayer.MenuMusic = new AudioClip("menu music");
		scene.MusicPlayer.GameplayMusic = new AudioClip("gameplay music");
		// The pool object is created but kept in no field.
		new GameObject("SoundSourcePool").AddComponent<SoundSourcePool>();
	}

	public static SoundGenerator Sound(string clip)
	{
		// Each call makes a new asset, so two sounds with the same clip name are still separate
		// objects. Pitch is bounded to 0.95 to 1.05.
		var sound = ScriptableObject.CreateInstance<SoundGenerator>();
		sound.name = clip;
		sound.Clips = new[] { new AudioClip(clip) };
		sound.MinPitch = 0.95f;
		sound.MaxPitch = 1.05f;
		return sound;
	}

	public static UIStyle Style(string name, int fontSize, Texture2D background = null)
	{
		// Each call makes a new asset with white text. The background, when given, shows in the
		// normal state.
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
		// The resources sit on the same object as the MenuManager, which takes them as its
		// defaults.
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
		// The paused menu is parented under the menus object, like the dialogs and the screens.
		paused.transform.parent = go.transform;
		paused.MenuButton = new Texture2D(128, 128) { name = "home" };
		paused.ResumeButton = new Texture2D(128, 128) { name = "play" };
		paused.DimBackground = new Texture2D(4, 4) { name = "dim" };
		paused.LabelContent = new GUIContent("paused");
		paused.LabelFont = Style("PausedFont", 48);
		// BuildSound has already made the music player this menu is given.
		paused.MusicPlayer = scene.MusicPlayer;
		scene.PausedMenu = paused;

		// Both dialogs confirm with a tick texture. The information dialog gets an empty
		// GUIContent for its cancel button.
		scene.ConfirmationDialog = Dialog(go, "ConfirmationButtons", new GUIContent("yes", new Texture2D(128, 128) { name = "tick" }), new GUIContent("no", new Texture2D(128, 128) { name = "cross" }));
		scene.InformationDialog = Dialog(go, "InformationButtons", new GUIContent("ok", new Texture2D(128, 128) { name = "tick" }), new GUIContent());
	}

	static Texture2D Tex(string name, int width = 128, int height = 128)
	{
		// Default size is 128 by 128. Picture reuses the name for its child object.
		return new Texture2D(width, height) { name = name };
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		// The new object sits under the parent's transform, and the added component is returned.
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static Image Picture(GameObject parent, Texture2D texture)
	{
		// The image's object takes the texture's name.
		var image = Child<Image>(parent, texture.name);
		image.Texture = texture;
		return image;
	}

	/// <summary>
	/// The game's screens: main menu (the first), in-game HUD, tap to break free, end of round,
	/// options, animal select, shop and worlds, and the overlay with the fruit counter and the
	/// home/pause button. They are made inactive and woken together once linked.
	/// </summary>
	static void BuildScreens(MainScene scene)
	{
		var go = new GameObject("Screens");
		go.SetActive(false);
		// Parented under the menu manager, next to the paused menu and the dialogs.
		go.transform.parent = scene.Menus.transform;

		// Four quality levels, low and high each with and without 4x MSAA, set before the quality
		// manager is created.
		QualitySettings.names = new[] { "LowNoAA", "LowMSAAx4", "HighNoAA", "HighMSAAx4" };
		scene.QualityManager = new GameObject("QualityManager").AddComponent<QualityManager>();
		new GameObject("VibrationManager").AddComponent<VibrationManager>();
		// The water visual shares the water's object, and is handed to the HUD and the theme
		// manager below.
		scene.WaterVisual = scene.Water.gameObject.AddComponent<WaterVisual>();
		scene.WaterVisual.Water = scene.Water;
		// Five separate water materials, each from its own shader.
		scene.WaterVisual.BackgroundMaterial = new Material(Shader.Find("Water/Background")) { name = "water background" };
		scene.WaterVisual.MidgroundMaterial = new Material(Shader.Find("Water/Midground")) { name = "water midground" };
		scene.WaterVisual.ForegroundMaterial = new Material(Shader.Find("Water/Foreground")) { name = "water foreground" };
		scene.WaterVisual.StripeMaterial = new Material(Shader.Find("Water/Stripe")) { name = "water stripe" };
		scene.WaterVisual.FrontMaterial = new Material(Shader.Find("Water/Front")) { name = "water front" };

		var main = scene.MainMenu = Child<MainMenu>(go, "MainMenu");
		var game = scene.InGameUI = Child<InGameUI>(go, "InGameUI");
		var tap = scene.TapToBreakMenu = Child<TapToBreakMenu>(go, "TapToBreakMenu");
		var end = scene.EndGameUI = Child<EndGameUI>(go, "EndGameUI");
		var options = scene.OptionsMenu = Child<OptionsMenu>(go, "OptionsMenu");
		var animals = scene.AnimalSelectMenu = Child<AnimalSelectListMenu>(go, "AnimalSelectMenu");
		var shop = scene.ShopMenu = Child<ShopMenu>(go, "ShopMenu");
		// The themes menu and the overlay are kept in no scene field. They are reached through the
		// main menu, the overlay list and the end screen's links.
		var themes = Child<UnlockThemesMenu>(go, "ThemesMenu");
		var overlay = Child<Overlay>(go, "Overlay");
		// One fruit texture is shared by the HUD's zoomer, the animal select menu and the overlay.
		var fruit = Tex("fruit", 64, 64);

		main.Game = scene.Game;
		main.Title = Picture(main.gameObject, Tex("title", 1024, 512));
		// One sign-in texture serves both platforms' login buttons.
		main.LoginButtonGameCenter = main.LoginButtonGooglePlay = Tex("sign in", 256, 128);
		main.LoginLoading = Tex("loading", 64, 64);
		main.OptionsButton = Tex("gear");
		main.AchievementsButton = Tex("trophy");
		main.LeaderboardsButton = Tex("podium");
		main.PlayButton = Tex("play arrow", 256, 256);
		main.AnimalsButton = Tex("paw");
		main.ThemesButton = Tex("globe");
		main.ShopButton = Tex("basket");
		main.OptionsMenu = options;
		main.ThemesMenu = themes;
		main.ShopMenu = shop;
		main.GameUI = game;
		main.AnimalSelectList = animals;

		game.Game = scene.Game;
		game.MusicPlayer = scene.MusicPlayer;
		game.BoostCapacity = Tex("dash empty", 64, 64);
		game.BoostCharging = Tex("dash charging", 64, 64);
		game.BoostReady = Tex("dash ready", 64, 64);
		game.BoostProgressMaterial = new Material(Shader.Find("UI/Progress")) { name = "dash progress" };
		game.BoostY = 0.05f;
		game.BoostHeight = 50f;
		game.HeartBackground = Tex("heart empty", 64, 64);
		game.HeartForeground = Tex("heart", 64, 64);
		game.HeartProgressMaterial = new Material(Shader.Find("UI/Progress")) { name = "heart progress" };
		game.ScoreFont = Style("ScoreFont", 32);
		game.FruitFont = Style("FruitFont", 24);
		game.TapToBreakUI = tap;
		game.EndGameUI = end;
		game.PausedUI = scene.PausedMenu;
		// The zoomer is a child of the HUD object and shows the shared fruit icon.
		game.FruitZoomer = Child<FruitZoomer>(game.gameObject, "FruitZoomer");
		game.FruitZoomer.FruitIcon = fruit;
		game.Water = scene.WaterVisual;
		game.AdShowDelay = 1f;
		// Back-link: BuildGame made the game manager without a HUD, so it gets the HUD here.
		scene.Game.InGameUI = game;

		tap.TapFont = Style("TapFont", 40);
		// The tap screen and the HUD point at each other.
		tap.InGameUI = game;

		end.Social = scene.Social;
		end.TryAgainTrophy = Tex("try again trophy", 256, 256);
		end.BestTrophy = Tex("best trophy", 256, 256);
		end.DailyBestTrophy = Tex("daily best trophy", 256, 256);
		end.FruitIcons = new[] { Tex("apple", 64, 64), Tex("banana", 64, 64), Tex("cherry", 64, 64) };
		end.TrophiesIcon = Tex("trophy");
		end.ReplayIcon = Tex("replay");
		end.ScoresIcon = Tex("podium");
		end.UpgradesIcon = Tex("upgrade arrow");
		end.InfoIcon = Tex("info", 64, 64);
		end.FacebookIcon = Tex("facebook", 64, 64);
		end.TwitterIcon = Tex("twitter", 64, 64);
		end.ScoreLabelStyle = Style("ScoreLabel", 20);
		end.ScoreValueStyle = Style("ScoreValue", 32);
		end.CountValueStyle = Style("CountValue", 24);
		end.MusicPlayer = scene.MusicPlayer;
		// The end screen links back to the main menu and the game.
		end.MainMenu = main;
		end.Game = scene.Game;
		end.StampSound = new AudioClip("stamp");
		end.PopSound = new AudioClip("pop");
		end.MusicStringsOut = new AudioClip("strings out");
		// The end screen reuses the shared item frame style, as the animal select and shop menus
		// do.
		end.ButtonFrame = scene.UIResources.ItemFrame;
		end.WatchAdImage = Picture(end.gameObject, Tex("watch video", 256, 256));
		end.WatchAdTitleStyle = Style("WatchAdTitle", 28);
		end.WatchAdTextStyle = Style("WatchAdText", 18);

		// The credits and music windows each hold one web badge, which Badge builds as a child of
		// the options object.
		options.CreditsContent = new WindowContents { TitleIcon = Tex("logo", 128, 128), TitleText = "Credits", TaglineText = "Made with love", Badges = new[] { Badge(options.gameObject, "Studio", "https://example.com/studio") } };
		options.MusicContent = new WindowContents { TitleText = "Music", TaglineText = "Original score", Badges = new[] { Badge(options.gameObject, "Composer", "https://example.com/music") } };
		options.ScreenAustraliaLogo = Tex("sponsor logo", 1024, 512);
		options.TitleFont = Style("TitleFont", 32);
		options.TaglineFont = Style("TaglineFont", 18);
		options.MusicPlayer = scene.MusicPlayer;
		options.SoundPlayer = scene.SoundPlayer;
		options.QualityHighIcon = Tex("high quality");
		options.QualityLowIcon = Tex("low quality");
		options.VibrationOnIcon = Tex("vibration on");
		options.VibrationOffIcon = Tex("vibration off");
		options.MusicOnIcon = Tex("music on");
		options.MusicOffIcon = Tex("music off");
		options.SoundOnIcon = Tex("sound on");
		options.SoundOffIcon = Tex("sound off");
		options.TutorialIcon = Tex("chef hat");
		options.QualityManager = scene.QualityManager;
		options.UnlocksManager = scene.UnlocksManager;
		options.AutoScrollWaitTime = 6f;
		options.AutoScrollPeriod = 4f;

		animals.Game = scene.Game;
		// A second camera, a child of the animal select menu, starts where the main camera is.
		animals.Camera = Child<BaseCamera>(animals.gameObject, "Animal Select Camera");
		animals.Camera.transform.position = scene.Camera.transform.position;
		animals.UnlocksManager = scene.UnlocksManager;
		animals.FruitIcon = fruit;
		animals.SelectedIcon = Tex("tick", 64, 64);
		animals.UnselectedIcon = Tex("circle", 64, 64);
		animals.PadlockImage = Tex("padlock", 64, 64);
		animals.AnimalTitleStyle = Style("AnimalTitle", 24);
		animals.UpgradeTitleStyle = Style("UpgradeTitle", 16);
		animals.DescriptionStyle = Style("Description", 14);
		animals.CostStyle = Style("Cost", 18);
		animals.ConfirmStyle = Style("Confirm", 18);
		animals.IconFrame = scene.UIResources.ItemFrame;
		animals.PlusIcon = Tex("plus", 32, 32);
		animals.StarImage = Tex("star", 32, 32);
		animals.IconLockedMaterial = new Material(Shader.Find("UI/Locked")) { name = "locked icon" };
		// Shares the yes/no dialog with the unlocks manager.
		animals.ConfirmationButtons = scene.ConfirmationDialog;
		animals.UpgradePointAssignedSound = Sound("upgrade");
		animals.MaxedSound = Sound("maxed");
		animals.LevelUpSound = Sound("level up");
		animals.AnimalUnlockedSound = Sound("unlocked");
		animals.AnimalSelectedSound = Sound("selected");
		animals.InvalidSound = Sound("invalid");

		shop.Unlocks = scene.UnlocksManager;
		shop.TitleFont = Style("ShopTitle", 28);
		shop.DescriptionFont = Style("ShopDescription", 16);
		shop.AmountFont = Style("ShopAmount", 24);
		shop.CostFont = Style("ShopCost", 20);
		shop.NormalFont = Style("ShopText", 16);
		shop.FrameImage = scene.UIResources.ItemFrame;
		shop.WhiteTexture = Tex("white", 4, 4);
		shop.BuyIcon = Tex("buy", 128, 64);
		shop.CrabSpinner = Tex("crab", 64, 64);
		shop.RestoreIcon = Tex("restore");
		shop.Store = scene.Store;
		// The same array as the store's products, so both list the four items in the same order.
		shop.StoreItems = scene.Store.AvailablePurchases;

		// BuildThemes made this manager. Its links are filled here because the quality manager and
		// water visual only now exist, while the backdrop, composer and camera come from earlier
		// builders.
		scene.ThemeManager.QualityManager = scene.QualityManager;
		scene.ThemeManager.Backdrop = scene.Backdrop;
		scene.ThemeManager.Water = scene.WaterVisual;
		scene.ThemeManager.Composer = scene.Composer;
		scene.ThemeManager.Camera = scene.Camera;
		// Only the start island is listed, so a theme change repaints just that island among those
		// built here.
		scene.ThemeManager.IslandsToChange = new[] { scene.StartIsland };
		scene.ThemeManager.WindowFrameStyle = scene.UIResources.WindowFrame;
		themes.ThemeManager = scene.ThemeManager;
		themes.UnlocksManager = scene.UnlocksManager;
		themes.ThemeLabelStyle = Style("ThemeLabel", 28);
		themes.ThemeSelectedStyle = Style("ThemeSelected", 18);
		// Here the padlock is an Image child, while the animal menu holds a plain texture.
		themes.PadlockImage = Picture(themes.gameObject, Tex("padlock", 64, 64));
		themes.BlackMaterial = new Material(Shader.Find("Unlit/Color")) { name = "black" };
		themes.ThemeChangeFlashTexture = Tex("white", 4, 4);

		overlay.FruitCurrencyStyle = Style("FruitCurrency", 24);
		overlay.PlusButton = Tex("plus", 32, 32);
		overlay.InfiniteFruitIcon = Tex("infinite fruit", 32, 32);
		overlay.FruitIcon = fruit;
		overlay.ShopMenu = shop;
		overlay.MainMenu = main;
		overlay.InGameMenu = game;
		overlay.HomeIcon = Tex("home", 64, 64);
		overlay.PauseIcon = Tex("pause", 64, 64);
		overlay.UnlocksManager = scene.UnlocksManager;

		// The main menu shows first, and the overlay is the only overlay menu.
		scene.Menus.StartMenu = main;
		scene.Menus.Overlays = new Menu[] { overlay };
		// Activating the root wakes every screen at once, now that all the fields are set.
		go.SetActive(true);
	}

	/// <summary>
	/// The worlds: Paradise (the default, first), Winter and Infurno, each with its biome, water,
	/// backdrop, sky colour and window frame, under the theme manager, and the unlocks that sell them
	/// for fruit.
	/// </summary>
	static void BuildThemes(MainScene scene, GameObject unlocks)
	{
		// The manager's object also parents each ThemeConfig.
		scene.ThemeManager = new GameObject("ThemeManager").AddComponent<ThemeManager>();
		// Parallel arrays indexed together, so names, grounds, costs, skies and waters must keep
		// the same length and order. A null ground means the default biome.
		string[] names = { "Paradise", "Winter", "Infurno" };
		string[] grounds = { null, "snow", "ash" };
		int[] costs = { 0, 1000, 2500 };
		Color[] skies = { new Color(0.17f, 0.49f, 0.85f), new Color(0.75f, 0.85f, 0.95f), new Color(0.35f, 0.1f, 0.08f) };
		Color[] waters = { new Color(0.26f, 0.55f, 0.87f), new Color(0.6f, 0.8f, 0.9f), new Color(0.95f, 0.35f, 0.05f) };
		for (int i = 0; i < names.Length; i++)
		{
			var theme = Child<ThemeConfig>(scene.ThemeManager.gameObject, names[i]);
			// Paradise reuses scene.Biome. The ground "snow" gives a new biome with materials
			// named "snow block", "snow" and "snow edge".
			theme.Biomes = new[] { grounds[i] == null ? scene.Biome : GroundBiome(grounds[i]) };
			theme.BackgroundColor = skies[i];
			theme.Water = new Water.WaterConfig();
			// Paradise keeps the default water settings; the other themes tint theirs from
			// waters[i].
			if (i > 0)
			{
				// The surface gradient runs from 60% to 90% of the water colour. For Winter's
				// (0.6, 0.8, 0.9), that is (0.36, 0.48, 0.54) to (0.54, 0.72, 0.81) in RGB.
				theme.Water.SurfaceGradient = new Gradient { colorKeys = new[] { new GradientColorKey(waters[i] * 0.6f, 0f), new GradientColorKey(waters[i] * 0.9f, 1f) } };
				// Face colour and face gradient both get 70%, which for Infurno is (0.665, 0.245,
				// 0.035) in RGB.
				theme.Water.FaceColor = theme.Water.FaceGradient = waters[i] * 0.7f;
			}
			// Each theme has its own hills prefab named after it, with the same 20-unit tile sizes
			// as the default backdrop.
			var hills = Engine.Prefab(names[i] + " Hills");
			theme.Backdrop = new BackdropManager.BackdropConfig { Tiles = new[] { new SpawnHorizontal.Tile { Object = hills.transform, SizeLeft = 20f, SizeRight = 20f } } };
			// For example, the window frame texture is named "winter window".
			theme.Textures = new ThemeConfig.TextureChanges { WindowFrame = Tex(names[i].ToLowerInvariant() + " window", 64, 64) };

			// The unlock is a child of the unlocks object, so it wakes with the unlocks manager
			// when BuildAnimals activates that object.
			var unlock = Child<UnlockTheme>(unlocks, names[i]);
			unlock.Identifier = names[i];
			// Only Paradise starts unlocked. Winter costs 1000 and Infurno 2500.
			unlock.StartsUnlocked = i == 0;
			unlock.Cost = costs[i];
			unlock.Icon = Tex(names[i].ToLowerInvariant(), 128, 128);
			unlock.Theme = theme;
		}
	}

	static BiomeConfig GroundBiome(string ground)
	{
		// Uses the same three shaders as the default biome, with material names taken from the
		// ground.
		var biome = Make<BiomeConfig>(ground + " Biome");
		biome.BlockMaterial = new Material(Shader.Find("Island/Block")) { name = ground + " block" };
		biome.GrassMaterial = new Material(Shader.Find("Island/Grass")) { name = ground };
		biome.GrassEdgeMaterial = new Material(Shader.Find("Island/GrassEdge")) { name = ground + " edge" };
		return biome;
	}

	/// <summary>
	/// The store with its purchase manager and products: a fruit pack, the fruit doubler,
	/// unlimited fruit and an animal sold only in the store, each shown in the shop by its fruit
	/// button. Prices come from the billing catalog; buying goes through the billing stand-in.
	/// Built before the unlocks wake, so the store animal is among them.
	/// </summary>
	static void BuildStore(MainScene scene, GameObject unlocks)
	{
		var go = new GameObject("Store");
		// Inactive until the products, the store animal and the unlocks manager's product settings
		// are in place.
		go.SetActive(false);
		scene.Store = go.AddComponent<Store>();
		// The purchase manager shares the store's object and links back to it.
		scene.Store.PurchaseManager = go.AddComponent<PurchaseManager>();
		scene.Store.PurchaseManager.Store = scene.Store;
		// The unlocks manager already exists, because BuildAnimals made it before calling here.
		scene.Store.UnlocksManager = scene.UnlocksManager;
		// Order matters: the animal unlock below takes index 3, the monkey product.
		scene.Store.AvailablePurchases = new[]
		{
			Product(go, "fruit_pack", ProductType.Consumable, "$0.99", "Fruit pack", "1000", "A crate of 1000 fruit.", 1000, "crate"),
			Product(go, "fruit_doubler", ProductType.NonConsumable, "$2.99", "Fruit doubler", "doubler", "Every fruit counts twice.", 0, "double fruit"),
			Product(go, "unlimited_fruit", ProductType.NonConsumable, "$9.99", "Unlimited fruit", "unlimited", "Never run out of fruit.", 0, "infinite fruit"),
			Product(go, "monkey", ProductType.NonConsumable, "$1.99", "Monkey", "monkey", "A quick climber, only in the shop.", 0, "monkey"),
		};
		// Takes the upgrade paths of the first UnlockAnimal under the unlocks object, counting
		// inactive ones. Given the order in BuildAnimals, that is the lion's speed, boost and
		// health. At least one animal must already exist, or the [0] index throws.
		var paths = unlocks.GetComponentsInChildren<UnlockAnimal>(true)[0].Archetype.UpgradePaths;
		var archetype = ScriptableObject.CreateInstance<AnimalArchetype>();
		archetype.name = "Monkey";
		// Both ends of the run speed range rise by 1.5 above the archetype's defaults.
		archetype.BaseFeatures.RunSpeedMin += 1.5f;
		archetype.BaseFeatures.RunSpeedMax += 1.5f;
		archetype.UpgradePaths = paths;
		// The monkey has its own no-fruit achievement and shares the hive achievement with the
		// other animals.
		archetype.NoFruitAchievement = "NoFruitMonkey";
		archetype.JumpOverHiveAchievement = "JumpOverHive";
		// Added after the four fruit animals and the theme unlocks.
		var monkey = Child<UnlockAnimal>(unlocks, "Monkey");
		monkey.Identifier = "Monkey";
		monkey.Icon = Tex("monkey");
		monkey.Archetype = archetype;
		monkey.Visuals = VisualsPrefab("Monkey Visuals");
		// Fixed costs of 100 and 50, the same values AnimalUnlock would derive from 100.
		monkey.UpgradeCostConstant = 100;
		monkey.UpgradeCostLevelFactor = 50;
		// The monkey is bought through this product, index 3 of the list above.
		monkey.Purchasable = scene.Store.AvailablePurchases[3];
		scene.UnlocksManager.Store = scene.Store;
		// The fruit pack grants 1000 fruit through this bonus, matching its button's FruitAmount.
		scene.UnlocksManager.FruitBonuses = new[] { new UnlocksManager.FruitBonus { ProductId = "fruit_pack", Amount = 1000 } };
		// These product ids must match the ones passed to Product above.
		scene.UnlocksManager.FruitDoublerProductId = "fruit_doubler";
		scene.UnlocksManager.UnlimitedFruitProductId = "unlimited_fruit";
		go.SetActive(true);
	}

	/// <summary>
	/// The achievements of the GamingConfig resource: those the unlocks manager names (all animals,
	/// all upgrades, five fruit totals), each archetype's, and those that follow the hero's run stats
	/// through their hooks.
	/// </summary>
	static void BuildAchievements(MainScene scene)
	{
		// Read from the awake unlocks manager. Its animals set the AllAnimals target and supply
		// the archetype ids below.
		var animals = scene.UnlocksManager.Animals;
		// AllAnimals targets the number of animals; AllUpgrades targets 1.
		var achievements = new List<DORDETEC.GamingConfig.Achievement> { Achievement("AllAnimals", animals.Length), Achievement("AllUpgrades", 1) };
		int[] fruitTotals = { 100, 500, 1000, 5000, 10000 };
		// Adds FruitTotal0 to FruitTotal4 with targets 100 to 10000; FruitTotal2, for example,
		// targets 1000.
		for (int i = 0; i < fruitTotals.Length; i++) achievements.Add(Achievement("FruitTotal" + i, fruitTotals[i]));
		// Distinct keeps a single JumpOverHive, which every archetype here names, next to each
		// animal's own id such as NoFruitLion or NoFruitMonkey.
		foreach (var id in animals.SelectMany(a => new[] { a.Archetype.NoFruitAchievement, a.Archetype.JumpOverHiveAchievement }).Distinct())
			achievements.Add(Achievement(id, 1));
		achievements.Add(Achievement("BramblesSmashed", 20));
		achievements.Add(Achievement("AnimalsRescued", 5));
		achievements.Add(Achievement("TargetsHit", 3));
		// The whole array replaces the config's achievement list.
		scene.GamingConfig.Achievements = achievements.ToArray();

		var go = new GameObject("Stat Achievements");
		// Inactive until the counter and the hooks are set.
		go.SetActive(false);
		var trigger = go.AddComponent<StatAchievementTrigger>();
		// Hook stat names must match the stats BuildGame created on this counter.
		trigger.StatCounter = scene.Hero.RunStats;
		trigger.Hooks = new[]
		{
			new StatAchievementTrigger.Hook { StatName = "BramblesSmashed", AchievementId = "BramblesSmashed" },
			new StatAchievementTrigger.Hook { StatName = "AnimalsRescued", AchievementId = "AnimalsRescued" },
			new StatAchievementTrigger.Hook { StatName = "TargetsHit", AchievementId = "TargetsHit" },
		};
		go.SetActive(true);
	}

	static Purchasable Product(GameObject store, string id, ProductType type, string price, string title, string shortName, string description, int fruit, string icon)
	{
		// Registers price, title and description in the billing catalog under the product id
		// before the product object exists.
		UnityPurchasing.Catalog[id] = new ProductMetadata(price, title, description);
		// The product object is a child of the store, named by its title.
		var product = Child<Purchasable>(store, title);
		product.ProductId = id;
		// The same id for both stores.
		product.Stores = new Purchasable.StoreData { ProductType = type, ProductIdGoogle = id, ProductIdApple = id };
		// The fruit button sits on the product's object and carries its display data. The fruit
		// amount is 0 for products that give no fruit directly.
		var button = product.gameObject.AddComponent<FruitButton>();
		button.Icon = Tex(icon, 128, 128);
		button.FruitAmount = fruit;
		button.Name = title;
		button.ShortName = shortName;
		button.Description = description;
		product.Button = button;
		return product;
	}

	static WebLink Badge(GameObject parent, string name, string url)
	{
		var link = Child<WebLink>(parent, name);
		// The texture name comes from the lowercased name, for example "studio badge".
		link.Texture = Tex(name.ToLowerInvariant() + " badge", 128, 128);
		link.Name = name;
		link.Url = url;
		return link;
	}

	static ConfirmationButtons Dialog(GameObject parent, string name, GUIContent confirm, GUIContent cancel)
	{
		var go = new GameObject(name);
		// Starts inactive, so the dialog stays hidden until something activates it.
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
		// With no parent, the object stays at the scene root.
		if (parent != null) o.transform.parent = parent;
		return o.AddComponent<T>();
	}

	/// <summary>The water line, the island prefab and biome, and the collection with the permanent start island.</summary>
	static void BuildIslands(MainScene scene)
	{
		var water = new GameObject("Water");
		// The water line sits at y -2, two units below the start island's surface at y 0.
		water.transform.position = new Vector3(0f, -2f, 0f);
		scene.Water = water.AddComponent<Water>();

		scene.Biome = Make<BiomeConfig>("Biome");
		// One material for each of the three parts IslandVisual builds: block, grass and grass
		// edge.
		scene.Biome.BlockMaterial = new Material(Shader.Find("Island/Block")) { name = "block" };
		scene.Biome.GrassMaterial = new Material(Shader.Find("Island/Grass")) { name = "grass" };
		scene.Biome.GrassEdgeMaterial = new Material(Shader.Find("Island/GrassEdge")) { name = "grass edge" };

		var prefab = Engine.Prefab("Island");
		// Island is added before IslandVisual, because IslandVisual's OnEnable looks it up with
		// GetComponent and subscribes to it.
		scene.IslandPrefab = prefab.AddComponent<Island>();
		scene.IslandPrefab.Biome = scene.Biome;
		// IslandVisual requires both of these components.
		prefab.AddComponent<MeshFilter>();
		prefab.AddComponent<MeshRenderer>();
		prefab.AddComponent<IslandVisual>();
		// A child with its own mesh filter and renderer for the island's ripples.
		var ripples = Make<MeshFilter>("Ripples", prefab.transform);
		ripples.gameObject.AddComponent<MeshRenderer>();
		ripples.gameObject.AddComponent<IslandRipples>();

		scene.IslandCollection = Make<IslandCollection>("Islands");
		scene.IslandCollection.UnloadDistance = 40f;

		// The start island runs from x -20 to 10 at height 0.
		var builder = Make<IslandBuilder>("Start Island Builder");
		// The builder uses the island prefab as its empty island.
		builder.EmptyIslandPrefab = scene.IslandPrefab;
		builder.AddSurfaceVertex(0, 0);
		builder.AddSurfaceVertex(30, 0);
		// The offset (-20, 0) moves the surface vertices (0, 0) and (30, 0).
		scene.StartIsland = builder.Finish(new Vector2(-20f, 0f)).Island;
		// Marked permanent before it joins the collection.
		scene.StartIsland.IsPermanent = true;
		scene.IslandCollection.Add(scene.StartIsland);
	}

	/// <summary>
	/// The water's templates: the ripple of a splash, the ripple of a skip and the wake, and the
	/// splash sound.
	/// </summary>
	static void BuildWaterEffects(MainScene scene)
	{
		// Splash and skip ripples are separate prefabs with the same four-quad layout.
		scene.Water.RipplePrefab = RipplePrefab("Ripple").transform;
		scene.Water.SkipPrefab = RipplePrefab("Skip Ripple").transform;
		scene.Water.SplashSound = Sound("splash");

		var wake = Engine.Prefab("Wake").AddComponent<Wake>();
		wake.LineRenderer = Make<LineRenderer>("Trail", wake.transform);
		// The trail sits 0.05 above the wake's origin.
		wake.LineRenderer.transform.localPosition = new Vector3(0f, 0.05f, 0f);
		wake.Ripple = RippleQuad("Ripple", wake.transform);
		scene.Water.WakePrefab = wake;
	}

	static Ripple RipplePrefab(string name)
	{
		var ripple = Engine.Prefab(name).AddComponent<Ripple>();
		// Two ripple quads and two splash quads, each a separate child.
		ripple.Ripple1 = RippleQuad("Ripple1", ripple.transform);
		ripple.Ripple2 = RippleQuad("Ripple2", ripple.transform);
		ripple.Splash1 = RippleQuad("Splash1", ripple.transform);
		ripple.Splash2 = RippleQuad("Splash2", ripple.transform);
		return ripple;
	}

	static Transform RippleQuad(string name, Transform parent)
	{
		var quad = Make<MeshRenderer>(name, parent);
		// A new material per quad, all from the ripple shader.
		quad.sharedMaterial = new Material(Shader.Find("Water/Ripple")) { name = "ripple" };
		return quad.transform;
	}

	static AnimalVisuals VisualsPrefab(string name)
	{
		var prefab = Engine.Prefab(name);
		var visuals = prefab.AddComponent<AnimalVisuals>();
		// The Animator sits on the prefab root, and the root bone is a bare child named "Root".
		visuals.Animator = prefab.AddComponent<Animator>();
		visuals.RootBone = new GameObject("Root").transform;
		visuals.RootBone.parent = prefab.transform;
		return visuals;
	}

	static T ObstaclePrefab<T>(string name, float margin, Obstacle.Layers layer, float wobble, out Obstacle obstacle) where T : Component
	{
		// The out parameter hands back the Obstacle for a scene field, while the return value is
		// the typed component on the same object.
		var prefab = Engine.Prefab(name);
		obstacle = prefab.AddComponent<Obstacle>();
		obstacle.Margin = margin;
		obstacle.Layer = layer;
		obstacle.WobbleAmount = wobble;
		return prefab.AddComponent<T>();
	}

	static T Trigger<T>(Component owner, Vector3 center, float size) where T : Collider
	{
		var collider = owner.gameObject.AddComponent<T>();
		// Trigger colliders report overlaps and block nothing.
		collider.isTrigger = true;
		// For spheres, size is the diameter: size 1 gives radius 0.5.
		if (collider is SphereCollider sphere) { sphere.center = center; sphere.radius = size / 2f; }
		// Boxes are size by size in x and y and 2 deep, matching IslandVisual.Depth. The cage's
		// call, with centre (0, 0.75, 0) and size 1.5, puts the box's bottom at y 0. Other
		// collider types only get the trigger flag.
		if (collider is BoxCollider box) { box.center = center; box.size = new Vector3(size, size, 2f); }
		return collider;
	}

	/// <summary>
	/// The hero in its start cage, the chef, the game manager, the composer with its sequences and
	/// tutorials, the obstacle, fruit, pickup, cage and follower prefabs, the camera rig and the
	/// backdrop.
	/// </summary>
	static void BuildGame(MainScene scene)
	{
		// Prefabs placed on islands
		var fruit = ObstaclePrefab<Fruit>("Fruit", 0.5f, Obstacle.Layers.Air, 0f, out scene.FruitPrefab);
		// A sphere trigger of radius 0.5 at the fruit's centre.
		Trigger<SphereCollider>(fruit, Vector3.zero, 1f);

		// Brambles wobble by 10 and hives by 8; the other obstacles here use 0.
		var bramble = ObstaclePrefab<Bramble>("Bramble", 1f, Obstacle.Layers.Ground, 10f, out scene.BramblePrefab);
		// The bramble takes its identifier from Animal, while the hive and the cage use plain
		// strings.
		bramble.gameObject.AddComponent<DangerousObstacle>().Identifier = Animal.BrambleIdentifier;
		Trigger<BoxCollider>(bramble, new Vector3(0f, 0.5f, 0f), 1f);
		bramble.HitSound = Sound("bramble hit");
		bramble.TrampleSound = Sound("bramble trample");
		bramble.ThornsPrefab = Engine.Prefab("Thorns").AddComponent<Thorns>();
		bramble.ThornsPrefab.LifeTime = 3f;
		bramble.ThornsPrefab.ScaleOutTime = 0.5f;
		// One child model per state. They are found again by name just below, so the names must
		// match.
		foreach (var state in new[] { "Static", "Stretch", "Break" })
		{
			var model = new GameObject(state);
			model.AddComponent<Animator>();
			model.transform.parent = bramble.transform;
		}
		bramble.staticBramble = bramble.transform.Find("Static").gameObject;
		bramble.stretchBramble = bramble.transform.Find("Stretch").gameObject;
		bramble.breakBramble = bramble.transform.Find("Break").gameObject;

		var bees = Engine.Prefab("Bees").AddComponent<Swarm>();
		bees.Animator = bees.gameObject.AddComponent<Animator>();
		bees.BuzzSource = bees.gameObject.AddComponent<AudioSource>();
		bees.BuzzSound = Sound("buzz");
		// Four bee transforms under the swarm, with 3 set as active.
		bees.Bees = new Transform[4];
		for (int i = 0; i < bees.Bees.Length; i++) { bees.Bees[i] = new GameObject("Bee").transform; bees.Bees[i].parent = bees.transform; }
		bees.ActiveBees = 3;
		bees.LifeTime = 4f;
		bees.MoveSpeed = 12f;

		var hive = ObstaclePrefab<Hive>("Hive", 1f, Obstacle.Layers.Ground, 8f, out scene.HivePrefab);
		hive.gameObject.AddComponent<DangerousObstacle>().Identifier = "Hive";
		Trigger<BoxCollider>(hive, new Vector3(0f, 0.5f, 0f), 1f);
		hive.Animator = hive.gameObject.AddComponent<Animator>();
		hive.HitSound = Sound("hive hit");
		hive.TrampleSound = Sound("hive trample");
		hive.BeesPrefab = bees;
		hive.HeadHivePrefab = Engine.Prefab("Head Hive").AddComponent<HeadHive>();
		hive.HeadHivePrefab.LifeTime = 4f;
		hive.HeadHivePrefab.ScaleOutTime = 0.5f;
		var hiveVisuals = new GameObject("Visuals").transform;
		hiveVisuals.parent = hive.transform;
		// An anchor child under the visuals, kept in no field.
		new GameObject("HiveAnchor").transform.parent = hiveVisuals;
		hive.HiveTopHalfRenderer = Make<MeshRenderer>("Top", hiveVisuals);
		hive.HiveTopHalfRenderer.sharedMaterial = new Material(Shader.Find("Props")) { name = "hive" };
		hive.HiveBottomHalfRenderer = Make<MeshRenderer>("Bottom", hiveVisuals);
		// A child trigger 3 units above the hive and 2 wide.
		var jumpOver = Make<JumpOverDetector>("Jump Over", hive.transform);
		Trigger<BoxCollider>(jumpOver, new Vector3(0f, 3f, 0f), 2f);

		// Caged animal models. These are separate calls from the unlock visuals that share these
		// names.
		var lion = VisualsPrefab("Lion Visuals");
		var pig = VisualsPrefab("Pig Visuals");

		var followerPrefab = Engine.Prefab("Follower");
		var follower = followerPrefab.AddComponent<Follower>();
		follower.SpeedConstant = 4f;
		follower.SpeedDistanceFactor = 2f;
		follower.JumpHeight = 1.5f;
		follower.JumpDistance = 3f;
		follower.WaterDip = 0.3f;
		// The FollowerAnimal shares the Follower's object and becomes the prefab that cages get.
		scene.FollowerPrefab = followerPrefab.AddComponent<FollowerAnimal>();
		scene.FollowerPrefab.TiltRate = 10f;

		var cage = ObstaclePrefab<Cage>("Cage", 1.5f, Obstacle.Layers.Ground, 0f, out scene.CagePrefab);
		cage.gameObject.AddComponent<DangerousObstacle>().Identifier = "Cage";
		// The trigger is 1.5 wide, with its bottom at the cage's base.
		Trigger<BoxCollider>(cage, new Vector3(0f, 0.75f, 0f), 1.5f);
		cage.AnimalVisualsParent = new GameObject("Animal").transform;
		cage.AnimalVisualsParent.parent = cage.transform;
		// Caged models sit 0.6 above the cage origin, the same as in the start cage.
		cage.AnimalVisualsParent.localPosition = new Vector3(0f, 0.6f, 0f);
		cage.AnimalVisualsPrefabs = new[] { lion, pig };
		cage.CageAnimation = cage.gameObject.AddComponent<Animation>();
		// The cage's fruit prefabs reuse the fruit pickup.
		cage.FruitPrefabs = new[] { fruit };
		cage.FollowerPrefab = scene.FollowerPrefab;
		cage.HitSound = Sound("cage hit");
		cage.TrampleSound = Sound("cage trample");

		var bubble = ObstaclePrefab<BubblePickup>("Bubble", 0.5f, Obstacle.Layers.Air, 0f, out scene.BubblePrefab);
		Trigger<SphereCollider>(bubble, Vector3.zero, 1f);
		var magnet = ObstaclePrefab<Magnet>("Magnet", 0.5f, Obstacle.Layers.Air, 0f, out scene.MagnetPrefab);
		// The magnet, mega boost and multiplier triggers are raised 1 unit; the bubble's sits at
		// its centre.
		Trigger<SphereCollider>(magnet, new Vector3(0f, 1f, 0f), 1f);
		var megaBoost = ObstaclePrefab<MegaBoost>("Mega Boost", 0.5f, Obstacle.Layers.Air, 0f, out scene.MegaBoostPrefab);
		megaBoost.Duration = 5f;
		Trigger<SphereCollider>(megaBoost, new Vector3(0f, 1f, 0f), 1f);
		var multiplier = ObstaclePrefab<ScoreMultiplier>("Score Multiplier", 0.5f, Obstacle.Layers.Air, 0f, out scene.ScoreMultiplierPrefab);
		Trigger<SphereCollider>(multiplier, new Vector3(0f, 1f, 0f), 1f);

		// The target is kept in no scene field; only the jumping tutorial uses it.
		var objective = Engine.Prefab("Target").AddComponent<Objective>();
		objective.AnimationRate = 2f;
		objective.PickupSound = Sound("target");
		Trigger<SphereCollider>(objective, Vector3.zero, 1.5f);

		// The hero, in the start cage on the start island, and the chef asleep behind it
		var hero = new GameObject("Hero");
		// Inactive while its fields and the run stats are set, then woken below.
		hero.SetActive(false);
		scene.Hero = hero.AddComponent<Animal>();
		scene.Hero.Radius = 0.5f;
		scene.Hero.IslandCollection = scene.IslandCollection;
		scene.Hero.Water = scene.Water;
		scene.Hero.CagedRotation = 20f;
		scene.Hero.LandSound = Sound("land");
		scene.Hero.JumpSound = Sound("jump");
		scene.Hero.DashSound = Sound("dash");
		scene.Hero.HitSound = Sound("hit");
		// The collider radius matches Radius, 0.5.
		hero.AddComponent<SphereCollider>().radius = 0.5f;
		scene.Hero.RunStats = hero.AddComponent<StatCounter>();
		// These stat names are the ones the achievement hooks follow.
		scene.Hero.RunStats.Stats = new[] { new StatCounter.Stat("TargetsHit"), new StatCounter.Stat("BramblesSmashed"), new StatCounter.Stat("AnimalsRescued") };
		scene.Hero.BubbleVisual = new GameObject("Bubble");
		scene.Hero.BubbleVisual.transform.parent = hero.transform;
		hero.SetActive(true);

		scene.StartCage = Make<StartCage>("Start Cage");
		// The cage stands at x -4 on the start island, whose surface at y 0 runs from -20 to 10.
		scene.StartCage.transform.position = new Vector3(-4f, 0f, 0f);
		scene.StartCage.AnimalParent = new GameObject("Animal").transform;
		scene.StartCage.AnimalParent.parent = scene.StartCage.transform;
		scene.StartCage.AnimalParent.localPosition = new Vector3(0f, 0.6f, 0f);
		scene.StartCage.StartAnimationTime = 1f;
		scene.StartCage.StartAnimationSpeed = 1f;
		scene.StartCage.IdleAnimationSpeed = 1f;
		scene.StartCage.SmashClip = new AudioClip("cage smash");
		var cageAnimation = scene.StartCage.gameObject.AddComponent<Animation>();
		cageAnimation.AddClip("start");
		cageAnimation.AddClip("loop");

		var chef = new GameObject("Chef");
		// The chef stands at x -14, 10 units behind the cage, with a wake-up distance of 12.
		chef.transform.position = new Vector3(-14f, 0f, 0f);
		scene.Chef = chef.AddComponent<Chef>();
		scene.Chef.Animator = chef.AddComponent<Animator>();
		scene.Chef.WakeupDistance = 12f;
		scene.Chef.Follower = chef.AddComponent<Follower>();
		// Following starts disabled. It uses the same island collection and water as the hero.
		scene.Chef.Follower.enabled = false;
		scene.Chef.Follower.IslandCollection = scene.IslandCollection;
		scene.Chef.Follower.Water = scene.Water;
		scene.Chef.Follower.SpeedConstant = 6f;
		scene.Chef.Follower.SpeedDistanceFactor = 1f;
		scene.Chef.Follower.SlowDownAfterTargetDies = true;
		scene.Chef.Follower.SlowDownDeceleration = 10f;
		scene.Chef.Follower.JumpHeight = 1.5f;
		scene.Chef.Follower.JumpDistance = 4f;

		// Level generation: three tutorial islands and a closing one, then random sequences
		scene.Composer = Make<Composer>("Composer");
		// The default biome is the composer's only biome.
		scene.Composer.Biomes = new[] { scene.Biome };
		scene.Composer.IslandCollection = scene.IslandCollection;
		scene.Composer.StartIsland = scene.StartIsland;
		scene.Composer.SequenceTable = scene.Composer.gameObject.AddComponent<SequenceTable>();

		var decorations = Make<DecorationTable>("Decorations", scene.Composer.transform);
		// The weights sum to 9.6: fruit has 6, and each of the three pickups has 0.2.
		decorations.Density = 0.25f;
		decorations.Entries = new[]
		{
			new DecorationTable.Entry { Prefab = scene.FruitPrefab, Weight = 6f },
			new DecorationTable.Entry { Prefab = scene.BramblePrefab, Weight = 2f },
			new DecorationTable.Entry { Prefab = scene.HivePrefab, Weight = 0.5f },
			new DecorationTable.Entry { Prefab = scene.CagePrefab, Weight = 0.5f },
			new DecorationTable.Entry { Prefab = scene.MagnetPrefab, Weight = 0.2f },
			new DecorationTable.Entry { Prefab = scene.MegaBoostPrefab, Weight = 0.2f },
			new DecorationTable.Entry { Prefab = scene.ScoreMultiplierPrefab, Weight = 0.2f },
		};

		var islands = Make<Sequence>("Islands Sequence", scene.Composer.transform);
		islands.GapMin = 2;
		islands.GapMax = 4;
		// One builder serves all three elements of the sequence.
		var islandBuilder = RandomIslandBuilder(scene, islands.transform, decorations);
		islands.Elements = new[] { new Sequence.Element { Builder = islandBuilder }, new Sequence.Element { Builder = islandBuilder }, new Sequence.Element { Builder = islandBuilder } };

		var skip = Make<SkipSequence>("Skip Sequence", scene.Composer.transform);
		// Gaps of 9 to 11, compared with 2 to 4 above. The bubble pickup is the spawn prefab, with
		// at most 3 spawns, period 2 and height 1.5.
		skip.GapMin = 9;
		skip.GapMax = 11;
		skip.Margin = 1f;
		skip.MaxSpawns = 3;
		skip.SpawnPeriod = 2f;
		skip.SpawnPrefab = scene.BubblePrefab;
		skip.SpawnHeight = 1.5f;
		var skipBuilder = RandomIslandBuilder(scene, skip.transform, decorations);
		skip.Elements = new[] { new Sequence.Element { Builder = skipBuilder }, new Sequence.Element { Builder = skipBuilder } };

		// The plain islands sequence is listed twice, next to one skip sequence.
		scene.Composer.SequenceTable.Sequences = new Sequence[] { islands, islands, skip };

		var uiStyle = ScriptableObject.CreateInstance<UIStyle>();
		// One style object is shared by all four tutorials as their quote style.
		var fruitTutorial = Tutorial<FruitTutorial>(scene, "Fruit Tutorial", uiStyle);
		fruitTutorial.RequiredBoost = 1;
		fruitTutorial.FruitPrefabs = new[] { fruit };
		fruitTutorial.FruitChef = TutorialChef("Grab the fruit to fill your dash!");
		var jumpTutorial = Tutorial<JumpingTutorial>(scene, "Jumping Tutorial", uiStyle);
		jumpTutorial.RequiredObjectives = 1;
		jumpTutorial.BramblePrefab = scene.BramblePrefab;
		jumpTutorial.ObjectivePrefab = objective.transform;
		jumpTutorial.Chef = TutorialChef("Tap the left side to jump to the target!");
		var dashTutorial = Tutorial<DashingTutorial>(scene, "Dashing Tutorial", uiStyle);
		dashTutorial.RequiredObstacles = 1;
		dashTutorial.BramblePrefab = scene.BramblePrefab;
		dashTutorial.FruitPrefabs = new[] { fruit };
		dashTutorial.DashChef = TutorialChef("Tap the right side to dash through the brambles!");
		var clearTutorial = Tutorial<StateClearTutorial>(scene, "State Clear Tutorial", uiStyle);
		clearTutorial.Chef = TutorialChef("Now run, before I catch you!");
		// Tutorial<T> put an IslandBuilder on the same object, so this lookup finds it.
		var clearBuilder = clearTutorial.GetComponent<IslandBuilder>();
		clearBuilder.AutoSurface = true;
		clearBuilder.AutoSurfaceLengthMin = 12;
		clearBuilder.AutoSurfaceLengthMax = 16;
		clearBuilder.AutoSurfaceYMax = 2;
		// The tutorials in order: fruit, jumping, dashing, then the clearing one.
		scene.Composer.Tutorials = new BaseTutorial[] { fruitTutorial, jumpTutorial, dashTutorial, clearTutorial };

		// The game, the camera following the hero, the wobbling obstacles and the backdrop
		var game = new GameObject("Game");
		// Inactive until its links are set and ObstacleWobbler has joined.
		game.SetActive(false);
		scene.Game = game.AddComponent<GameManager>();
		scene.Game.Hero = scene.Hero;
		scene.Game.Chef = scene.Chef;
		scene.Game.StartCage = scene.StartCage;
		scene.Game.Composer = scene.Composer;
		scene.Game.IslandCollection = scene.IslandCollection;
		scene.Game.UnlocksManager = scene.UnlocksManager;
		// The unlocks manager and the game point at each other. BuildAnimals built and woke the
		// unlocks object earlier.
		scene.UnlocksManager.Game = scene.Game;
		game.AddComponent<ObstacleWobbler>().Game = scene.Game;
		game.SetActive(true);
		// The start cage is linked only after the game has woken.
		scene.StartCage.GameManager = scene.Game;

		var rig = Make<MoveToTransform>("Camera Rig");
		// The camera manager targets this rig, which is set to follow the player.
		rig.MakeFollowPlayer = true;
		rig.Rotation = false;
		rig.Game = scene.Game;
		scene.CameraManager = scene.Camera.gameObject.AddComponent<CameraManager>();
		scene.CameraManager.Target = rig.transform;
		scene.CameraManager.Camera = scene.Camera;

		var hills = Engine.Prefab("Hills");
		scene.Backdrop = Make<BackdropManager>("Backdrop");
		// The backdrop sits at z 40, behind the islands. Its default hills use the same 20-unit
		// tiles as the themes.
		scene.Backdrop.transform.position = new Vector3(0f, 0f, 40f);
		scene.Backdrop.CameraManager = scene.CameraManager;
		scene.Backdrop.SetTheme(new BackdropManager.BackdropConfig { Tiles = new[] { new SpawnHorizontal.Tile { Object = hills.transform, SizeLeft = 20f, SizeRight = 20f } } });
	}

	static IslandBuilder RandomIslandBuilder(MainScene scene, Transform parent, DecorationTable decorations)
	{
		// A child builder with random surfaces: start height -1 to 1, length 10 to 24, height -1
		// to 3, decorated automatically from the shared table.
		var builder = Make<IslandBuilder>("Builder", parent);
		builder.EmptyIslandPrefab = scene.IslandPrefab;
		builder.AutoSurface = true;
		builder.AutoSurfaceYStartMin = -1;
		builder.AutoSurfaceYStartMax = 1;
		builder.AutoSurfaceLengthMin = 10;
		builder.AutoSurfaceLengthMax = 24;
		builder.AutoSurfaceYMin = -1;
		builder.AutoSurfaceYMax = 3;
		builder.DecorationTables = new[] { decorations };
		builder.AutomaticallyDecorate = true;
		return builder;
	}

	static T Tutorial<T>(MainScene scene, string name, UIStyle quoteStyle) where T : BaseTutorial
	{
		// Each tutorial is a component on its own island builder, a child of the composer.
		var builder = Make<IslandBuilder>(name, scene.Composer.transform);
		builder.EmptyIslandPrefab = scene.IslandPrefab;
		var tutorial = builder.gameObject.AddComponent<T>();
		tutorial.QuoteStyle = quoteStyle;
		return tutorial;
	}

	static TutorialChef TutorialChef(string text)
	{
		// Each chef gets new textures and its own new style, not the shared tutorial style.
		return new TutorialChef
		{
			Text = text,
			BodyTexture = new Texture2D(200, 300) { name = "chef" },
			QuoteTexture = new Texture2D(472, 227) { name = "speech bubble" },
			QuoteStyle = ScriptableObject.CreateInstance<UIStyle>(),
		};
	}

	/// <summary>The unlocks manager with the animals: archetype, upgrade paths, costs and models.</summary>
	static void BuildAnimals(MainScene scene)
	{
		var unlocks = new GameObject("Unlocks");
		// Inactive until BuildThemes and BuildStore add their unlocks, so the manager wakes with
		// every child in place.
		unlocks.SetActive(false);
		scene.UnlocksManager = unlocks.AddComponent<UnlocksManager>();
		// Links to the menu manager and both dialog templates, which BuildMenus made.
		scene.UnlocksManager.Menus = scene.Menus;
		scene.UnlocksManager.ConfirmationButtons = scene.ConfirmationDialog;
		scene.UnlocksManager.InformationButtons = scene.InformationDialog;
		scene.UnlocksManager.FruitBonusConsumedSound = Sound("fruit bonus");

		// Seven paths, each with up to 5 levels. Speed adds 0.5 per level, so 2.5 at level 5.
		var speed = UpgradePath("Speed", "speed", "Runs faster.", AnimalFeatures.Feature.RunSpeed, 0.5f);
		var boost = UpgradePath("Boost", "dash", "One more dash charge.", AnimalFeatures.Feature.BoostMax, 1f);
		var health = UpgradePath("Health", "health", "One more heart.", AnimalFeatures.Feature.HPMax, 1f);
		var jump = UpgradePath("Jump", "jump", "Jumps higher.", AnimalFeatures.Feature.JumpSpeed, 1f);
		// Regen and charge use small steps: 0.02 and 0.025 per level.
		var regen = UpgradePath("Regen", "regen", "Hearts heal faster.", AnimalFeatures.Feature.HPRegen, 0.02f);
		var charge = UpgradePath("Charge", "charge", "Fruit fills the dash faster.", AnimalFeatures.Feature.BoostPerFruit, 0.025f);
		var rescue = UpgradePath("Rescue", "rescue", "More fruit from freed animals.", AnimalFeatures.Feature.FruitFromAnimals, 5f);

		// The first starts unlocked, the rest cost fruit; the animal sold in the store joins them
		// in BuildStore, with its product, before the manager wakes.
		AnimalUnlock(unlocks, "Lion", "King of the islands.", 0, 100, speed, boost, health);
		// The pig costs 500, and its upgrades start at 150 with a level factor of 75.
		AnimalUnlock(unlocks, "Pig", "Tough, and loves company.", 500, 150, health, regen, rescue);
		// The rabbit and the frog also raise a base feature: run speed by 1 and jump speed by 2.
		AnimalUnlock(unlocks, "Rabbit", "Quick on its feet.", 1000, 200, speed, jump, boost).Archetype.BaseFeatures.Raise(AnimalFeatures.Feature.RunSpeed, 1f);
		AnimalUnlock(unlocks, "Frog", "Leaps over anything.", 2000, 250, jump, charge, health).Archetype.BaseFeatures.Raise(AnimalFeatures.Feature.JumpSpeed, 2f);

		// Themes come first, then the store, which reads the lion's upgrade paths from the animals
		// above.
		BuildThemes(scene, unlocks);
		BuildStore(scene, unlocks);
		unlocks.SetActive(true);
	}

	static UnlockAnimal AnimalUnlock(GameObject unlocks, string name, string description, int cost, int upgradeCost, params UpgradePath[] paths)
	{
		// A new archetype for each animal, named after it.
		var archetype = ScriptableObject.CreateInstance<AnimalArchetype>();
		archetype.name = name;
		archetype.UpgradePaths = paths;
		// Each animal gets its own no-fruit id, such as NoFruitPig, but all share JumpOverHive.
		archetype.NoFruitAchievement = "NoFruit" + name;
		archetype.JumpOverHiveAchievement = "JumpOverHive";

		var animal = Make<UnlockAnimal>(name, unlocks.transform);
		animal.Identifier = name;
		animal.Description = description;
		// Only a cost of 0 starts unlocked, which here means the lion.
		animal.StartsUnlocked = cost == 0;
		animal.Cost = cost;
		animal.Icon = new Texture2D(128, 128) { name = name.ToLowerInvariant() };
		animal.Archetype = archetype;
		animal.Visuals = VisualsPrefab(name + " Visuals");
		animal.UpgradeCostConstant = upgradeCost;
		// Integer half of the base: 150 gives 75, and 250 gives 125.
		animal.UpgradeCostLevelFactor = upgradeCost / 2;
		return animal;
	}

	static UpgradePath UpgradePath(string identifier, string displayName, string description, AnimalFeatures.Feature feature, float amount)
	{
		var path = ScriptableObject.CreateInstance<UpgradePath>();
		path.Identifier = identifier;
		path.DisplayName = displayName;
		path.Description = description;
		path.Icon = new Texture2D(64, 64) { name = displayName + " upgrade" };
		// Every path stops at level 5.
		path.MaxLevel = 5;
		path.Feature = feature;
		path.AmountPerLevel = amount;
		return path;
	}
}
