/// <summary>
/// Marks a menu shown over another one; the menu under a dialog stays drawn and does not animate.
/// </summary>
public interface IDialog
{
}
