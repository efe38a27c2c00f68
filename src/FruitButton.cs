/*
 * Data for one fruit entry; its desired size is the icon's texture size.
 */
using UnityEngine;

public class FruitButton : UIControl
{
	public Texture2D Icon;
	public int FruitAmount;
	public string Name;
	public string ShortName;
	[Multiline]
	public string Description;

	public override Vector2 GetDesiredSize()
	{
		return UnityHelper.Size(Icon);
	}
}
