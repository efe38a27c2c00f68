using System;
using UnityEngine;
using Xunit;

public class UiTests
{
	[Fact]
	public void GroupSlicesShareTheWholeHeightAndCloneTakesTheRest()
	{
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Rect top = g.HeightSlice(0.4f);
		Rect gap = g.HeightSlice(5);
		Rect bottom = g.HeightSlice(0.2f, true);
		Assert.Equal(new Rect(0, 0, 200, 40), top);
		Assert.Equal(new Rect(0, 40, 200, 5), gap);
		Assert.Equal(new Rect(0, 80, 200, 20), bottom);
		Assert.Equal(new Rect(0, 45, 200, 35), (Rect)g.Clone());
		Assert.Equal(new Rect(0, 0, 200, 100), (Rect)g);
		Assert.Equal(new Rect(150, 45, 50, 35), (Rect)g.WidthSlice(50, true));
	}

	[Theory]
	[InlineData(1f, 0f, 120f, 0f)]      // top-right corner
	[InlineData(0.5f, 0.5f, 60f, 30f)]  // centred
	public void GroupAnchorPlacesTheBoxAtTheAnchor(float ax, float ay, float x, float y)
	{
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Assert.Equal(new Rect(x, y, 80, 40), (Rect)g.Anchor(new Vector2(80, 40), new Vector2(ax, ay)));
	}

	[Fact]
	public void GroupAnchorShrinksToFitAndGridExtrapolates()
	{
		var g = new UIUtility.Group(new Rect(0, 0, 200, 100));
		Assert.Equal(new Rect(0, 25, 200, 50), (Rect)g.Anchor(new Vector2(400, 100)));
		var grid = g.Grid(4, 2);
		grid.Cell();
		Assert.Equal(new Rect(50, 0, 50, 50), (Rect)grid.Cell());
		Assert.Equal(new Rect(200, 50, 50, 50), (Rect)grid.Cell(4, 1));
	}
}

public class UiInputTests
{
	/// <summary>Runs an action in every OnGUI pass, inside the game's scaled GUI scope.</summary>
	class GuiProbe : MonoBehaviour
	{
		public Action Gui;
		void OnGUI() { using (ScreenExt.BeginScaledScope()) Gui(); }
	}

	static void OnGui(Action gui)
	{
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
		Engine.Step(Scene.FrameTime);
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
		Engine.Press(new Vector2(600, 300));
		Engine.Move(new Vector2(400, 300));
		Engine.Release(new Vector2(240, 300));
		Engine.Step(Scene.FrameTime);
		Assert.Equal(1, panel.TargetIndex);
		Assert.True(panel.IsScrolling);
		Scene.Run(2f);
		Assert.False(panel.IsScrolling);
		Assert.True(panel.StableState);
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
		music.CurrentTrack = MusicPlayer.Tracks.Gameplay;
		music.CurrentTrack = MusicPlayer.Tracks.Menu;
		Assert.Equal(new[] { "gameplay", "menu" }, AudioSource.Played);
		music.ChangeMuted(true);

		Scene.Empty(prefs);
		Assert.True(new GameObject("Music").AddComponent<MusicPlayer>().IsMuted);
	}

	[Fact]
	public void SoundGeneratorPlaysOneOfItsClipsThroughThePool()
	{
		Scene.Empty();
		var sound = ScriptableObject.CreateInstance<SoundGenerator>();
		Assert.False(sound.Play());
		sound.Clips = new[] { new AudioClip("pop") };
		for (int i = 0; i < 10; i++) Assert.True(sound.Play(Vector3.one, 0.5f));
		Assert.Equal(10, AudioSource.Played.Count);
	}
}
