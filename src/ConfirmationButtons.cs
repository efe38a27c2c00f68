/*
 * A modal yes/no dialog used as a template: Show clones it under the menu manager and opens the
 * clone, and DrawMenu lays out an optional description beside one or two animated buttons.
 * Pressing a button pops the menu and passes true or false to OnResult. Update destroys the clone
 * once its manager is gone or reports it Removed.
 */
using System;
using UnityEngine;

public class ConfirmationButtons : ContentMenu, IDialog
{
    public GUIContent ConfirmContent;
    public GUIContent CancelContent;
    public UIStyle DescriptionText;
    public GUIContent Description;
    /// <summary>
    /// Receives true on confirm and false on cancel; it may be null, so the notify methods check it
    /// before calling.
    /// </summary>
    public Action<bool> OnResult;
    
    /// <summary>
    /// Works on a copy of this component, so the template stays unchanged; desc replaces the
    /// description text only when it is not null.
    /// </summary>
    public ConfirmationButtons Show(MenuManager menus, Action<bool> onResult, string desc = null)
    {
        var d = Instantiate(this);
        d.transform.parent = menus.transform;
        d.gameObject.SetActive(true);
        d.OnResult += onResult;
        if (desc != null)
            d.Description.text = desc;
            
        menus.GotoMenu(d);
        return d;
    }
    
    protected void Update()
    {
        if (Manager == null || Manager.GetMenuState(this) == MenuStates.Removed)
            Destroy(gameObject);
    }
    
    public override void DrawMenu()
    {
        Rect btnArea, windowRect;
        GetWindowRect(out btnArea, out windowRect);
        using (var area = new UIUtility.Group(windowRect))
        {
            var descSize = DescriptionText != null ? DescriptionText.CalcSize(Description) : Vector2.zero;
            // The cancel button exists only when CancelContent has text or an image; otherwise a
            // single confirm button fills the layout.
            var cancel = !string.IsNullOrEmpty(CancelContent.text) || CancelContent.image != null;
            var btnSize = UIResources.GetButtonRect(windowRect, 0, 2).Size();
            // The group width fits the description plus one or two buttons, e.g. description 200
            // wide and buttons 150 wide with cancel gives 200 + 2 * 150 = 500.
            using (var g = area.Anchor(new Vector2(descSize.x + btnSize.x * (cancel ? 2 : 1), area.height)))
            {
                if (DescriptionText != null)
                    using (var fullDescRect = g.WidthSlice(descSize.x, false).Anchor(descSize))
                        using (WithAnimation(fullDescRect, ButtonAnimation))
                            DescriptionText.Draw(fullDescRect, Description);
          
                using (var buttons = g.Clone())
                {
                    // The time offsets 0.2 and 0.4 stagger the confirm and cancel buttons in the
                    // animation.
                    if (DrawButton(UIResources.GetButtonRect(buttons, 0, cancel ? 2 : 1), 0.2f, ConfirmContent.image as Texture2D, ConfirmContent.text, ButtonAnimation))
                        NotifyConfirm();
                        
                    if (cancel)
                        if (DrawButton(UIResources.GetButtonRect(buttons, 1, 2), 0.4f, CancelContent.image as Texture2D, CancelContent.text, ButtonAnimation))
                            NotifyCancel();
                }
            }
        }
      
        base.DrawMenu();
    }
    
    public virtual void NotifyConfirm()
    {
        // The menu is popped before the callback runs.
        Manager.PopMenu();
        if (OnResult != null)
            OnResult(true);
    }
    
    public virtual void NotifyCancel()
    {
        Manager.PopMenu();
        if (OnResult != null)
            OnResult(false);
    }
}
