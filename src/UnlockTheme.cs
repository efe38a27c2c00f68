/// <summary>
/// Theme unlock; it only supplies its storage key under the themes prefix and takes all other
/// behaviour from Unlock.
/// </summary>
public class UnlockTheme : Unlock
{
    public ThemeConfig Theme;

    protected override string GetBaseKey()
    {
        return "Unlocks.Themes." + Identifier;
    }
}
