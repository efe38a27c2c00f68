using UnityEngine;

/// <summary>
/// Small helpers on engine types, called in method form by the gameplay code.
/// </summary>
public static class UnityExtensions
{
	public static Vector2 XY(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static Vector2 Normalized(this Vector2 v)
	{
		return v.normalized;
	}

	public static float LengthSquared(this Vector2 v)
	{
		return v.sqrMagnitude;
	}

	public static float Length(this Vector2 v)
	{
		return v.magnitude;
	}

	public static Color CloneAlpha(this Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}

	public static T SelectRandom<T>(this T[] items)
	{
		return items[Random.Range(0, items.Length)];
	}

	/// <summary>
	/// The first T on the component's own object or on any of its ancestors, or null.
	/// </summary>
	public static T GetComponentInParents<T>(this Component component) where T : Component
	{
		for (Transform t = component.transform; t != null; t = t.parent)
		{
			T found = t.GetComponent<T>();
			if (found != null) { return found; }
		}

		return null;
	}
}
