/*
 * Draws an animal selection screen in immediate-mode GUI: a horizontal strip of animal cards
 * across the top, and below it a swipeable detail panel per animal with its icon, description,
 * unlock or select button and a grid of upgrade paths. DrawMenu runs on every GUI event. On its
 * first run it creates the swipe panel, aimed at the current start animal, and then the card
 * scroller, whose starting offset is derived from that panel's target. After that it keeps the
 * strip scrolled so the swiped-to card stays in view. Card clicks, arrow and Enter keys, and panel
 * buttons go through ChooseAnimal, which unlocks through UnlocksManager and sets the start hero on
 * GameManager; upgrade buttons spend fruit and level up paths. LateUpdate advances per-upgrade
 * interpolation values kept in each panel item's tag, and DrawMenu reads them to morph the plus
 * icon into a "confirm" label.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class AnimalSelectListMenu : ContentMenu
{
    /// <summary>
    /// Reference size of the card strip before anchoring; the strip is split into VisibleCards
    /// equal slots, so at this size each slot is 1280 / 8 = 160 wide.
    /// </summary>
    public static readonly Vector2 CardSize = new Vector2(1280, 200);
    /// <summary>
    /// Fraction of the column width used for the animal icon, and the scale at which upgrade
    /// descriptions are drawn: the text is measured at width / 0.8 and then drawn shrunk by 0.8, so
    /// it fits the column.
    /// </summary>
    public const float CardHScale = 0.8f;
    /// <summary>
    /// Number of card slots across the strip; the scroller can travel Animals.Length - VisibleCards
    /// slots, for example 4 slots with 12 animals.
    /// </summary>
    public const int VisibleCards = 8;

    /// <summary>
    /// Created lazily in DrawMenu after swipeyPanel; its ScrollN is the strip's offset measured in
    /// card widths, because its Separation is one card width.
    /// </summary>
    UIScrollable scroller;
    /// <summary>
    /// Created lazily in DrawMenu with one index per animal; its live items carry an
    /// AnimalSelectItem Tag that is built the first time that index is drawn.
    /// </summary>
    UISwipeyPanel<AnimalSelectItem> swipeyPanel;

    public GameManager Game;
    public UnlocksManager UnlocksManager;

    Vector3 origCameraPosition;
    Quaternion origCameraRotation;

    [Header("Resources")]
    public Texture2D FruitIcon;
    public Texture2D SelectedIcon, UnselectedIcon;
    public Texture2D PadlockImage;
    public UIStyle AnimalTitleStyle;
    public UIStyle UpgradeTitleStyle;
    public UIStyle DescriptionStyle;
    public UIStyle CostStyle;
    public UIStyle ConfirmStyle;
    public UIStyle IconFrame;
    public Texture2D PlusIcon;
    public Texture2D StarImage;
    public Material IconLockedMaterial;

    /// <summary>
    /// Both are built in Awake; CardAnimation picks one of them depending on IsActive.
    /// </summary>
    StackedAnimation cardInAnimation;
    StackedAnimation cardOutAnimation;

    public ConfirmationButtons ConfirmationButtons;

    public SoundGenerator UpgradePointAssignedSound;
    public SoundGenerator MaxedSound;
    public SoundGenerator LevelUpSound;
    public SoundGenerator AnimalUnlockedSound;
    public SoundGenerator AnimalSelectedSound;
    public SoundGenerator InvalidSound;

    public UnlockAnimal[] Animals
    {
        get { return UnlocksManager.Animals; }
    }
    
    public StackedAnimation CardAnimation
    {
        // The same WithAnimation call in DrawMenu serves both transitions: cards play the
        // in-animation while the menu is active and the out-animation while it is not.
        get { return IsActive ? this.cardInAnimation : this.cardOutAnimation; }
    }

    public override Vector2 Origin
    {
        // Horizontal centre of the screen bounds, at the bounds' normalised 1.0 edge on the
        // vertical axis.
        get { return new Vector2(RectEx.LerpX(ScreenExt.Bounds, 0.5f), RectEx.LerpY(ScreenExt.Bounds, 1.0f)); }
    }
    protected override void Awake()
    {
        // Card in-animation: a pan from a (0, 200) offset to rest, eased with a back-ease driven
        // by the squared time; a scale about the top-centre pivot; and a fade from 0 to 1. The
        // three are combined with + into one stacked animation.
        cardInAnimation = new PanAnimation(new Vector2(0, 200), new Vector2(0, 0)) { EasingFunction = value => Easing.BackEase(0, 1, .2f, value * value)}
            + new ScaleAroundPivotAnimation(new Vector2(0.5f, 1), new Vector2(1, 1), new Vector2(0.5f, 1)) { EasingFunction = value => Easing.PowerOut(0,1,2,value) }
            + new AlphaAnimation(0, 1);

        this.cardInAnimation.SetChildDurations(0.5f, 0.3f);
        // The in-animation starts 0.1 seconds late, while the out-animation below has no delay.
        this.cardInAnimation.Delay = 0.1f;

        // Card out-animation: a pan of 100 units with a power-in ease, an inverse scale from 1 to
        // 1.5 about the card centre, and a fade to 0.
        this.cardOutAnimation = new PanAnimation(new Vector2(0, 0), new Vector2(0, 100)) { EasingFunction = value => Easing.PowerIn(0, 1, 3, value) }
          + new ScaleAroundPivotAnimation(new Vector2(1,1), new Vector2(1.5f,1.5f), new Vector2(0.5f, 0.5f)) { EasingFunction = value => Easing.PowerOut(0,1,2,value), Inverse = true, Duration = 0.6f, SeparationModifier = 0 }
            + new AlphaAnimation(1, 0);

        this.cardOutAnimation.SetChildDurations(0.2f, 0.2f);
        // Camera pose captured here, before base initialisation runs.
        origCameraPosition = Camera.transform.position;
        origCameraRotation = Camera.transform.rotation;
        if (IconLockedMaterial != null)
        {
            // Replaces the assigned material with its own instance, so the SetColor and SetFloat
            // calls in DrawUnlockIcon change this menu's copy and not the shared asset.
            IconLockedMaterial = new Material(IconLockedMaterial);
        }
        base.Awake();
    }

    private UnlockAnimal GetAtIndex(int index)
    {
        // Wraps any index into range; adding Length * 100 makes indices down to -100 * Length
        // non-negative before the modulo. With 5 animals, index -1 gives (-1 + 500) % 5 = 4. In
        // DrawMenu's loop the index is already in range, so this returns Animals[index].
        return Animals[(index + Animals.Length * 100) % Animals.Length];
    }

    public override void Activate()
    {
        base.Activate();
        if (Manager.LastNavigationDirection == NavigationDirection.Forward)
        {
        }    
    }

    public override void Deactivate()
    {
        // The hero object is re-enabled only when the user navigates back out of this menu.
        if (Manager.LastNavigationDirection == NavigationDirection.Back)
        {
            Game.Hero.gameObject.SetActive(true);
        }
        base.Deactivate();
    }

    /// <summary>
    /// Runs for every live panel item. A positive Interpolation moves toward 20 at 3 units per
    /// second, while zero or negative values move toward 0. When the value reaches 10 the upgrade
    /// is toggled off, so a value just above 0 stays in the confirm state for about 10 / 3 ≈ 3.3
    /// seconds.
    /// </summary>
    public void LateUpdate()
    {
        if (swipeyPanel != null)
        {
            for (int i = 0; i < swipeyPanel.Items.Length; i++)
            {
                var item = swipeyPanel.Items[i];
                if (item == null)
                {
                    continue;
                }
                var tag = item.Tag;
                for (int x = 0; x < tag.Upgrades.Length; x++)
                {
                    tag.Upgrades[x].Interpolation = Mathf.MoveTowards(tag.Upgrades[x].Interpolation, tag.Upgrades[x].Interpolation > 0 ? 20 : 0, Time.deltaTime * 3);

                    if (tag.Upgrades[x].Interpolation >= 10)
                    {
                        tag.Upgrades[x].Toggle(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds the per-panel state with one UpgradeItem slot per entry in the animal's
    /// UpgradeLevels; DrawMenu indexes this array with the upgrade path index.
    /// </summary>
    private AnimalSelectItem CreateSelectItem(int animId)
    {
        var animal = Animals[animId];
        return new AnimalSelectItem()
        {
            Upgrades = new AnimalSelectItem.UpgradeItem[animal.UpgradeLevels.Length],
        };
    }

    public override void DrawMenu()
    {
        base.DrawMenu();
        Rect screen, window;
        GetWindowRect(out screen, out window);

        var animals = this.Animals;
        var area = screen;
        var rect = UIUtility.Anchor(area, CardSize, UIScale.UniformOrNone, new Vector2(0.5f, 0.5f));
        // The leftmost of VisibleCards equal slices of the centred strip, at full height;
        // GetCardRect offsets it by whole slice widths.
        var firstCardRect = RectEx.MinMaxNormalised(rect, 0.0f, 0.0f, 1.0f / VisibleCards, 1);

        // Number of slots the strip can scroll; it is negative when there are fewer animals than
        // VisibleCards.
        int shift = animals.Length - VisibleCards;

        #region Animations and Keyboard Stuff
        if (swipeyPanel == null)
        {
            swipeyPanel = new UISwipeyPanel<AnimalSelectItem>()
            {
                ItemCount = animals.Length,
                Separation = window.width * 1.2f,
            };
            // The panel opens on the animal currently set as the start animal.
            swipeyPanel.SetTarget(GetSelectedAnimalId());
        }

        if (scroller == null)
        {
            scroller = new UIScrollable()
            {
                Separation = firstCardRect.width,
                IsRounded = false,
            };
            // Starting scroll offset proportional to the target's position in the list. The
            // division is integer, so with 12 animals a target of 11 gives 4 * 11 / 11 = 4, and a
            // target of 5 gives 20 / 11 = 1.
            scroller.TargetScrollN = scroller.ScrollN = shift * swipeyPanel.TargetIndex / (animals.Length - 1);
        }

        if (Event.current.type == EventType.keyDown)
        {
            // Left arrow gives -1, right arrow +1, and any other key 0.
            int moveKey = Event.current.keyCode == KeyCode.LeftArrow ? -1 : Event.current.keyCode == KeyCode.RightArrow ? +1 : 0;
            if (moveKey != 0)
            {
                // The target is clamped to the first and last animal and does not wrap.
                swipeyPanel.SetTarget(Mathf.Clamp(swipeyPanel.TargetIndex + moveKey, 0, swipeyPanel.ItemCount - 1));
            }
            if (Event.current.keyCode == KeyCode.Return || Event.current.keyCode == KeyCode.KeypadEnter)
            {
                // Enter selects the targeted animal without trying to unlock it.
                ChooseAnimal(Animals[Mathf.RoundToInt(swipeyPanel.TargetIndex)], false);   
            }
        }

        // Captured before NotifyEvent, so the frame in which scrolling stops still re-syncs the
        // strip below.
        bool wasScrolling = swipeyPanel.IsScrolling;
        swipeyPanel.NotifyEvent(window, IsActive);
        scroller.NotifyEvent(area, shift, IsActive);

        if (swipeyPanel.IsScrolling || wasScrolling)
        {
            var f = swipeyPanel.SmoothIndex;
            // Keeps the swipe position inside the visible window of cards. If it lies left of the
            // first visible slot, the strip zooms to it. If it lies past the last slot (ScrollN +
            // 7), the strip zooms so it becomes the last slot. For example, with ScrollN 0 and f =
            // 9.5, the strip zooms to 9.5 - 8 + 1 = 2.5.
            if (f < scroller.ScrollN)
            {
                scroller.ZoomTo(f);
            }
            else if (f - VisibleCards + 1 > scroller.ScrollN)
            {
                scroller.ZoomTo(f - VisibleCards + 1);
            }
        }
        #endregion

        int targetAnim = swipeyPanel.TargetIndex;
        

        for (int a = 0; a < animals.Length; a++)
        {
            var cardRect = GetCardRect(firstCardRect, a);
            // Cards entirely off either screen edge are skipped.
            if (cardRect.xMin >= ScreenExt.width || cardRect.xMax <= 0)
            {
                continue;
            }
            bool click = false;
            
            // The third argument starts at 0.2 for the card at ScrollN and grows by 0.1 per card
            // to the right, clamped to 0..1, which staggers the cards' animation.
            var bounds = WithAnimation(cardRect, CardAnimation, Mathf.Clamp01(0.2f + (a - scroller.ScrollN) * .1f));
            // bounds.Dispose() at the end of the body is what ends this loop.
            while (bounds.IsVisible)
            {

                var anim = GetAtIndex(a);
                // Only the targeted card is highlighted, and the highlight ramps in with
                // TargetLerp.
                var selected = targetAnim == a ? Mathf.Clamp01(swipeyPanel.TargetLerp) : 0;

                click |= UIResources.DrawButton(cardRect, anim.Icon, anim.name, 0, true, selected);
                if (!anim.Unlocked && PadlockImage != null)
                {
                    // The padlock is anchored in a sub-rectangle covering 40%–100% of the card
                    // horizontally and -10%–50% vertically.
                    GUI.DrawTexture(UIUtility.Anchor(
                        RectEx.MinMaxNormalised(cardRect, 0.4f, -0.1f, 1.0f, 0.5f),
                        UnityHelper.Size(PadlockImage), UIScale.UniformOrNone, new Vector2(0.5f, 0.5f)

                      ), PadlockImage);
                }
                bounds.Dispose();
            }
            if (IsActive)
            {
                // Clicking a card only moves the panel to that animal; choosing happens in the
                // detail panel or with Enter.
                if (click || UIControl.IsClicked(cardRect))
                {
                    swipeyPanel.SetTarget(a);
                }
            }
        }

        var currentAnimal = Game.GetSelectedStartAnimal();

        for (int a = 0; a < swipeyPanel.Items.Length; a++)
        {
            var item = swipeyPanel.Items[a];
            if (item == null)
            {
                continue;
            }
            if (item.Tag == null)
            {
                // Each panel index gets its state object the first time it is drawn.
                item.Tag = CreateSelectItem(item.Index);
            }

            var selectItem = item.Tag;

            // Offset of this panel from the centre in panel widths. At 0.99 or more it is skipped.
            // Otherwise it is shifted by Separation * lerp and faded to 1 - |lerp|, so a
            // half-swiped panel at 0.5 draws at half alpha, half a separation away.
            float lerp = swipeyPanel.GetOffset(a);
            var animal = animals[item.Index];
            
            if (Mathf.Abs(lerp) >= 0.99f)
            {
                continue;
            }
            
            using (new UIUtility.GUIAlpha(1.0f - Mathf.Abs(lerp)))
            using (var panel = new UIUtility.Group(RectEx.Offset(window, swipeyPanel.Separation * lerp, 0)))
            {
                var stackBounds = WithAnimation(panel, ContentAnimation, 0);
                while (stackBounds.IsVisible)
                {
                    this.UIResources.WindowFrame.Draw(panel);
                    // The left third of the panel, inset, holds the animal's title, icon,
                    // description and cost button.
                    using (var wholeRow = panel.WidthSlice(0.33f, false).Inset(10.0f, 20.0f, 0.0f, 20.0f))
                    {
                        if (wholeRow.xMax > 0.0f && wholeRow.xMin < ScreenExt.width)
                        {
                            #region Column
                            var icon = animal.Icon;
                            // Layout things
                            var iconSize = wholeRow.width * CardHScale;
                            var description = DescriptionStyle.CalcHeight(animal.Description, wholeRow.width);

                            // Height used to centre the column vertically: the title line, the
                            // icon, the wrapped description and two 20-unit allowances.
                            var totalHeight =
                                AnimalTitleStyle.LineHeight + iconSize +
                                description + 20 * 1 + 20 * 1;

                            using (var column = wholeRow.VCenter(totalHeight))
                            {
                                using (var head = column.HeightSlice(AnimalTitleStyle.LineHeight, false).HCenter(iconSize * .9f))
                                {
                                    AnimalTitleStyle.Draw(head, animal.name);
                                }

                                // Scale is 1 unless ChooseAnimal has bobbled this item recently;
                                // see GetBobbleScale.
                                float iconScale = GetBobbleScale(selectItem.BobbleTimer);
                                using (var row = column.HeightSlice(iconSize, false).Anchor(UnityHelper.Size(icon)))
                                using (new UIUtility.GUIScale(row.center, iconScale))
                                {
                                    IconFrame.Draw(row);
                                    // Progress 1 draws the icon plainly; 0 draws it through the
                                    // locked material.
                                    DrawUnlockIcon(row, icon, animal.Unlocked ? 1 : 0);
                                }

                                using (new UIUtility.SkinAlignment(DescriptionStyle.Style, TextAnchor.MiddleCenter))
                                using (var body = column.HeightSlice(description, false))
                                {
                                    DescriptionStyle.Draw(body, animal.Description);
                                }

                                using (var costRow = column.HeightSlice(32, false))
                                {
                                    bool click = false;
                                    // A locked animal with a store product shows its localized
                                    // price, or a disabled "Unavailable" when the product is null.
                                    // A locked animal gets a free UNLOCK button in unlimited-fruit
                                    // mode, and a fruit cost button otherwise. An unlocked animal
                                    // shows SELECT or SELECTED.
                                    if (animal.Unlocked == false)
                                    {
                                        if (animal.Purchasable != null)
                                        {
                                            Product p = animal.Purchasable.Product;
                                            click |= p == null ?
                                                FramedButton(costRow, null, "Unavailable", false):
                                                FramedButton(costRow, null, "Buy " + p.metadata.localizedPriceString, true);
                                        }
                                        else if (!animal.Unlocked && UnlocksManager.HasUnlimitedFruit)
                                        {
                                            click |= FramedButton(costRow, null, " UNLOCK ", true);
                                        }
                                        else
                                            click |= UpgradeButton(costRow, animal.Cost, 0);
                                    }
                                    else
                                    {
                                        bool isCurrent = currentAnimal == animal;
                                        click |= FramedButton(costRow, isCurrent ? SelectedIcon : UnselectedIcon, isCurrent ? "SELECTED" : " SELECT ", true);
                                    }
                                    // if rect clicked.
                                    click |= IsActive && UIControl.IsClicked(column);

                                    // Clicking an unlocked animal selects it and plays the select
                                    // sound; clicking a locked one asks ChooseAnimal to attempt
                                    // the unlock first.
                                    if (click)
                                    {
                                        if (animal.Unlocked)
                                        {
                                            ChooseAnimal(animal, false);
                                            AnimalSelectedSound.Play();
                                        }
                                        else
                                        {
                                            ChooseAnimal(animal, true);
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                    // Reserves a 0.2 height slice of the remaining panel as spacing; the upgrade
                    // grid then takes what is left.
                    using (var emptyRow = panel.HeightSlice(0.2f, false)) // Empty Row
                    {
                    }
                    #region Upgrade Panels
                    var upgradePaths = animal.Archetype.UpgradePaths;

                    using (var upgradeRow = panel.Clone())
                    using (var cols = upgradeRow.Grid(Mathf.Max(3, upgradePaths.Length), 1))
                    {
                        var unlockManager = Game.UnlocksManager;

                        for (int i = 0; i < upgradePaths.Length; i++)
                        {
                            var upgPath = upgradePaths[i];
                            var selItemData = selectItem.Upgrades[i];
                            bool isMaxLevel = animal.IsUpgradeMaxed(i);
                            // Maxed paths cost 0, which makes UpgradeButton show "PURCHASED" with
                            // no plus capsule.
                            int cost = isMaxLevel ? 0 : animal.GetUpgradeCost(i);
                            // |Interpolation| clamped to 0..1 and eased, so the plus-to-confirm
                            // morph completes once LateUpdate's value passes 1.
                            float upgLerp = Easing.PowerInOut(0, 1, 4, Mathf.Clamp01(Mathf.Abs(selItemData.Interpolation)));

                            using (var col = cols.Cell())
                            {
                                // The continue skips the column; the using block still disposes
                                // it.
                                if(col.xMax <= 0 || col.xMin >= ScreenExt.width)
                                {
                                    continue;
                                }
                                using (var header = col.HeightSlice(UpgradeTitleStyle.LineHeight, false))
                                using (new UIUtility.SkinAlignment(UpgradeTitleStyle.Style, TextAnchor.LowerCenter))
                                {
                                    
                                    UpgradeTitleStyle.Draw(header, upgPath.DisplayName);
                                }
                                if (upgPath.Icon != null)
                                {
                                    var iconSize = col.width * 0.7f;
                                    using (var iconRow = col.HeightSlice(iconSize, false).HCenter(iconSize))
                                    {
                                        float iconScale = GetBobbleScale(selItemData.BobbleTimer);
                                        using (new UIUtility.GUIScale(iconRow.center, iconScale))
                                        {
                                            IconFrame.Draw(iconRow);

                                            DrawUnlockIcon(iconRow, upgPath.Icon, animal.UpgradeLevels[i] > 0 ? 1 : 0);
                                        }
                                    }
                                }

                                // Measured at col.width / 0.8 and then drawn scaled by 0.8.
                                // ScaleAroundAnchor(1.25) widens the rect by the inverse factor,
                                // so the text wraps at the measured width but appears at column
                                // width.
                                float description = DescriptionStyle.CalcHeight(upgPath.Description, col.width / CardHScale);

                                using (var bodyRow = col.HeightSlice(description * CardHScale, false))
                                using (new UIUtility.SkinAlignment(DescriptionStyle.Style, TextAnchor.MiddleCenter))
                                using (new UIUtility.GUIScale(bodyRow.center, CardHScale))
                                {
                                    DescriptionStyle.Draw(bodyRow.Bounds.ScaleAroundAnchor(1.25f), upgPath.Description);
                                }

                                if (animal.Unlocked)
                                {
                                    // Star rating and upgrade button appear only for unlocked
                                    // animals.
                                    using (var iconRow = col.HeightSlice(24, false).HCenter(100))
                                    {
                                        DrawStars(iconRow.Inset(-4), 5, animal.UpgradeLevels[i], upgPath.MaxLevel);
                                    }

                                    // Consumes a 5-unit gap between the stars and the button.
                                    col.HeightSlice(5, false);
                                    using (var buttonRow = col.HeightSlice(32, false))
                                    {
                                        bool click = false;
                                        // In unlimited-fruit mode a plain UPGRADE button is shown,
                                        // disabled at max level.
                                        if (this.UnlocksManager.HasUnlimitedFruit)
                                        {
                                            click |= FramedButton(buttonRow, null, "UPGRADE", !isMaxLevel);
                                        }
                                        else
                                        {
                                            click |= UpgradeButton(buttonRow, cost, upgLerp);
                                        }
                                        click |= IsActive && UIControl.IsClicked(col);

                                        if (click)
                                        {
                                            // Resolving a click: a maxed path cancels it with a
                                            // bobble and the maxed sound. Without unlimited fruit,
                                            // an unaffordable cost cancels it with the invalid
                                            // sound and the too-poor dialog. Otherwise
                                            // ToggleUpgrade's result decides whether this click
                                            // commits. With unlimited fruit, a click on a
                                            // non-maxed path goes straight to the spend.
                                            if (isMaxLevel)
                                            {
                                                click = false;
                                                selectItem.Upgrades[i].Bobble();
                                                MaxedSound.Play();
                                            } else if (!this.UnlocksManager.HasUnlimitedFruit) // cheatin
                                            {
                                                if (!unlockManager.CanAfford(cost))
                                                {
                                                    InvalidSound.Play();
                                                    unlockManager.ShowTooPoorDialog(upgPath.DisplayName, cost);
                                                    click = false;
                                                }
                                                else
                                                {
                                                    click = selectItem.ToggleUpgrade(i);
                                                }
                                            }
                                        }
                                        if (click)
                                        {
                                            // The level-up happens only if Spend succeeds. The
                                            // sound's pitch rises with the new level; level 3
                                            // plays at 3 / 6 = 0.5.
                                            if (Game.UnlocksManager.Spend(cost))
                                            {
                                                selectItem.Upgrades[i].Bobble();
                                                animal.LevelUpUpgrade(i);
                                                UpgradePointAssignedSound.Play(volume: 1f, pitch: animal.UpgradeLevels[i]/6f);
                                                NotifyAnimalUpgraded(animal);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    // Disposing the animation bounds ends this loop, as in the card loop above.
                    stackBounds.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Damped wobble: 1 + sin(50t) * 0.00004^t * 0.2 for 0 ≤ t &lt; 2, else 1. At t = 0 the sine
    /// term is 0; the decay factor is about 0.36 at t = 0.1 and about 0.006 at t = 0.5, so the
    /// wobble fades within roughly half a second.
    /// </summary>
    private float GetBobbleScale(float time)
    {
        if (time >= 0 && time < 2)
        {
            return 1.0f + Mathf.Sin((time) * 50) * Mathf.Pow(0.00004f, time) * 0.2f;
        }
        return 1.0f;
    }

    private void DrawUnlockIcon(Rect rect, Texture2D icon, float progress = 1)
    {
        // Graphics.DrawTexture draws immediately, so the work is limited to the Repaint event.
        if (Event.current.type != EventType.Repaint) return;
        var iconBound = rect.ScaleAroundAnchor(1.1f);
        // Progress of 0.99 or more, or a missing locked material, falls back to plain
        // GUI.DrawTexture.
        var material = progress >= 0.99f ? null : IconLockedMaterial;

        if (material != null)
        {
            // The current GUI tint, including the panel fade alphas, is passed in so the shader
            // path can match it.
            material.SetColor("_GUIColor", GUI.color);
            material.SetFloat("_Progress", progress);
            Graphics.DrawTexture(iconBound, icon, material);
        }
        else
            GUI.DrawTexture(iconBound, icon);
    }

    // Button stuff
    private bool UpgradeButton(UIUtility.Group rect, int cost, float upgLerp)
    {
        // Draws an optional plus capsule and a fruit-cost button centred side by side. The capsule
        // is shown only when cost > 0, and its width lerps from the row height to 60 as upgLerp
        // goes 0 → 1; with height 32 and upgLerp 0.5 it is 46 wide. At cost 0 the label is
        // "PURCHASED" and no capsule or spacing is reserved.
        var unlockManager = Game.UnlocksManager;
        bool canAfford = unlockManager.CanAfford(cost);
        bool showPlus = cost > 0;
        bool showCost = cost > 0;
        string line = cost > 0 ? cost.ToString() : "PURCHASED";

        float smallestModeWidth = showPlus ? Mathf.Lerp(rect.height, 60, upgLerp) : 0;
        int spacing = showPlus ? 6 : 0;

        Vector2 text = CostStyle.CalcSize(line);
        Vector2 iconSize = showCost ? UnityHelper.SizeWithHeight(FruitIcon, rect.height) : Vector2.zero;

        using (var fullRect = rect.HCenter(smallestModeWidth + spacing + text.x + iconSize.x))
        {
            if (showPlus)
            {
                using (var plusRect = fullRect.WidthSlice(smallestModeWidth, false))
                {
                    // The capsule is drawn at half alpha when the cost is unaffordable.
                    using (new UIUtility.GUIAlpha(0.5f + (canAfford ? 0.5f : 0)))
                    {
                        DrawCircleCapsule(plusRect);
                        // The plus icon fades out as the "confirm" label fades in, both driven by
                        // upgLerp.
                        if (upgLerp < 1)
                        using (new UIUtility.GUIAlpha(1 - upgLerp))
                        {
                            GUI.DrawTexture(plusRect.Anchor(UnityHelper.Size(PlusIcon)), PlusIcon);
                        }
                        if (upgLerp > 0)
                        using(new UIUtility.SkinAlignment(ConfirmStyle.Style, TextAnchor.MiddleCenter))
                            using(new UIUtility.GUIAlpha(upgLerp))
                        {
                            // The shared style's wordWrap is switched off so "confirm" stays on
                            // one line in the narrow capsule, then restored for other users of
                            // ConfirmStyle.
                            var wordWrap = ConfirmStyle.Style.wordWrap;
                            ConfirmStyle.Style.wordWrap = false;
                            ConfirmStyle.Draw(plusRect, "confirm");
                            ConfirmStyle.Style.wordWrap = wordWrap;
                        }
                    }
                }
                fullRect.WidthSlice(spacing, false);
            }

            // A click anywhere in the row counts, not only on the framed button.
            bool clicked = IsActive && UIControl.IsClicked(rect);

            // Clone takes the region left after the capsule and spacing slices.
            clicked |= FramedButton(fullRect.Clone(), cost > 0 ? FruitIcon : null, line, cost > 0);

            return clicked;
        }

    }

    private bool FramedButton(UIUtility.Group cell, Texture2D icon, string text, bool enabled)
    {
        bool click = UIResources.FramedButton(cell, icon, text, CostStyle, enabled);
        // Clicks are ignored while the menu is inactive, for example during its out-animation.
        return click && IsActive;
    }

    private void DrawCircleCapsule(Rect rect)
    {
        var tex = this.UIResources.ItemFrame.Style.normal.background;
        // When the capsule is wider than tall by more than 1, it is drawn as a left cap from the
        // texture's left half and a right cap from its right half, each height / 2 wide. The
        // middle stretches the zero-width column at u = 0.5. Otherwise the whole texture is drawn.
        if (rect.width > rect.height + 1)
        {
            using (var full = new UIUtility.Group(rect))
            {
                GUI.DrawTextureWithTexCoords(full.WidthSlice(full.height / 2, false), tex, new Rect(0, 0, 0.5f, 1));
                GUI.DrawTextureWithTexCoords(full.WidthSlice(full.height / 2, true), tex, new Rect(0.5f, 0, 0.5f, 1));
                GUI.DrawTextureWithTexCoords(full.Clone(), tex, new Rect(0.5f, 0, 0.0f, 1));
            }
        }
        else
            GUI.DrawTexture(rect, tex);
    }

    private void DrawLabel(Rect rect, string str, UIStyle style, TextAnchor anchor)
    {
        // The alignment change lasts only for this label.
        using (new UIUtility.SkinAlignment(style.Style, anchor))
        {
            GUI.Label(rect, str, style.Style);
        }
    }

    private static Vector2 Swizzle(Vector2 vec)
    {
        return new Vector2(vec.y, vec.x);
    }

    /// <summary>
    /// Interpolates between from, with its width and height swapped, and to; the rotation fades to
    /// 0 as lerp reaches 1. For example, lerp 0.5 with rotation 90 passes 45 to the callback.
    /// </summary>
    private void Rotate90DrawRect(Rect from, Rect to, float lerp, float rotation, System.Action<Rect, float> callback)
    {
        var lerpedCenter = Vector2.Lerp(from.center, to.center, lerp);
        var lerpedSize = Vector2.Lerp(Swizzle(from.Size()), to.Size(), lerp);
        var rot = rotation * (1 - lerp);
        callback(UnityHelper.ToRect(lerpedCenter, lerpedSize), rot);
    }

    Rect GetCardRect(Rect firstCardRect, int a)
    {
        // Offsets the first slot by (a - ScrollN) slot widths and shrinks it to 50 / 54 ≈ 92.6% to
        // leave a gap. With ScrollN 2, card 3 lands in the second slot. Before the scroller
        // exists, the offset uses 0.
        return RectEx.ScaleAroundAnchor(RectEx.OffsetN(firstCardRect, new Vector2(a - ((scroller != null) ? scroller.ScrollN : 0.0f), 0)), 50f / 54);
    }

    private void DrawStars(Rect area, float separation, int value, int max)
    {
        // max is raised to value so the filled width never exceeds the row. With value and max
        // both 0, nothing is drawn.
        if (value > max) max = value;

        var size = UnityHelper.Size(StarImage);
        // The row is max stars wide and is fitted into the area while keeping the star's aspect.
        using (var all = new UIUtility.Group(area).Anchor(new Vector2(size.x * max, size.y), new Vector2(0.5f, 0.5f), UIScale.Uniform))
        {
            // Filled stars are drawn by tiling: u runs from 0 to value across value / max of the
            // width. With value 2 and max 5, two stars fill the first 2/5, and the remaining three
            // are drawn at half alpha. This depends on the texture repeating.
            if (value > 0)
                GUI.DrawTextureWithTexCoords(all.WidthSlice(all.width * value / max, false), StarImage, new Rect(0, 0, value, 1));
            if (value < max)
                using (new UIUtility.GUIAlpha(0.5f))
                {
                    GUI.DrawTextureWithTexCoords(all.Clone(), StarImage, new Rect(0, 0, max - value, 1));
                }
        }
    }

    private float GetRotation(int seed)
    {
        // Deterministic per-seed value in the range -4 to 4.
        return Mathf.Sin(seed * 2.5f + seed * seed * 0.4f + 0.5f) * 4;
    }

    /// <summary>
    /// Linear search for the start animal. Returns 0 when none is set. The loop stops before the
    /// last index, so the last index is returned when no earlier entry matches.
    /// </summary>
    private int GetSelectedAnimalId()
    {
        var animList = Animals;
        int i = 0;
        var currentAnimal = Game.GetSelectedStartAnimal();
        if (currentAnimal == null) return 0;
        for (; i < animList.Length - 1; i++)
        {
            if (currentAnimal == animList[i])
            {
                break;
            }
        }
        return i;
    }

    /// <summary>
    /// Soft-limited addition. Inside [min, max] the amount is added directly. Otherwise an
    /// overshoot is mapped through a power curve, the amount is added, and the result is mapped
    /// back with the inverse power. With min 0, max 10, pow 2, value 11 and amount 1: 10 + (2² − 1)
    /// = 13, plus 1 gives 14, and 10 + (√5 − 1) ≈ 11.24, so the step moves only about 0.24.
    /// </summary>
    private float AddWithLimits(float value, float min, float max, float pow, float amount)
    {
        if (amount > 0 ? value + amount <= max : value + amount >= min)
        {
            return value + amount;
        }

        if (value < min)
        {
            value = min - (Mathf.Pow(min - value + 1, pow) - 1);
        }
        if (value > max)
        {
            value = max + (Mathf.Pow(value - max + 1, pow) - 1);
        }

        // increment;
        value += amount;

        if (value < min)
        {
            value = min - (Mathf.Pow(min - value + 1, 1 / pow) - 1);
        }
        if (value > max)
        {
            value = max + (Mathf.Pow(value - max + 1, 1 / pow) - 1);
        }

        return value;
    }

    /// <summary>
    /// With tryUnlock, a locked animal goes through AttemptUnlock. Its callback selects the animal
    /// and plays the unlock sound once the animal is reported unlocked, and a false return plays
    /// the invalid sound. If the animal is unlocked after that, it becomes the start hero and
    /// variant, and every live panel item showing it bobbles unless bobbleAnimal is false.
    /// </summary>
    private void ChooseAnimal(UnlockAnimal animal, bool tryUnlock, bool bobbleAnimal = true)
    {
        if (animal.Unlocked == false && tryUnlock)
        {
            bool tooPoor = !this.UnlocksManager.AttemptUnlock(animal, _animal => {
                if (!_animal.Unlocked) return;
                ChooseAnimal(_animal, false);
                AnimalUnlockedSound.Play();
            });

            if (tooPoor) InvalidSound.Play();
        }

        if (animal.Unlocked)
        {
            Game.SetStartHero(animal);
            Game.ChangeHeroVariant(animal);
            if (bobbleAnimal && swipeyPanel != null)
            {
                foreach(var item in swipeyPanel.Items)
                {
                    if (item == null || item.Index < 0 || item.Index >= Animals.Length) continue;
                    var anim = Animals[item.Index];
                    if (anim == animal)
                    {
                        item.Tag.Bobble();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true as soon as any path of the selected animal is below its max level and costs no
    /// more fruit than the player holds. The cost here is computed as UpgradeCostConstant +
    /// UpgradeCostLevelFactor * level.
    /// </summary>
    public bool CheckForNewUpgrades()
    {
        int i = GetSelectedAnimalId();
        var animal = i >= 0 ? Animals[i] : null;
        if (animal == null) return false;
        bool maxedAll = true;
        for (int ia = 0; ia < animal.Archetype.UpgradePaths.Length; ia++)
        {
            var upgPath = animal.Archetype.UpgradePaths[ia];
            int unlocked = animal.UpgradeLevels[ia];
            int cost = animal.UpgradeCostConstant + animal.UpgradeCostLevelFactor * unlocked;
            if (unlocked < upgPath.MaxLevel && cost <= this.UnlocksManager.FruitCurrency)
            {
                return true;
            }
            maxedAll = false;
        }

        return false;
    }

    private void NotifyAnimalUpgraded(UnlockAnimal animal)
    {
        // Re-applies the upgraded animal as hero without bobbling, since the upgrade itself
        // already bobbled.
        ChooseAnimal(animal, false, false);
    }

    /// <summary>
    /// A fruitCount of -1 means the player's current fruit is used. Returns true if any slot's
    /// GetUpgradeCost is within fruitCount.
    /// </summary>
    public bool GetHasNewUpgrades(int fruitCount = -1)
    {
        if (fruitCount == -1)
        {
            fruitCount = this.UnlocksManager.FruitCurrency;
        }
        int i = GetSelectedAnimalId();
        var animal = i >= 0 ? Animals[i] : null;
        if (animal != null)
            for (int a= 0; a < animal.UpgradeLevels.Length; a++)
            {
                if (fruitCount >= animal.GetUpgradeCost(a)) 
                {
                    return true;
                }
            }
        return false;    
    }
}
