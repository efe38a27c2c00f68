/*
 * Tests for the UI helpers, animations, GUI input, audio and the menu manager. The layout and
 * animation cases call the code directly and check the rectangles it returns. The input cases
 * install a probe whose action runs inside OnGUI, then drive Engine.Press/Move/Release/Tap and
 * step frames so the events reach it. The menu cases use Recorder menus that log each activate,
 * deactivate and removal with the manager's navigation direction, so order and direction are
 * checked from one list. The last menu tests start the full scene and click buttons by label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UiTests
{
	[Fact]
	public void GroupSlicesShareTheWholeHeightAndCloneTakesTheRest()
	{
		// 0.4 and 0.2 are taken as fractions of the 100 height and 5 as absolute units; passing
		// true takes the slice from the bottom, giving 80..100.
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Rect top = g.HeightSlice(0.4f);
		Rect gap = g.HeightSlice(5);
		Rect bottom = g.HeightSlice(0.2f, true);
		Assert.Equal(new Rect(0, 0, 200, 40), top);
		Assert.Equal(new Rect(0, 40, 200, 5), gap);
		Assert.Equal(new Rect(0, 80, 200, 20), bottom);
		// Clone returns the part not yet sliced, 45..80, while the cast to Rect still gives the
		// whole original area.
		Assert.Equal(new Rect(0, 45, 200, 35), (Rect)g.Clone());
		Assert.Equal(new Rect(0, 0, 200, 100), (Rect)g);
		// A width slice works within the remaining rows 45..80; true takes it from the right edge,
		// giving 200-50=150.
		Assert.Equal(new Rect(150, 45, 50, 35), (Rect)g.WidthSlice(50, true));
	}

	[Theory]
	[InlineData(1f, 0f, 120f, 0f)]      // top-right corner
	[InlineData(0.5f, 0.5f, 60f, 30f)]  // centred
	public void GroupAnchorPlacesTheBoxAtTheAnchor(float ax, float ay, float x, float y)
	{
		// The box sits at the anchor fraction of the free space: x = (200-80)*ax and y =
		// (100-40)*ay, so 0.5 gives 60 and 30.
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Assert.Equal(new Rect(x, y, 80, 40), (Rect)g.Anchor(new Vector2(80, 40), new Vector2(ax, ay)));
	}

	[Fact]
	public void GroupAnchorShrinksToFitAndGridExtrapolates()
	{
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		// 400x100 cannot fit in 200x100, so it is halved to 200x50 and centred, which puts y at
		// (100-50)/2=25.
		Assert.Equal(new Rect(0, 25, 200, 50), (Rect)g.Anchor(new Vector2(400, 100)));
		// A 4x2 grid of 200x100 gives 50x50 cells. The second Cell() call is column 1, and Cell(4,
		// 1) lies past the last column, so it is extrapolated to x 200.
		var grid = g.Grid(4, 2);
		grid.Cell();
		Assert.Equal(new Rect(50, 0, 50, 50), (Rect)grid.Cell());
		Assert.Equal(new Rect(200, 50, 50, 50), (Rect)grid.Cell(4, 1));
	}
}

public class AnimationTests
{
	[Theory]
	[InlineData(0.5f, 0f, 0f)]     // held at the start during the stack's delay
	[InlineData(2.7f, 0f, 0.5f)]   // offset 2 waits 2 s, then half of the 0.4 s
	[InlineData(9f, 0f, 1f)]
	[InlineData(9f, 1f, 1f)]
	public void StackedAnimationWaitsForDelayAndOffset(float time, float easedAt, float alpha)
	{
		// The pan's easing returns a constant, so mid-run it sits easedAt of the way along. With 0
		// its centre stays 100 below the rect's own 5.
		var anim = new AlphaAnimation(0f, 1f) + new PanAnimation(new Vector2(0, 100), Vector2.zero) { EasingFunction = x => easedAt };
		anim.Delay = 0.5f;
		var res = anim.Animate(new Rect(0, 0, 10, 10), time, 2f);
		Assert.Equal(alpha, res.Alpha, 2);
		// Easing is skipped at the end, so the pan always finishes at its end offset.
		Assert.Equal(alpha == 1f ? 5f : 105f, res.Rect.center.y, 3);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AnInverseScaleFromZeroLeavesTheRectAtItsStart(bool aroundPivot)
	{
		StackedAnimation anim = aroundPivot ? new ScaleAroundPivotAnimation { Inverse = true } : new ScaleAnimation { Inverse = true };
		// At time 0 an inverse scale from zero leaves the rect exactly as given, for both scale
		// types.
		Assert.Equal(new Rect(10, 20, 30, 40), anim.Animate(new Rect(10, 20, 30, 40), 0f, 0f).Rect);
	}
}

public class UiInputTests
{
	/// <summary>Runs an action in every OnGUI pass, inside the game's scaled GUI scope.</summary>
	class GuiProbe : MonoBehaviour
	{
		public Action Gui;
		/// <summary>
		/// Gui is invoked with no null check, so it must be set before the first GUI pass, as OnGui
		/// does right after AddComponent.
		/// </summary>
		void OnGUI() { using (ScreenExt.BeginScaledScope()) Gui(); }
	}

	static void OnGui(Action gui)
	{
		// Clears the scene first, so each test's action is the only GUI code running; it runs on
		// every pass and can count more than once.
		Scene.Empty();
		new GameObject("Probe").AddComponent<GuiProbe>().Gui = gui;
	}

	[Theory]
	[InlineData(330f, 330f, 1)]  // inside the scaled-down button
	[InlineData(400f, 400f, 0)]  // inside the unscaled rect, outside what was drawn
	[InlineData(200f, 200f, 0)]
	public void AClickIsAReleaseInsideTheDrawnRectCountedOnce(float x, float y, int clicks)
	{
		int count = 0;
		OnGui(() =>
		{
			// 1280x720 gives a scale of 1.5: the rect (200,200,80,80) spans 300..420 on screen, and
			// halving it about its centre leaves 330..390.
			var rect = new Rect(200, 200, 80, 80);
			using (new UIUtility.GUIScale(rect.center, 0.5f))
				if (UIControl.IsClicked(rect)) count++;
		});
		Engine.Tap(new Vector2(x, y));
		// Two frames give room for a second GUI pass, so a click reported more than once would
		// show up in the count.
		Scene.Run(2 * Scene.FrameTime);
		Assert.Equal(clicks, count);
	}

	[Fact]
	public void ScrollerSnapsToTheClampedWholeTargetAndLandsOnIt()
	{
		var scroller = new UIScrollable { Separation = 100 };
		bool clicked = false;
		OnGui(() =>
		{
			scroller.NotifyEvent(new Rect(0, 0, 400, 200), 1f, true);
			// The same rect is checked for a click after the scroller has seen the event; the drag
			// below must not count as a click.
			clicked |= UIControl.IsClicked(new Rect(0, 0, 400, 200));
		});
		// Screen pixels are 1.5 GUI units: a 375 pixel drag left is 2.5 units, past the end.
		Engine.Press(new Vector2(450, 150));
		Engine.Move(new Vector2(200, 150));
		Engine.Step(Scene.FrameTime);
		Assert.True(scroller.IsScrolling);
		Engine.Release(new Vector2(75, 150));
		Engine.Step(Scene.FrameTime);
		Assert.False(clicked);
		// The 2.5 unit drag is clamped to 1, a whole target, and the scroll then settles on it.
		Assert.Equal(1f, scroller.TargetScrollN);
		Scene.Run(1f);
		Assert.Equal(1f, scroller.ScrollN);
	}

	[Fact]
	public void SwipeyPanelMovesToTheNextItemAndSettles()
	{
		var panel = new UISwipeyPanel { ItemCount = 3, Separation = 200 };
		panel.SetTarget(0);
		OnGui(() => panel.NotifyEvent(new Rect(0, 0, 800, 480), true));
		// Press at 600 and release at 240 is a 360 pixel drag left, 240 GUI units, more than one
		// 200 separation, and it moves the target from 0 to 1.
		Engine.Press(new Vector2(600, 300));
		Engine.Move(new Vector2(400, 300));
		Engine.Release(new Vector2(240, 300));
		Engine.Step(Scene.FrameTime);
		Assert.Equal(1, panel.TargetIndex);
		Assert.True(panel.IsScrolling);
		Scene.Run(2f);
		Assert.False(panel.IsScrolling);
		Assert.True(panel.StableState);
		// Once settled, items 1 and 2 report their own indices.
		Assert.Equal(1, panel.Items[1].Index);
		Assert.Equal(2, panel.Items[2].Index);
	}
}

public class SoundTests
{
	[Fact]
	public void MusicChangesOnlyOnANewTrackAndMutingIsKept()
	{
		string prefs = Scene.NewPrefsFolder();
		Scene.Empty(prefs);
		var music = new GameObject("Music").AddComponent<MusicPlayer>();
		music.MenuMusic = new AudioClip("menu");
		music.GameplayMusic = new AudioClip("gameplay");
		music.CurrentTrack = MusicPlayer.Tracks.Gameplay;
		// Setting the same track again plays nothing new, so only "gameplay" then "menu" are
		// recorded.
		music.CurrentTrack = MusicPlayer.Tracks.Gameplay;
		music.CurrentTrack = MusicPlayer.Tracks.Menu;
		Assert.Equal(new[] { "gameplay", "menu" }, AudioSource.Played);
		music.ChangeMuted(true);

		Scene.Empty(prefs);
		// A fresh player on the same prefs folder starts muted, which shows the mute was saved.
		Assert.True(new GameObject("Music").AddComponent<MusicPlayer>().IsMuted);
	}

	[Fact]
	public void SoundGeneratorPlaysOneOfItsClipsThroughThePool()
	{
		Scene.Empty();
		var sound = ScriptableObject.CreateInstance<SoundGenerator>();
		// With no clips Play returns false; with one clip all ten plays succeed and each is
		// recorded.
		Assert.False(sound.Play());
		sound.Clips = new[] { new AudioClip("pop") };
		for (int i = 0; i < 10; i++) Assert.True(sound.Play(Vector3.one, 0.5f));
		Assert.Equal(10, AudioSource.Played.Count);
	}
}

public class MenuTests
{
	/// <summary>
	/// The log is static and shared by every Recorder, so Manager() clears it before each test.
	/// </summary>
	class Recorder : Menu
	{
		public static List<string> Log = new List<string>();
		public bool Back;
		public override void Activate() { Log.Add(name + " on " + Manager.LastNavigationDirection); base.Activate(); }
		public override void Deactivate() { Log.Add(name + " off " + Manager.LastNavigationDirection); base.Deactivate(); }
		public override void Removed() { Log.Add(name + " removed"); }
		public override bool OverrideBack() { return Back; }
	}

	/// <summary>
	/// Adds only IDialog to a Recorder, so the manager treats it as a dialog.
	/// </summary>
	class Dialog : Recorder, IDialog { }

	static T Add<T>(string name) where T : Recorder { return new GameObject(name).AddComponent<T>(); }

	static MenuManager Manager()
	{
		Scene.Empty();
		Recorder.Log.Clear();
		return new GameObject("Menus").AddComponent<MenuManager>();
	}

	[Fact]
	public void PushAndPopReportStatesAndDirection()
	{
		var menus = Manager();
		Recorder a = Add<Recorder>("a"), b = Add<Recorder>("b");
		menus.GotoMenu(a);
		menus.GotoMenu(b);
		Assert.Equal(MenuStates.Inactive, menus.GetMenuState(a));
		Assert.Equal(MenuStates.Active, menus.GetMenuState<Recorder>());
		menus.PopMenu();
		Assert.Same(a, menus.CurrentMenu);
		Assert.Equal(MenuStates.Closing, menus.GetMenuState(b));
		Scene.Run(2f);
		Assert.Equal(MenuStates.Removed, menus.GetMenuState(b));
		// Pushing b deactivates a with Forward and popping logs Back. "b removed" comes last, only
		// after b's closing has run its course.
		Assert.Equal(new[] { "a on Forward", "a off Forward", "b on Forward", "b off Back", "a on Back", "b removed" }, Recorder.Log);
	}

	[Fact]
	public void HoldAppliesGroupedChangesOnceAtTheEnd()
	{
		var menus = Manager();
		Recorder a = Add<Recorder>("a"), b = Add<Recorder>("b"), c = Add<Recorder>("c");
		menus.GotoMenu(a);
		menus.GotoMenu(b);
		menus.GotoMenu(c);
		Recorder.Log.Clear();
		using (menus.Hold())
		{
			menus.PopMenu(2);
			Assert.Same(a, menus.CurrentMenu);
			menus.GotoMenu(b);
			// Inside Hold only removals may be logged; activations and deactivations wait until
			// the hold ends.
			Assert.Empty(Recorder.Log.FindAll(l => !l.EndsWith("removed")));
		}
		// b left the stack and came back: it is removed, then opened afresh.
		Assert.Equal(new[] { "b removed", "c off Forward", "b on Forward" }, Recorder.Log);
		// c is left in its closing state after the hold.
		Assert.Equal(MenuStates.Closing, menus.GetMenuState(c));
	}

	[Fact]
	public void AMenuCountsAsBeforeADialogUntilTheDialogHasClosed()
	{
		var menus = Manager();
		var a = Add<Recorder>("a");
		var d = Add<Dialog>("d");
		menus.GotoMenu(a);
		menus.GotoMenu(d);
		// a stays before the dialog while the dialog closes, and stops once it has closed.
		Assert.True(menus.IsBeforeDialog(a));
		menus.PopMenu();
		Assert.True(menus.IsBeforeDialog(a));
		Scene.Run(2f);
		Assert.False(menus.IsBeforeDialog(a));
	}

	[Theory]
	[InlineData(false, "a")]
	[InlineData(true, "b")]
	public void BackPopsUnlessTheMenuTakesIt(bool overrideBack, string top)
	{
		var menus = Manager();
		var a = Add<Recorder>("a");
		var b = Add<Recorder>("b");
		b.Back = overrideBack;
		menus.GotoMenu(a);
		menus.GotoMenu(b);
		// Two presses: without an override the first pops b and the second leaves a, the bottom
		// menu, in place. With an override b keeps both presses.
		Engine.Key(KeyCode.Escape);
		Engine.Step(Scene.FrameTime);
		Engine.Key(KeyCode.Escape);
		Engine.Step(Scene.FrameTime);
		Assert.Equal(top, menus.CurrentMenu.name);
	}

	[Fact]
	public void MainMenuOpensItsMenusAndStartsTheGame()
	{
		var scene = Scene.Start();
		Scene.Run(3f);
		Assert.Same(scene.MainMenu, scene.Menus.CurrentMenu);
		Scene.Click("options");
		Assert.Same(scene.OptionsMenu, scene.Menus.CurrentMenu);
		Scene.Run(1f);
		Assert.NotNull(Engine.FindDrawn("Credits"));
		Engine.Key(KeyCode.Escape);
		Scene.Run(1f);
		Assert.Same(scene.MainMenu, scene.Menus.CurrentMenu);
		Assert.Equal(NavigationDirection.Back, scene.Menus.LastNavigationDirection);
		Scene.Click("play");
		Assert.Same(scene.InGameUI, scene.Menus.CurrentMenu);
		Scene.Run(1f);
		Scene.Click("pause");
		Assert.Same(scene.PausedMenu, scene.Menus.CurrentMenu);
	}

	[Fact]
	public void EndOfRoundPlaysAgainThroughOneHold()
	{
		var scene = Scene.Start();
		scene.UnlocksManager.TutorialState = UnlocksManager.TutorialStates.Off;
		Scene.Run(3f);
		Scene.Click("play");
		// Steps up to 900 frames for the round to end on its own, stopping as soon as the end
		// screen is current.
		for (int i = 0; i < 900 && scene.Menus.CurrentMenu != scene.EndGameUI; i++) Engine.Step(Scene.FrameTime);
		Assert.Same(scene.EndGameUI, scene.Menus.CurrentMenu);
		Scene.Run(5f);
		Scene.Click("play again");
		Assert.Same(scene.InGameUI, scene.Menus.CurrentMenu);
		// Playing again goes straight to the game; the main menu is never activated on the way.
		Assert.Equal(MenuStates.Inactive, scene.Menus.GetMenuState(scene.MainMenu));
		Assert.False(scene.Hero.IsGameOver);
	}

	[Fact]
	public void AnUpgradeIsBoughtOnTheSecondClickOnly()
	{
		var scene = Scene.Start();
		scene.UnlocksManager.FruitCurrency = 1000;
		Scene.Run(3f);
		Scene.Click("animals");
		Scene.Run(2f);
		var lion = scene.UnlocksManager.Animals[0];
		Scene.Click("speed");
		Scene.Run(0.5f);
		Assert.NotNull(Engine.FindDrawn("confirm"));
		Assert.Equal(0, lion.UpgradeLevels[0]);
		// The first click on speed only shows "confirm". The second buys level 1 for 100, taking
		// 1000 to 900.
		Scene.Click("confirm");
		Assert.Equal(1, lion.UpgradeLevels[0]);
		Assert.Equal(900, scene.UnlocksManager.FruitCurrency);
	}

	[Theory]
	[InlineData("yes", true)]
	[InlineData("no", false)]
	public void ConfirmationDialogAnswersAndGoesAway(string button, bool answer)
	{
		var scene = Scene.Start();
		var results = new List<bool>();
		var dialog = scene.ConfirmationDialog.Show(scene.Menus, results.Add, "sure?");
		Scene.Run(1f);
		Assert.NotNull(Engine.FindDrawn("sure?"));
		Scene.Click(button);
		Assert.Equal(new[] { answer }, results);
		Assert.Equal(MenuStates.Closing, scene.Menus.GetMenuState(dialog));
		Scene.Run(2f);
		// Compared with == instead of Assert.Null, so the check goes through the type's own
		// equality, which counts the closed dialog as gone.
		Assert.True(dialog == null);
		Assert.Null(Engine.FindDrawn("sure?"));
	}
}
