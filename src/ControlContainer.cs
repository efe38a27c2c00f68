using UnityEngine;

/// <summary>
/// Base container draws nothing and never reports a click.
/// </summary>
public class ControlContainer : MonoBehaviour
{
	/// <summary>
	/// Returns true if clicked
	/// </summary>
	public virtual bool Draw(Rect rect, float rot, UIControl control)
	{
		return false;
	}
}
