using System;
using System.Collections.Generic;
using UnityEngine;

using DORDETEC;

public class EndGameUI : ContentMenu
{
  public const float MinimumDelay = 0.8f;
  public const float ChefAwakeDelay = 2.5f;
  public const float ChefCelebrationDuration = 0.8f;
  public Social Social;

  public UnityEngine.Texture2D TryAgainTrophy;
  public UnityEngine.Texture2D BestTrophy;
  public UnityEngine.Texture2D DailyBestTrophy;
  public UnityEngine.Texture2D[] FruitIcons;
  public UnityEngine.Texture2D TrophiesIcon;
  public UnityEngine.Texture2D ReplayIcon;
  public UnityEngine.Texture2D ScoresIcon;
  public UnityEngine.Texture2D UpgradesIcon;
  public UnityEngine.Texture2D InfoIcon;
  public UnityEngine.Texture2D FacebookIcon;
  public UnityEngine.Texture2D TwitterIcon;

  public UIStyle ScoreLabelStyle;
  public UIStyle ScoreValueStyle;
  public UIStyle CountValueStyle;

  public MusicPlayer MusicPlayer;
  public MainMenu MainMenu;
  public GameManager Game;
  public AudioClip StampSound;
  public AudioClip PopSound;
  public AudioClip MusicStringsOut;

  public UIStyle ButtonFrame;
  public Image WatchAdImage;
  public UIStyle WatchAdTitleStyle;
  public UIStyle WatchAdTextStyle;


  public int GameScore;
  public int GameFruit;

  Leaderboard leaderboard;
  long bestScore, dailyBestScore;

  int soundStateCache;

  bool canWatchAd;
  public Color YesBtnColor = Color.green;
  public Color YesTxtColor = Color.green;
  public Color NoBtnColor = Color.red;
  public Color NoTxtColor = Color.red;

  GUIContent YesContent = new GUIContent("Yes");
  GUIContent NoContent = new GUIContent("No");

  public InterstitialManager Interstitials { get { return Game.InGameUI.Interstitials; } }

  public float Delay { get { return ContentInDelay; } }
  public float FruitCountLerp { get { return GetInActivationLerp(0.6f, 0.2f + Delay); } }

  public bool WaitingOnAdWatch { get { return canWatchAd; } }


  protected override void Awake()
  {
    if (Game == null)
      Game = FindObjectOfType<GameManager>();

    if (MainMenu == null)
      MainMenu = FindObjectOfType<MainMenu>();

    if (Social == null)
      Social = FindObjectOfType<Social>();

    base.Awake();
  }

  public override void Activate()
  {
    GameScore = Game.Score;
    GameFruit = Game.GameFruit;

    string theme, animal;
    GetGameMetadata(out theme, out animal);

    bestScore = Social.AllTimeHighScore;
    dailyBestScore = Social.IsDailyHighScoreValid ? Social.DailyHighScore : 0;

    Social.PostScore(GameScore, String.Format("T:{0}|A:{1}", theme, animal));

    soundStateCache = 0;

    string noFruit = Game.Hero.Features.Archetype.NoFruitAchievement;
    if (GameFruit == 0 && !String.IsNullOrEmpty(noFruit))
      Social.UnlockAchievement(noFruit);

    ContentInDelay = (Game.Chef.IsAwake ? ChefAwakeDelay : MinimumDelay);

    MusicPlayer.CurrentTrack = MusicPlayer.Tracks.None;

    if (!MusicPlayer.IsMuted && MusicStringsOut != null)
      AudioSource.PlayClipAtPoint(MusicStringsOut, Vector3.zero);

    AnimalSelectListMenu selectMenu = MainMenu.AnimalSelectList;
    if (selectMenu != null)
      hasNewUpgrades = selectMenu.GetHasNewUpgrades();

    canWatchAd = AdvertManager.Instance.GetIsReady() && Game.ReviveCount == 0 && GameScore > 50;



    base.Activate();
  }

  public void Update()
  {
    if (IsActive)
    {
      if (Input.GetButtonDown("Jump") && TimeSinceStateChange > 0.2f)
      {
        PopToGame();
        Game.Restart();
      }


      if (WaitingOnAdWatch)
      {
      }
      else
      {
        if (AnimationTime <= ContentInDelay && Game.Chef.IsCelebrating)
          ContentInDelay = Mathf.Min(ContentInDelay, AnimationTime + ChefCelebrationDuration);
      }

      if (AnimationTime > ContentInDelay && MusicPlayer.CurrentTrack == MusicPlayer.Tracks.None)
        MusicPlayer.CurrentTrack = MusicPlayer.Tracks.Menu;
    }
  }

  public override void DrawMenu()
  {
    base.DrawMenu();
    Rect btnArea, windowRect;
    GetWindowRect(out btnArea, out windowRect);

    int reportedScore = Mathf.FloorToInt(Easing.PowerOut(0, GameScore, 2f, Mathf.Clamp01(IsActive ? ((AnimationTime - ContentInDelay)/0.9f) : 1)));

    using (var buttonAreaCache = new UIUtility.Group(btnArea))
    {
      if (DrawButton(UIResources.GetButtonRect(btnArea, 0, 4), 0.15f, ReplayIcon, "play again", ButtonAnimation))
      {
        using (Manager.Hold())
        {
          PopToMenu();
          Game.InGameUI.ShowGameOrAd();
        }
      }

      if (DrawButton(UIResources.GetButtonRect(btnArea, 1, 4), 0f, TrophiesIcon, "trophies", ButtonAnimation, 0, DORDETEC.Gaming.IsLoaded))
      {
        Gaming.ShowAchievementsUi();
      }

      if (DrawButton(UIResources.GetButtonRect(btnArea, 2, 4), 0f, ScoresIcon, "scores", ButtonAnimation, 0, DORDETEC.Gaming.IsLoaded))
      {
        Leaderboard leaderboard = Gaming.GetLeaderboard(SocialConfig.GetNames().Leaderboard);

        if (leaderboard != null)
        {
          Gaming.ShowLeaderboardUi(leaderboard);
        }

      }

      if(!DORDETEC.Gaming.IsLoaded)
      {
        Rect trophiesRect = UIResources.GetButtonRect(btnArea, 1, 4);
        Rect scoresRect = UIResources.GetButtonRect(btnArea, 2, 4);

        Rect loginArea = Rect.MinMaxRect(trophiesRect.xMin, trophiesRect.yMin, scoresRect.xMax, scoresRect.yMax);

        if(!IsActive)
          loginArea = loginArea.OffsetN(0, Easing.PowerOut(1.2f, 0f, 2f, GetActivationLerp(0.3f, 0f)));

        float alpha = IsActive ? GetActivationLerp(0.8f, 0.3f) : 1;
        MainMenu.DrawLoginOverlay(loginArea, alpha);
      }

      Rect upgradeButtonArea = UIResources.GetButtonRect(btnArea, 3, 4);
      AnimalSelectListMenu upgradeMenu = MainMenu.AnimalSelectList;
      if (DrawButton(upgradeButtonArea, 0.15f, UpgradesIcon, "upgrades", ButtonAnimation))
      {
        using (Manager.Hold())
        {
          PopToMenu();
          Manager.GotoMenu(upgradeMenu);
        }
      }

      if (hasNewUpgrades)
      {

        Rect info = UIUtility.Anchor(
          RectEx.MinMaxNormalised(upgradeButtonArea, 0.5f, 0f, 0.9f, 0.3f),
          UnityHelper.Size(InfoIcon), UIScale.Uniform, new Vector2(0.9f, 0));

        foreach (var vis in WithAnimation(info, ButtonAnimation))
        {
          float cycle = Time.time % 2;

          info = info.ScaleAroundAnchor(1 + 0.3f * Mathf.Sin(cycle * 3.14f * 7) * Mathf.Pow(0.01f, cycle * cycle));

          GUI.DrawTexture(info, InfoIcon);
        }

      }
      
    }

    float transitionEnd = ContentInDelay + MinimumDelay;
    float gameScoreEnd = transitionEnd + 0.6f;
    float fruitStartDelay = ContentInDelay + 0.2f;

    if (WaitingOnAdWatch)
    {
      using (var scoreArea = new UIUtility.Group(windowRect))
      using (var scoreRotation = new UIUtility.GUIRotate(scoreArea.Bounds.Lerp(0.4f, 0.5f), 4 * Mathf.Sin(TimeSinceStateChange * 50) * Mathf.Pow(0.001f, Mathf.Abs(TimeSinceStateChange - ContentInDelay - 0.9f))))
        foreach (var vis in WithAnimation(scoreArea, ContentAnimation))
        {
          UIResources.WindowFrame.Draw(scoreArea);

          using (var contentArea = scoreArea.Inset(10f))
          {
            using (var trophyArea = contentArea.WidthSlice(0.4f))
            {
              WatchAdImage.Draw(trophyArea.Anchor(WatchAdImage.GetDesiredSize()));
            }

            using (var adArea = contentArea.HeightSlice(0.7f))
            {
              using (var titleArea = adArea.HeightSlice(0.4f))
              {
                WatchAdTitleStyle.Draw(titleArea, "Revive?");
              }

              using (var descriptionArea = adArea.HeightSlice(0.2f))
              {
                WatchAdTextStyle.Draw(descriptionArea, Interstitials.CanShowAds ? "You can watch an ad to revive!" : "Revive for free!");
              }

              using (var viewArea = adArea.Clone())
              {
                using (var layout = viewArea.Grid(2))
                {
                  using (var yesArea = layout.Cell().Inset(0, 0, 5, 0))
                  {
                    using (var yesButtonColor = new UIUtility.GUIColor(YesBtnColor))
                    {
                      ButtonFrame.Draw(yesArea);
                    }

                    using (var yesTextColor = new UIUtility.GUIColor(YesTxtColor))
                    {
                      ScoreValueStyle.Draw(yesArea.Anchor(ScoreValueStyle.CalcSize(YesContent)), YesContent);
                    }

                    if (UIControl.IsClicked(yesArea))
                    {
                      if (Interstitials.CanShowAds)
                      {
                        AdvertManager.Instance.ShowRewardedAd((bool result) =>
                        {
                          Interstitials.NotifyAdViewed();
                          Revive();
                        });
                      }
                      else
                      {
                        Revive();
                      }
                    }
                  }

                  using (var noArea = layout.Cell().Inset(5, 0, 0, 0))
                  {
                    using (var noButtonColor = new UIUtility.GUIColor(NoBtnColor))
                    {
                      ButtonFrame.Draw(noArea);
                    }

                    using (var noTextColor = new UIUtility.GUIColor(NoTxtColor))
                    {
                      ScoreValueStyle.Draw(noArea.Anchor(ScoreValueStyle.CalcSize(NoContent)), NoContent);
                    }

                    if (UIControl.IsClicked(noArea))
                    {
                      canWatchAd = false;
                      ContentInDelay = AnimationTime;
                    }
                  }
                }
              }
            }

            using (var textArea = contentArea.Clone().Inset(0, -10, 0, 0))
            {
              using (var verticalIconList = textArea.Grid(3, 1))
              {
                Color highScoreColor = new Color(1, 1, 0);
                DrawLabeledScore(verticalIconList.Cell(), "Distance", GameScore);
                DrawLabeledScore(verticalIconList.Cell(), "Best", Mathf.Max((int)bestScore, GameScore), GameScore >= bestScore ? highScoreColor : Color.white);
                DrawLabeledScore(verticalIconList.Cell(), "Daily", Mathf.Max((int)dailyBestScore, GameScore), GameScore >= dailyBestScore ? highScoreColor : Color.white);
              }
            }
          }
        }
    }
    else
    {
      float showTrophiesPulse = GetInActivationLerp(0.3f, gameScoreEnd);

      using (var scoreArea = new UIUtility.Group(windowRect))
      using (var scoreRotation = new UIUtility.GUIRotate(scoreArea.Bounds.Lerp(0.4f, 0.5f), (1 - showTrophiesPulse) * 4 * Mathf.Sin(showTrophiesPulse * 3.14f * 6)))
        foreach (var vis in WithAnimation(scoreArea, ContentAnimation))
        {
          UIResources.WindowFrame.Draw(scoreArea);

          using (var contentArea = scoreArea.Inset(10f))
          {
            using (var trophyArea = contentArea.WidthSlice(0.4f))
            {
              float trophyLerp = GetInActivationLerp(0.6f, transitionEnd);

              if (trophyLerp > 0f)
              {
                float scale = 1f / Easing.PowerIn(0.2f, 1f, 7, (0.3f + trophyLerp * 0.7f));

                using (new UIUtility.GUIAlpha(Easing.PowerOut(0, 1, 3, trophyLerp)))
                using (new UIUtility.GUIScale(trophyArea.center + new Vector2(trophyArea.width * 0.3f, 0), scale))
                {
                  Texture2D trophy = GameScore >= bestScore ? BestTrophy : (GameScore >= dailyBestScore ? DailyBestTrophy : TryAgainTrophy);

                  if (trophy != null)
                  {
                    Rect gradientRect = new Rect(0.2f, 0, 0.6f, 1);
                    GUI.DrawTextureWithTexCoords(trophyArea.Anchor(Vector2.Scale(trophy.Size(), gradientRect.Size())), trophy, gradientRect);
                  }
                }

                if (trophyLerp >= 0.1f)
                {
                  if (soundStateCache < 1)
                  {
                    SoundSourcePool.Instance.Play(StampSound);
                    soundStateCache = 1;
                  }
                }
              }

              // Fruit spawn in
              Vector3[] fruitOffsets = { new Vector3(0, -0.1f, 0.7f), new Vector3(-0.2f, 0.12f, 0.7f), new Vector3(0.2f, 0.02f, 0.9f) };
              using (var innerFruitArea = new UIUtility.Group(contentArea).HeightSlice(0.6f).Inset(30, 50, 0, 0))
              {
                using (var fruitArea = innerFruitArea.WidthSlice(innerFruitArea.height))
                {
                  for (int iterator = 0; iterator < FruitIcons.Length; iterator++)
                  {
                    float fruitSpawnIn = GetInActivationLerp(0.6f, iterator * 0.1f + fruitStartDelay);

                    if (fruitSpawnIn <= 0) continue;

                    Vector3 offset = fruitOffsets[iterator];
                    offset.y += (Easing.BackEase(0, 1, 0.3f, Easing.PowerOut(0, 1, 4, fruitSpawnIn)) - 1) * 2;
                    GUI.DrawTexture(fruitArea.OffsetN(offset.x, offset.y).Bounds.ScaleAroundAnchor(offset.z), FruitIcons[iterator]);
                  }
                }

                DrawLabeledCount(innerFruitArea.Clone().Inset(-5, 0, 0, 0), "Fruit", Mathf.RoundToInt(Easing.PowerOut(0, GameFruit, 2f, FruitCountLerp)));
              }

              using (var textArea = contentArea.Clone())
              {
                using (var verticalIconList = textArea.Grid(3, 1))
                {
                  Color highScoreColor = new Color(1, 1, 0);
                  DrawLabeledScore(verticalIconList.Cell(), "Distance", reportedScore);
                  DrawLabeledScore(verticalIconList.Cell(), "Best", Mathf.Max((int)bestScore, reportedScore), reportedScore >= bestScore ? highScoreColor : Color.white);
                  DrawLabeledScore(verticalIconList.Cell(), "Daily", Mathf.Max((int)dailyBestScore, reportedScore), reportedScore >= dailyBestScore ? highScoreColor : Color.white);
                }
              }
            }
          }

          float popFacebookLerp = GetActivationLerp(0.4f, ContentInDelay + 2);
          float popTwitterLerp = GetActivationLerp(0.4f, ContentInDelay + 2.2f);

          if (popFacebookLerp > 0)
          {
            using (var shareButton = new UIUtility.Group(scoreArea).Anchor(new Vector2(80, 80), new Vector2(1.05f, 0f), UIScale.None))
            using (new UIUtility.GUIScale(shareButton.center, Easing.BubbleEase(0f, 1, 1, 4, popFacebookLerp)))
            using (new UIUtility.GUIRotate(shareButton.center, -5))
            {
              UIResources.WindowFrame.Draw(shareButton);
              GUI.DrawTexture(shareButton, FacebookIcon);

              if (UIControl.IsClicked(shareButton))
              {
                PostFacebookScore();
              }
            }

            if (popFacebookLerp >= 0.1f)
            {
              if (soundStateCache < 2)
              {
                SoundSourcePool.Instance.Play(PopSound, null, 0.2f, 0.9f);
                soundStateCache = 2;
              }
            }
          }

          if (popTwitterLerp > 0)
          {
            using (var shareButton = new UIUtility.Group(scoreArea).Anchor(new Vector2(80, 80), new Vector2(1.05f, 0.48f), UIScale.None))
            using (new UIUtility.GUIScale(shareButton.center, Easing.BubbleEase(0f, 1, 1, 4, popTwitterLerp)))
            using (new UIUtility.GUIRotate(shareButton.center, 5 + 3))
            {
              UIResources.WindowFrame.Draw(shareButton);
              GUI.DrawTexture(shareButton, TwitterIcon);

              if (UIControl.IsClicked(shareButton))
              {
                PostTwitterScore();
              }
            }

            if (popTwitterLerp >= 0.1f)
            {
              if (soundStateCache < 3)
              {
                SoundSourcePool.Instance.Play(PopSound, null, 0.2f, 1f);
                soundStateCache = 3;
              }
            }
          }
        }
    }
  }

  void GetGameMetadata(out string theme, out string animal)
  {
    ThemeManager themeManager = FindObjectOfType<ThemeManager>();
    theme = themeManager != null ? themeManager.CurrentTheme.Name : "Paradise";
    animal = Game.Hero.name;
  }

  Dictionary<string, string> animalById = new Dictionary<string, string>
	{
		{ "Lion", "L" },
		{ "Pig", "P" },
		{ "Rabbit", "r" },
		{ "Frog", "F" },
		{ "Boar", "a" },
		{ "Hippo", "H" },
		{ "Cat", "C" },
		{ "Bull", "l" },
		{ "Bear", "B" },
		{ "Dog", "d" },
		{ "Rhino" , "R" },
		{ "Deer", "D" },
		{ "Elephant", "E" },
		{ "Monkey", "M" },
		{ "Crab", "c" }
	};

  string GetAnimalId(string animal)
  {
    string result;
    return animalById.TryGetValue(animal, out result) ? result : "u";
  }

  string GetThemeId(string theme)
  {
    return theme[0].ToString();
  }

  string GetHashedScore(int score, string animal, string theme)
  {
    return (score * (score + 2) % 14).ToString("X")
      + score.ToString("X")
      + GetAnimalId(animal)
      + GetThemeId(theme);
  }

  void PostFacebookScore()
  {
    string theme, animal;
    GetGameMetadata(out theme, out animal);
    string hashedScore = GetHashedScore(GameScore, animal, theme);
    string scoreUrl = "http://studio.example/p/animaldash/i.php?key=" + hashedScore;

    UriBuilder fb = new UriBuilder("https", "www.facebook.com");
    fb.Path = "/dialog/feed";
    fb.Query = "app_id=YOUR_FACEBOOK_APP_ID"
      + "&name=" + Uri.EscapeUriString("Animal Dash!")
      + "&caption=" + Uri.EscapeUriString("Northwind Games")
      + "&description=" + Uri.EscapeUriString(animal + " dashed through " + GameScore + "m of " + theme + ", you wont believe what happened next!")
      + "&redirect_uri=" + Uri.EscapeUriString("http://facebook.com/")
      + "&link=" + Uri.EscapeUriString(scoreUrl)
      + "&picture=" + Uri.EscapeUriString(scoreUrl);


    Application.OpenURL(fb.Uri.AbsoluteUri);
  }

  void PostTwitterScore()
  {
    string theme, animal;
    GetGameMetadata(out theme, out animal);
    string hashedScore = GetHashedScore(GameScore, animal, theme);

    string from = string.Empty;

#if UNITY_IOS
		from = "iPhone";
#elif UNITY_ANDROID
    from = "Android";
#endif
    List<string> hashtags = new List<string>();

    hashtags.Add("AnimalDash");
    hashtags.Add(from);


    UriBuilder twitter = new UriBuilder("https", "twitter.com");
    twitter.Path = "/intent/tweet/";
    twitter.Query = "text=" + Uri.EscapeDataString("Scored " + GameScore + " with #" + animal)
      + "&url=" + Uri.EscapeUriString("http://studio.example/p/animaldash/t.php?key=" + hashedScore)
      + "&hashtags=" + Uri.EscapeUriString(string.Join(",", hashtags.ToArray()))
      + "&related=" + Uri.EscapeUriString("northwindgames");


    Application.OpenURL(twitter.Uri.AbsoluteUri);
  }

  void DrawLabeledCount(Rect rect, string label, int count)
  {
    string countStr = count + string.Empty;

    Vector2 labelSize = ScoreLabelStyle.CalcSize(label);
    Vector2 countSize = CountValueStyle.CalcSize(countStr);

    using (var container = new UIUtility.Group(rect).Anchor(new Vector2(rect.width, labelSize.y + countSize.y), new Vector2(0, 0.5f)))
    {
      using (new UIUtility.SkinAlignment(ScoreLabelStyle.Style, TextAnchor.MiddleLeft))
      {
        ScoreLabelStyle.Draw(container.HeightSlice(labelSize.y).Offset(15, 5), label);
      }

      using (new UIUtility.SkinAlignment(CountValueStyle.Style, TextAnchor.MiddleLeft))
      {
        CountValueStyle.Draw(container.Clone(), countStr);
      }
    }
  }

  void DrawLabeledScore(Rect rect, string label, int count)
  {
    DrawLabeledScore(rect, label, count, Color.white);
  }

  void DrawLabeledScore(Rect rect, string label, int count, Color color)
  {
    string countStr = count + string.Empty;

    Vector2 labelSize = ScoreLabelStyle.CalcSize(label);
    Vector2 countSize = ScoreValueStyle.CalcSize(countStr);

    using (var container = new UIUtility.Group(rect).Anchor(new Vector2(rect.width, labelSize.y + countSize.y)))
    {
      using (var upperArea = container.HeightSlice(labelSize.y))
      using (var upperLabel = upperArea.Offset(0, 10).HCenter(labelSize.x))
      {
        ScoreLabelStyle.Draw(upperLabel, label);
      }

      using (new UIUtility.GUIColor(color))
      using (var lowerArea = container.HeightSlice(countSize.y))
      using (var lowerLabel = lowerArea.HCenter(countSize.x))
      {
        ScoreValueStyle.Draw(lowerLabel, countStr);
      }
    }
  }

  public override bool OverrideBack()
  {
    PopToMenu();
    return true;
  }

  protected void Revive()
  {
    PopToGame();
    Game.Revive();
  }

  protected void PopToMenu()
  {
    Manager.PopMenu(2);

    if (!(Manager.CurrentMenu is MainMenu))
      Debug.LogError("MainMenu is expected!");
  }

  protected InGameUI PopToGame()
  {
    Manager.PopMenu(1);

    if (!(Manager.CurrentMenu is InGameUI))
      Debug.LogError("InGameUI is expected before EndGameUI!");

    return Manager.CurrentMenu as InGameUI;
  }

  bool hasNewUpgrades;

  void ShowVideoAd(bool result)
  {
    Interstitials.NotifyAdViewed();
    Revive();
  }
}
