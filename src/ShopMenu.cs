/*
 * Draws a swipeable shop. Each frame it builds the list of the store's available purchases that
 * also appear in StoreItems, draws one selector button per product, and lays out one framed detail
 * window per product side by side under a UISwipeyPanel that tracks the targeted product. Pressing
 * a selector button retargets the panel. Each detail window shows an icon, an amount, the price or
 * owned state, a title and a description, then either a loading spinner or a buy button that calls
 * Store.Purchase. The panel is created on the first draw and kept in the scroller field
 * afterwards.
 */
using UnityEngine;

using UnityEngine.Purchasing;

using System.Collections.Generic;

public class ShopMenu : ContentMenu {
  UISwipeyPanel scroller;

  /// <summary>
  /// When true, an extra Restore button is drawn at the right edge of the window rect, and pressing
  /// it calls RestorePurchases on the store's purchase manager.
  /// </summary>
  const bool ShowRestore = false;

  public UnlocksManager Unlocks;

  public UIStyle TitleFont;
  public UIStyle DescriptionFont;
  public UIStyle AmountFont;
  public UIStyle CostFont;
  public UIStyle NormalFont;
  public UIStyle FrameImage;

  public Texture2D WhiteTexture;
  public Texture2D BuyIcon;
  public Texture2D CrabSpinner;
  public Texture2D RestoreIcon;

  public Store Store;
  /// <summary>
  /// Acts as a filter: DrawMenu shows only those AvailablePurchases that are also in this array,
  /// and keeps the store's order.
  /// </summary>
  public Purchasable[] StoreItems;

  public override Vector2 Origin {
  get {
    // Anchors the menu at 90% of screen width and half of screen height, e.g. (1728, 540) on a
    // 1920x1080 screen.
    return Vector2.Scale(new Vector2(0.9f, 0.5f), ScreenExt.Size);
  }
  }

  public ShopMenu Show(MenuManager menus) {
    menus.GotoMenu(this);
    return this;
  }

  public override void DrawMenu() {
    base.DrawMenu();

    Rect rect, bounds;
    GetWindowRect(out rect, out bounds);

    bool restoreButton = ShowRestore;

    var products = new List<Purchasable>();

    // The list is rebuilt every frame, so a purchase that appears twice in AvailablePurchases is
    // listed twice.
    for (int i = 0; i < this.Store.AvailablePurchases.Length; i++) {
      var purchasable = this.Store.AvailablePurchases[i];

      int try_match_index = -1;
      // Searches backwards and leaves the index at -1 when no element matches, so only found items
      // pass the check below.
      for (try_match_index = StoreItems.Length - 1; try_match_index >= 0; try_match_index--) {
        if (StoreItems[try_match_index] == purchasable)
          break;
      }

      if (try_match_index >= 0) {
        products.Add(purchasable);
      }
    }

    // Windows sit 1.2 window widths apart, e.g. 600 px for a 500 px wide window, which leaves a
    // gap between neighbours.
    float separation = bounds.width * 1.2f;
    // The panel's separation and item count are set only here, on the first draw, and the panel
    // then targets the first product.
    if (scroller == null) {
      scroller = new UISwipeyPanel();
      scroller.Separation = separation;
      scroller.ItemCount = products.Count;
      scroller.SetTarget(0);
    }
    scroller.NotifyEvent(bounds, this.IsActive);

    int targetIndex = scroller.TargetIndex;

    using (var group = new UIUtility.Group(rect)) {
      int buttonCount = products.Count;
      if (restoreButton) {
        if (this.UIResources.GetButtonRect(rect, buttonCount, buttonCount).xMax > ScreenExt.width) {
          buttonCount++;
        }
      }
      for (int i = 0; i < products.Count; i++) {
        // Only the targeted product's button gets a highlight, faded in by the panel's TargetLerp
        // clamped to 0..1.
        float alpha = (targetIndex == i ? Mathf.Clamp01(scroller.TargetLerp) : 0);

        if (targetIndex == i) {
          using (var color = new UIUtility.GUIColor(new Color(0.88f, 0.88f, 0.88f))) {
            using (var aa = new UIUtility.GUIAlpha(alpha * this.GetActivationLerp(0.3f, 0.5f))) {
              Rect highlightRect = this.UIResources.GetButtonRect(rect, i, buttonCount);
              // The highlight spans the button's width and runs from 1 px below the button's
              // bottom up to a point 12 to 70 px above the window bounds' bottom edge, moving as
              // the menu activates.
              highlightRect = Rect.MinMaxRect(highlightRect.xMin, bounds.yMax - Mathf.Lerp(12f, 70f, this.GetActivationLerp(0.4f, 0f)), highlightRect.xMax, highlightRect.yMax + 1f);

              var animationResults = WithAnimation(highlightRect, ContentAnimation, 0f);

              // The frame is drawn only while the animation reports the rect visible, and the
              // results are disposed at the end of the loop body instead of through a using block.
              while (animationResults.IsVisible) {
                UIResources.WindowFrame.Draw(highlightRect);
                animationResults.Dispose();
              }
            }
          }
        }

        var product = products[i];

        // Every product's Button must be a FruitButton, because the as cast gives null otherwise
        // and reading ShortName then throws.
        var fruit = product.Button as FruitButton;
        string label = fruit.ShortName;
        // Buttons appear with staggered delays of 0, 0.15, 0.3 and so on seconds by index, and a
        // press makes that product the panel's target.
        if (DrawButton(this.UIResources.GetButtonRect(rect, i, buttonCount), i * 0.15f,
            fruit.Icon,
            label,
            ButtonAnimation, 16f, true, 0f)) {
          this.scroller.SetTarget(i);
        }
      }
      if (restoreButton) {
        float width = this.UIResources.GetButtonRect(rect, 0, 1).width;
        // Builds a single-button rect one button width wide, placed against the right edge of the
        // window rect.
        Rect rect2 = this.UIResources.GetButtonRect(Rect.MinMaxRect(rect.xMax - width, rect.yMin, rect.xMax, rect.yMax), 0, 1);
        if (DrawButton(rect2, 0.4f, this.RestoreIcon, "Restore", ButtonAnimation, 16f, true, 0f)) {
          Store.PurchaseManager.RestorePurchases();
        }
      }
    }

    // Items are the panel's slots. Each slot carries the index of the product it shows, and that
    // index must be valid in this frame's products list.
    for (int i = 0; i < scroller.Items.Length; i++) {
      var item = scroller.Items[i];
      if (item == null)
        continue;

      var product = products[item.Index];

      // Position is relative to the panel's scroll offset. For example, slot 2 with ItemOffset 1.5
      // is drawn half a separation (300 px at 600) to the right.
      float pos = i - scroller.ItemOffset;
      using (var group = new UIUtility.Group(bounds.Offset(pos * separation, 0))) {
        // Windows that lie wholly off screen are skipped before any animation or drawing.
        if (!ScreenExt.Bounds.Overlaps(group)) {
          continue;
        }

        var animationResults = WithAnimation(group, ContentAnimation, 0f);
        while (animationResults.IsVisible) {
          this.UIResources.WindowFrame.Draw(group);
          using (group) {
            DrawWindowContents(group, product);
          }
          animationResults.Dispose();
        }
      }
    }
  }

  void DrawWindowContents(Rect rect, Purchasable purchasable) {
    // An empty metadata object is used when the product has not loaded, so later reads need no
    // null check; its values are shown only when Product is set.
    ProductMetadata productMetadata = purchasable.Product != null ? purchasable.Product.metadata : new ProductMetadata();

    var fruit = purchasable.Button as FruitButton;

    using (var group = new UIUtility.Group(rect)) {
      // The cost and amount column takes a 0.3 width slice of the window, inset 20 px on two
      // sides.
      using (var costAmount = group.WidthSlice(0.3f, true).Inset(0, 20, 20, 0)) {
        float iconMax = costAmount.width + 64f;
        // The icon area's height is the smaller of column width plus 64 and 70% of column height.
        // For a 150 px wide, 400 px tall column that is 214, since 214 is less than 280.
        using (var iconSlice = costAmount.HeightSlice(Mathf.Min(iconMax, costAmount.height * 0.7f))) {
          using (var frameIcon = iconSlice.Anchor(new Vector2(180, 256))) {
            FrameImage.Draw(frameIcon);

            var innerFrame = frameIcon.HeightSlice(0.7f);

            var boxicon = innerFrame.Anchor(fruit.Icon.Size(), new Vector2(0.5f, 0.5f), UIScale.Uniform);
            GUI.DrawTexture(boxicon, fruit.Icon);

            using (var alignment = new UIUtility.SkinAlignment(AmountFont.Style, TextAnchor.MiddleCenter)) {
              // Shows the fruit count, or the short name when the amount is zero.
              string amountString = fruit.FruitAmount != 0 ? fruit.FruitAmount.ToString() : fruit.ShortName;
              AmountFont.Draw(frameIcon.Clone(), amountString);
            }
          }
        }
        using (var cost = costAmount.Clone()) {
          using (var alignment = new UIUtility.SkinAlignment(CostFont.Style, TextAnchor.MiddleCenter)) {
            // Owned items show OWNED instead of a price, and unowned products that have not loaded
            // show no price.
            if (purchasable.IsOwnedOrInOwnedBundle) {
              this.UIResources.FramedButton(cost.VCenter(AmountFont.LineHeight), null, "OWNED", AmountFont);
            }
            else if (purchasable.Product != null) {
              CostFont.Draw(cost, productMetadata.localizedPriceString);
            }
          }
        }
      }

      using (var infoAll = group.Clone().Inset(30, 20, 0, 10)) {
        using (var infoTitleRect = infoAll.HeightSlice(TitleFont.LineHeight)) {
          string title = fruit.Name;
          // The title comes first from the purchasable's ProductName, then from the store's
          // localized title, then from the fruit's Name. Store names are used only once the
          // product has loaded, and the result is upper-cased.
          if (purchasable.Product != null) {
            if (!string.IsNullOrEmpty(purchasable.ProductName))
              title = purchasable.ProductName;
            else if (!string.IsNullOrEmpty(productMetadata.localizedTitle))
              title = productMetadata.localizedTitle;
          }
          TitleFont.Draw(infoTitleRect, title.ToUpperInvariant());
        }
        using (var infoText = infoAll.HeightSlice(DescriptionFont.LineHeight)) {
          string description = fruit.Description;
          if (purchasable.Product != null) {
            if (!string.IsNullOrEmpty(productMetadata.localizedDescription)) {
              description = productMetadata.localizedDescription;
            }
          }
          DescriptionFont.Draw(infoText, description);
        }
        using (var alignment = new UIUtility.SkinAlignment(NormalFont.Style, TextAnchor.LowerLeft)) {
          using (var buyStatus = infoAll.HeightSlice(130f, true)) {
            // The status area shows one state: owned, store still initialising, or ready to buy.
            // An unowned product that is not ready shows nothing.
            if (purchasable.IsOwnedOrInOwnedBundle) {
              NormalFont.Draw(buyStatus, "Item purchased!");
            } else if (!this.Store.PurchaseManager.IsPurchasingInitialised()) {
              using (var innerBuyStatus = buyStatus.HeightSlice(NormalFont.LineHeight, true)) {
                NormalFont.Draw(buyStatus, "Loading the store ...");
              }

              using (var innerIcon = buyStatus.Clone().Anchor(CrabSpinner.Size(), new Vector2(0.1f, 0.5f))) {
                // The spinner turns once every two seconds, with PowerInOut easing applied within
                // each turn.
                using (new UIUtility.GUIRotate(innerIcon.center, Easing.PowerInOut(0f, 360f, 5f, (Time.time / 2f) % 1f)))
                  GUI.DrawTexture(innerIcon, this.CrabSpinner);
              }
            } else if (purchasable.IsReady) {
              using (var removeText = new UIUtility.SkinAlignment(NormalFont.Style, TextAnchor.MiddleLeft)) {
                using (var innerBuyStatus = buyStatus.HeightSlice(35f, true)) {
                  using (var scale = new UIUtility.GUIScale(new Vector2(innerBuyStatus.xMin, innerBuyStatus.center.y), 0.8f)) {
                    NormalFont.Draw(innerBuyStatus, "this purchase will remove all ads!");
                  }
                }
              }

              Vector2 BuyIconScale = BuyIcon.Size();
              // The buy button is anchored at a fixed 256 by 128 size with pivot (0, 1) inside the
              // status area.
              BuyIconScale = new Vector2(256, 128);
              using (var buyButton = buyStatus.Clone().Anchor(BuyIconScale, new Vector2(0f, 1f))) {
                if (UIResources.DrawButton(buyButton, this.BuyIcon)) {
                  // Pressing the button passes the purchasable to Store.Purchase, and later draws
                  // show ownership through IsOwnedOrInOwnedBundle.
                  this.Store.Purchase(purchasable);
                }
              }
            }
          }
        }
      }
    }
  }

}
