using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum MenuStates { Active, Inactive, Closing, Removed }

public enum NavigationDirection { Forward, Back }

/// <summary>
/// The menu stack. The top menu is active; menus under it are inactive; popped menus are closing
/// until they expire, then removed. Every menu still showing, and then the overlays, is drawn in
/// one scaled GUI scope.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public UIResources DefaultResources;
    /// <summary>Opened on Start.</summary>
    public Menu StartMenu;
    /// <summary>Drawn over the menus every frame; never on the stack.</summary>
    public Menu[] Overlays;

    private readonly List<Menu> stack = new List<Menu>();
    private readonly List<Menu> closing = new List<Menu>();
    /// <summary>The menu that was on top when each menu was pushed.</summary>
    private readonly Dictionary<Menu, Menu> pushedOver = new Dictionary<Menu, Menu>();
    /// <summary>The top as last activated; changes wait for the end of a Hold.</summary>
    private Menu shown;
    private int holds;

    public Menu CurrentMenu { get { return stack.Count > 0 ? stack[stack.Count - 1] : null; } }
    public NavigationDirection LastNavigationDirection { get; private set; }

    protected void Start()
    {
        if (StartMenu != null && CurrentMenu == null)
            GotoMenu(StartMenu);
    }

    public void GotoMenu(Menu menu)
    {
        // A closing menu that is opened again has left first.
        if (closing.Remove(menu))
            menu.Removed();

        pushedOver[menu] = CurrentMenu;
        stack.Add(menu);
        LastNavigationDirection = NavigationDirection.Forward;
        Apply();
    }

    public void PopMenu(int count = 1)
    {
        for (int i = 0; i < count && stack.Count > 0; i++)
        {
            closing.Add(CurrentMenu);
            stack.RemoveAt(stack.Count - 1);
        }

        LastNavigationDirection = NavigationDirection.Back;
        Apply();
    }

    public void PopToMenu(Menu menu)
    {
        if (stack.Contains(menu) && CurrentMenu != menu)
            PopMenu(stack.Count - 1 - stack.LastIndexOf(menu));
    }

    public T PopToMenu<T>() where T : Menu
    {
        T menu = stack.OfType<T>().LastOrDefault();
        PopToMenu(menu);
        return menu;
    }

    /// <summary>
    /// Groups the pushes and pops made until Dispose: menus are deactivated and activated once,
    /// at the end, with the direction of the last change. CurrentMenu changes at once.
    /// </summary>
    public IDisposable Hold()
    {
        holds++;
        return new HoldScope(this);
    }

    private class HoldScope : IDisposable
    {
        private MenuManager manager;

        public HoldScope(MenuManager manager) { this.manager = manager; }

        public void Dispose()
        {
            if (manager == null) return;
            manager.holds--;
            manager.Apply();
            manager = null;
        }
    }

    private void Apply()
    {
        if (holds > 0 || shown == CurrentMenu) return;

        if (shown != null) shown.Deactivate();
        shown = CurrentMenu;
        if (shown != null) shown.Activate();
    }

    public MenuStates GetMenuState(Menu menu)
    {
        if (menu == null) return MenuStates.Removed;
        if (menu == CurrentMenu) return MenuStates.Active;
        if (stack.Contains(menu)) return MenuStates.Inactive;
        return closing.Contains(menu) ? MenuStates.Closing : MenuStates.Removed;
    }

    public MenuStates GetMenuState<T>() where T : Menu
    {
        return GetMenuState(stack.OfType<T>().LastOrDefault() ?? closing.OfType<T>().FirstOrDefault());
    }

    /// <summary>
    /// True when a dialog is open right over the menu, or when the menu is on top again because
    /// the dialog over it was just closed.
    /// </summary>
    public bool IsBeforeDialog(Menu menu)
    {
        int i = stack.IndexOf(menu);
        if (i >= 0 && i < stack.Count - 1) return stack[i + 1] is IDialog;
        return i >= 0 && closing.Any(m => m is IDialog && pushedOver.TryGetValue(m, out var under) && under == menu);
    }

    protected void Update()
    {
        stack.RemoveAll(m => m == null);
        foreach (var menu in closing.ToArray())
        {
            if (menu != null && !menu.Expired) continue;
            closing.Remove(menu);
            pushedOver.Remove(menu);
            if (menu != null) menu.Removed();
        }

        // Back (Escape, or the Android back button) goes to the previous menu unless the menu
        // handles it; the first menu stays.
        if (Input.GetKeyDown(KeyCode.Escape) && CurrentMenu != null && !CurrentMenu.OverrideBack() && stack.Count > 1)
            PopMenu();
    }

    protected void OnGUI()
    {
        EventType type = Event.current.type;

        using (ScreenExt.BeginScaledScope())
        {
            foreach (var menu in stack.ToArray())
                if (menu != null && (menu == CurrentMenu || !menu.Expired || IsBeforeDialog(menu)))
                    Draw(menu);

            foreach (var menu in closing.ToArray())
                if (menu != null && !menu.Expired)
                    Draw(menu);

            if (Overlays != null)
                foreach (var menu in Overlays)
                    if (menu != null)
                        Draw(menu);
        }

        // The press that a control took ends with its release.
        if (type == EventType.MouseUp)
            GUIUtility.hotControl = 0;
    }

    private static void Draw(Menu menu)
    {
        menu.DrawBackground();
        menu.DrawMenu();
    }
}
