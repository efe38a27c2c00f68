/*
 * Runs the in-round HUD as a menu screen. Activating it by forward navigation starts a round on
 * the GameManager. Update switches the music to gameplay and moves to the end-game screen once the
 * hero reports game over, and removal resets the game and restores menu music. DrawMenu draws the
 * boost charges, distance score, fruit zoomer, hearts, tutorial UI and pulsing jump and dash
 * hints, each inside the base class's content animation. The smoothed boost value and charge-gain
 * time carry over between repaints and are cleared on every Activate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class InGameUI : ContentMenu
{
    public GameManager Game;
    public MusicPlayer MusicPlayer;
    public InterstitialManager Interstitials;
    public Texture2D BoostCapacity;
    public Texture2D BoostCharging;
    public Texture2D BoostReady;
    public Material BoostProgressMaterial;
    public float BoostY;
    public float BoostHeight;
    public float HealthY = 0.8f;
    public float HealthHeight = 80;
    public float BuffY;
    public float BuffSize;
    public float BuffSpacingFactor;
    public UIStyle ScoreFont;
    public UIStyle FruitFont;
    public TapToBreakMenu TapToBreakUI;
    public EndGameUI EndGameUI;
    public Menu PausedUI;
    public FruitZoomer FruitZoomer;
    public WaterVisual Water;



    /// <summary>
    /// Boost meter value eased toward the hero's Boost on each repaint, so the charge fill rises
    /// gradually.
    /// </summary>
    [NonSerialized]
    float boostSmoothed;

    /// <summary>
    /// Whole ready charges seen on the previous repaint, compared with the current count to detect
    /// a newly gained charge.
    /// </summary>
    [NonSerialized]
    int previousBoost;

    /// <summary>
    /// Time.time when the ready-charge count last rose; drives the pop on the newest ready icon.
    /// </summary>
    [NonSerialized]
    float boostGainTime;


    public float AdShowDelay;


    /// <summary>
    /// The screen reports itself expired as soon as it is not active.
    /// </summary>
    public override bool Expired
    {
        get
        {
            return !IsActive;
        }
    }


    /// <summary>
    /// When set, DrawMenu returns at once, so no HUD, tutorial UI or base menu content is drawn.
    /// </summary>
    public bool DisableUI;


    // Health
    public Texture2D HeartBackground, HeartForeground;
    public Material HeartProgressMaterial;


    /// <summary>
    /// DrawMenu sets _Progress on these materials on every repaint, so working on copies keeps
    /// those writes off the assigned material assets.
    /// </summary>
    public void Awake()
    {
        base.Awake();

        // clone write-once materials
        if (BoostProgressMaterial != null)
            BoostProgressMaterial = new Material(BoostProgressMaterial);
        if (HeartProgressMaterial != null)
            HeartProgressMaterial = new Material(HeartProgressMaterial);
    }


    public override void Activate()
    {
        // Only forward navigation starts a round and the ad coroutine; reaching this screen any
        // other way keeps the running round as it is.
        if (Manager.LastNavigationDirection == NavigationDirection.Forward)
        {
            Game.BeginRound();
            StartCoroutine("StartShowingAd");
        }

        Water.SetGradient(false);

        // With previousBoost at 0, any charges already held on the first repaint count as newly
        // gained and play the gain pop.
        boostSmoothed = 0;
        previousBoost = 0;
        boostGainTime = 0;

        base.Activate();
    }


    public override void Deactivate()
    {
        Water.SetGradient(true);

        base.Deactivate();

    }


    public override void Removed()
    {
        Game.Reset();
        // The coroutine was started by its string name, and Unity's StopCoroutine(string) only
        // stops coroutines started that way.
        StopCoroutine("StartShowingAd");
        MusicPlayer.CurrentTrack = global::MusicPlayer.Tracks.Menu;

        base.Removed();
    }


    private void EndGame()
    {
        Game.EndRound();

        Manager.GotoMenu(EndGameUI);
    }


    IEnumerator StartShowingAd()
    {
        yield return new WaitForSeconds(AdShowDelay);
    }


    public void Update()
    {
        // only process state if menu is active
        if (IsActive)
        {
            // Music switches only after the screen has spent over 0.35 s in its current state;
            // after that the track is assigned again every frame.
            if (TimeSinceStateChange > 0.35f)
                MusicPlayer.CurrentTrack = global::MusicPlayer.Tracks.Gameplay;

            // Game may be unassigned, so the hero is looked up with a null guard before the
            // game-over check.
            var roo = (Game != null) ? Game.Hero : null;
            if (roo != null && roo.IsGameOver)
                EndGame();
        }
    }


    /// <summary>
    /// Runs on every GUI event; the boost and heart sections draw only on Repaint, while the score,
    /// fruit zoomer and tutorial UI run on all events.
    /// </summary>
    public override void DrawMenu()
    {
        if (DisableUI)
            return;

        var roo = Game.Hero;

        // boost
        if (roo != null && Event.current.type == EventType.Repaint)
        {
            Vector2 iconSize = UnityHelper.SizeWithHeight(BoostCharging, BoostHeight);

            // boost value calculations
            const float khMeterLerpSpeed = 10;
            // The factor deltaTime × 10 closes about a sixth of the gap per repaint at 60 fps.
            boostSmoothed = Mathf.Lerp(boostSmoothed, roo.Boost, Time.deltaTime * khMeterLerpSpeed);
            // Smoothing applies only to increases; spending boost snaps the meter down at once.
            if (roo.Boost < boostSmoothed)
                boostSmoothed = roo.Boost;
            int boostMax = roo.BoostMax;
            // Boost 2.6 with BoostMax 3 gives 2 ready icons; values below 0 or above BoostMax are
            // clamped into that range.
            int readyCharges = Mathf.Clamp(Mathf.FloorToInt(roo.Boost), 0, boostMax);
            // Fraction of the charging icon to fill. With boostSmoothed 2.6 and readyCharges 2 this
            // is 0.6; while the smoothed value still lags below a new whole charge it is 0.
            float chargeProgress = Mathf.Max(0, boostSmoothed - readyCharges) % 1;
            // TimeSinceBoost measured in half-second units, with NaN counted as finished. With
            // BoostMax 3 the boost animation runs while boostingT < 1.3, which is 0.65 s.
            float boostingT = float.IsNaN(roo.TimeSinceBoost) ? 1 : roo.TimeSinceBoost / 0.5f;
            bool boosting = boostingT < 1 + 0.1f * boostMax;

            // Only an increase stamps the gain time; losing a charge updates the count without
            // restarting the pop.
            if (previousBoost != readyCharges)
            {
                if (readyCharges > previousBoost)
                    boostGainTime = Time.time;
                previousBoost = readyCharges;
            }
            float boostGainT = Time.time - boostGainTime;

            // The boost row covers normalised x 0.28 to 0.72 at full height.
            Rect area = RectEx.MinMaxNormalised(ScreenExt.Bounds, 0.28f, 0, 0.72f, 1);

            if (Game.IsTutorialActive)
            {
                // While the fruit tutorial's UI activates, the row eases up to 150 units left.
                float fruitActivation = Game.GetTutorialUIActivation<FruitTutorial>(0.4f, 0.4f);
                if (fruitActivation > 0)
                {
                    float shift = Easing.PowerInOut(0, -150, 3, fruitActivation);
                    area = RectEx.Offset(area, shift, 0);
                }
            }

            IconLayout layout = new IconLayout(area, boostMax, 100, BoostY, BoostHeight);
            // The body runs while the result reports visible and disposes it at the end of each
            // pass, so nothing is drawn when the animation hides the content.
            BoundAnimationResults anim = WithAnimation(layout.Area, ContentAnimation, 0);
            while (anim.IsVisible)
            {
                // While boosting, index -1 adds one extra icon, which shrinks away as the boost
                // animation runs.
                for (int i = boosting ? -1 : 0; i < boostMax; ++i)
                {
                    Rect iconRect = layout.GetRect(i, 0);
                    if (boosting)
                    {
                        if (i < boostMax - 1)
                        {
                            // t runs from 1 to 0 as boostingT goes from 0 to 1, so these icons
                            // start at layout.GetRect(i, 1) and ease back to their own rect; the
                            // last slot is left out here.
                            float t = Easing.PowerIn(1, 0, 2, Mathf.Clamp01(boostingT));
                            Rect nextIconRect = layout.GetRect(i, 1);
                            iconRect = RectEx.Lerp(iconRect, nextIconRect, t);
                        }
                        if (i == -1)
                        {
                            // Scale starts at BackEase(0, 1, 0.5f, 1) and reaches BackEase(0, 1,
                            // 0.5f, 0) once boostingT passes 0.7, which is 0.35 s.
                            float t = Easing.PowerOut(1, 0, 2, Mathf.Clamp01(boostingT / 0.7f));
                            iconRect = RectEx.ScaleAroundAnchor(iconRect, Vector2.one * Easing.BackEase(0, 1, 0.5f, t), new Vector2(0.5f, 0.5f));
                        }
                        if (i == boostMax - 1)
                        {
                            // Worked values: boostingT ≤ 0.3 gives t 0, so the icon is skipped by
                            // the size check; 0.65 gives 0.5; 1 gives full size.
                            float t = Mathf.Clamp01(1 - (1 - boostingT) / 0.7f);
                            iconRect = RectEx.ScaleAroundAnchor(iconRect, Vector2.one * Easing.PowerOut(0, 1, 1, t), new Vector2(0.5f, 0.5f));
                        }
                    }
                    if (i == readyCharges - 1)
                        iconRect = RectEx.ScaleAroundAnchor(iconRect, Easing.Bubble(boostGainT, 50, 0.00004f, 0.2f));
                    // Icons scaled to one pixel or less are skipped, which hides collapsed
                    // boost-animation slots.
                    if (iconRect.width <= 1 || iconRect.height <= 1)
                        continue;

                    // Index -1 always passes this test, so the outgoing icon is drawn as ready.
                    if (i < readyCharges)
                    {
                        GUI.DrawTexture(iconRect, BoostReady);
                    }
                    else
                    {
                        GUI.DrawTexture(iconRect, BoostCapacity);

                        // Only the first empty slot shows partial fill through _Progress; the
                        // remaining empty slots show capacity alone.
                        if (i == readyCharges)
                        {
                            BoostProgressMaterial.SetFloat("_Progress", chargeProgress);
                            Graphics.DrawTexture(iconRect, BoostCharging, BoostProgressMaterial);
                        }
                    }
                }

                anim.Dispose();
            }
        }

        // score
        Rect scorePosition = new Rect(5, 5, 64, 64);

        BoundAnimationResults anim2 = WithAnimation(scorePosition, ContentAnimation, 0.1f);

        while (anim2.IsVisible)
        {
            if (ScoreFont != null && !Game.IsTutorialActive)
            {
                // The score is rounded to the nearest whole number, so 123.6 shows as "124m". It
                // is hidden during tutorials.
                GUIContent title = new GUIContent("" + Mathf.RoundToInt(Game.Score) + "m");

                Vector2 size = ScoreFont.Style.CalcSize(title);
                Rect position = new Rect(scorePosition.xMax, scorePosition.center.y - size.y / 2, size.x, size.y);
                GUI.Label(position, title, ScoreFont.Style);
            }

            anim2.Dispose();
        }



        // The zoomer is anchored as a 40×40 unscaled area at the top-right corner.
        FruitZoomer.Draw(ScreenExt.Bounds.Anchor(new Vector2(40, 40), UIScale.None, new Vector2(1, 0)));

        // health
        if (!Game.IsTutorialActive && roo != null && Event.current.type == EventType.Repaint)
        {
            int hpMax = roo.HPMax;
            int hp = Mathf.Clamp(Mathf.CeilToInt(roo.HP * 4), 1, hpMax * 4);
            int rows = (hpMax % 6 == 0) ? hpMax / 6 : hpMax / 6 + 1;
            int cols = Mathf.Min(hpMax, 6);



            // Hearts are laid out six per row across normalised x 0.1 to 0.9.
            IconLayout hpLayout = new IconLayout(ScreenExt.Bounds.MinMaxNormalised(0.1f, 0, 0.9f, 1), hpMax, 6, HealthY, HealthHeight);

            // intro animation
            float healthActivation = GetActivationLerp(0.5f, 0);
            if (Game.CurrentlyRunningTutorial is StateClearTutorial)
            {
                healthActivation = 0;
            }
            else
            {
                healthActivation *= 1-Game.GetTutorialUIActivation<StateClearTutorial>(0.5f, 0);
            }

            if (healthActivation < 1)
            {
                // Activation 0 gives an offset of 1.5 in OffsetN units, easing to 0 at full
                // activation.
                hpLayout.Area = RectEx.OffsetN(hpLayout.Area, 0, Easing.PowerInOut(1.5f, 0, 2, healthActivation));
            }

            // damage taken animation
            float tookDamage = 0;
            // At HP ≤ 1 while below max, the modulo keeps cycling, so the pulse repeats every
            // second; otherwise it plays only within one second of hitting an obstacle.
            if (roo.HP <= 1 && roo.HP < roo.HPMax
            || roo.TimeSinceObstacle < 1)
            {
                tookDamage = roo.TimeSinceObstacle % 1;
            }

            BoundAnimationResults anim3 = WithAnimation(hpLayout.Area, ContentAnimation, 0.15f);

            while (anim3.IsVisible)
            {
                for (int i = 0; i < hpMax; ++i)
                {
                    Rect rect = hpLayout.GetRect(i, 0);

                    // HP 2.3 gives fills 1, 1, 0.3 and 0 for hearts 0 to 3.
                    float heartFrac = Mathf.Clamp01(roo.HP - i);
                    // Only the heart whose range holds HP pulses. With HP exactly 3, that is heart
                    // 3, which is still empty.
                    if (roo.HP >= i && roo.HP < i + 1)
                    {
                        if (tookDamage > 0 && IsActive)
                            rect = RectEx.ScaleAroundAnchor(rect, Easing.Bubble(tookDamage, 50, 0.00004f, 0.2f));
                    }

                    // HPRegen is a window below the next quarter. With heartFrac 0.7 (count 2.8)
                    // and HPRegen 0.5, 2.8 > 2.5, so BackEase of 0.6 is added. HPRegen 0 never
                    // enters the branch, so it never divides by zero.
                    float healthRegenT = roo.Features.HPRegen;
                    float healthCount = heartFrac * 4;
                    float healthCountLower = Mathf.Floor(healthCount);
                    float healthCountUpper = healthCountLower + 1;
                    float heartDutyCycle = healthCountLower;
                    if (healthCount > healthCountUpper - healthRegenT)
                    {
                        heartDutyCycle += Easing.BackEase(0, 1, 0.5f, 1 - (healthCountUpper - healthCount) / healthRegenT);
                    }
                    // A full heart reaches 4 and becomes 5, so _Progress gets 1.25 and the
                    // background is skipped.
                    if (heartDutyCycle >= 4) ++heartDutyCycle; // show two full piece hearts; <4 :: one heart 4 :: no heart >4 :: two full hearts

                    if (heartDutyCycle < 4)
                    {
                        GUI.DrawTexture(rect, HeartBackground);
                    }
                    if (heartDutyCycle > 0)
                    {
                        HeartProgressMaterial.SetFloat("_Progress", heartDutyCycle / 4);
                        Graphics.DrawTexture(rect, HeartForeground, HeartProgressMaterial);
                    }
                }

                anim3.Dispose();
            }
        }

        // The previous tutorial draws while its UI activation is above 0, and before the current
        // tutorial, which is drawn over it.
        if (Game.PreviousRunningTutorial != null && Game.PreviousRunningTutorial.GetUIActivation(1,0) > 0)
            Game.PreviousRunningTutorial.DrawUI();

        if (Game.CurrentlyRunningTutorial != null)
            Game.CurrentlyRunningTutorial.DrawUI();
        
        // The hints sit in the lower-left and lower-right screen regions.
        if (Game.IsTutorialActive && Event.current.type == EventType.Repaint)
        {
            float jumpActivation = Game.GetTutorialUIActivation<JumpingTutorial>(0.3f, 0.4f);
            float dashActivation = Game.GetTutorialUIActivation<DashingTutorial>(0.3f, 0.4f);

            if (jumpActivation > 0)
            {
                Rect jumpArea = RectEx.MinMaxNormalised(ScreenExt.Bounds, 0.1f, 0.65f, 0.4f, 0.95f).Anchor(
                    new Vector2(1, 1), UIScale.Uniform);
                DrawPulsingButton(jumpArea, jumpActivation, "Jump");
            }
            if (dashActivation > 0)
            {
                Rect dashArea = RectEx.MinMaxNormalised(ScreenExt.Bounds, 0.6f, 0.65f, 0.9f, 0.95f).Anchor(
                    new Vector2(1, 1), UIScale.Uniform);
                DrawPulsingButton(dashArea, dashActivation, "Dash");
            }
        }


        base.DrawMenu();
    }


    /// <summary>
    /// Scale is the eased activation times a wobble restarting every 2 s. 0.0002^t decays the 10%
    /// sine, so at t = 0.5 it is about 1.4%.
    /// </summary>
    void DrawPulsingButton(Rect rect, float activation, string content)
    {
        float t = Time.time % 2;
        float impulse = Easing.PowerOut(0, 1, 3, activation)*
                        (1 + Mathf.Pow(0.0002f, t) * Mathf.Sin(t * 20) * 0.1f);
        if (impulse > 0)
        {
            using (new UIUtility.GUIScale(rect.center, impulse))
                this.UIResources.WindowFrame.Draw(rect, content);
        }
    }



    public void Game_OnFruit(Animal animal, Fruit fruit)
    {
        FruitZoomer.BeginSling(fruit);
    }


    public void Pause()
    {
        Manager.GotoMenu(PausedUI);
    }


    /// <summary>
    /// Back goes to the pause menu when one is assigned and returns true; otherwise it returns
    /// false.
    /// </summary>
    public override bool OverrideBack()
    {
        if (PausedUI != null)
        {
            Manager.GotoMenu(PausedUI);
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// TryShowAd is only attempted when Interstitials is assigned. If an ad plays, the tap-to-break
    /// screen is shown; otherwise this screen is navigated to.
    /// </summary>
    public void ShowGameOrAd()
    {
        bool adIsPlaying = false;

        // ads
        adIsPlaying |= Interstitials != null && Interstitials.TryShowAd();

        // transition
        if (adIsPlaying)
            Manager.GotoMenu(TapToBreakUI);
        else
            Manager.GotoMenu(this);
    }
}
