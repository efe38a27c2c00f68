using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Enables a dynamic object to be affixed to the surface of islands.
/// </summary>
[Serializable]
public class IslandRunner
{
    /// <summary>
    /// Flat when |x| &gt; 0.3·|y|: gradient (1,3) is flat as 1 &gt; 0.9, gradient (1,4) is a wall
    /// as 1 &lt; 1.2.
    /// </summary>
    public const float CliffGradient = 0.3f;

	public Island Island;
	public int PointId;
	public float Lerp;
	public bool EnableMargins;

    /// <summary>
    /// How much to offset the position from the surface as in surface-normal * radius.
    /// </summary>
    public float Radius;

    /// <summary>
    /// Called whenever the margin crosses vertices.
    /// </summary>
    public Action<IslandRunner, Vector2> OnSegment;

    public IslandRunner(Island island) : this(island, 0) { }

    public IslandRunner(Island island, float radius)
    {
        Island = island;
        Radius = radius;
    }

	/// <summary>
	/// The global position with the respective elevation by <see cref="Radius"/>.
	/// </summary>
	public Vector2 Position { get { return SurfacePosition + new Vector2(0, Radius); } }
	/// <summary>
	/// The global position on the surface, not taking <see cref="Radius"/> into account.
	/// </summary>
	public Vector2 SurfacePosition { get { return Island.GetWorldPosition(PointId, Lerp); } }

	public Vector2 Normal { get { return Island.GetWorldNormal(PointId); } }
	public Vector2 Gradient { get { return Island.GetWorldGradient(PointId); } }

	public bool SetPosition(Vector2 pos)
	{
		Island.GetNearestSurfacePoint(Island.transform.InverseTransformPoint(pos), out PointId, out Lerp);
		// False only when no surface point was found and PointId is -1.
		return PointId >= 0;
	}

	public bool SetPositionY(Vector2 pos)
	{
		Island.GetNearestSurfacePointY(Island.transform.InverseTransformPoint(pos), out PointId, out Lerp);
		return PointId >= 0;
	}

	/// <summary>
	/// Moves the position of this on the surface as many units as you specify.
	/// Will not go beyond the island.
	/// </summary>
	/// <returns>The amount of excess to keep progressing with.</returns>
	public float ProgressX(float amount)
	{
		//avoid setting this as an inf vector
		if (float.IsInfinity(amount))
			amount = Mathf.Sign(amount) * 100000000;

		var prevPntId = PointId;

		var a = Island.GetPoint(PointId);
		var b = Island.GetPoint(PointId + 1);

		// Progress is measured along x only; len is negative on edges running left.
		float len = b.x - a.x;
        // An edge with no x length is crossed in one step, in the direction of amount.
        float lerp = Mathf.Abs(len) < float.Epsilon ? Mathf.Sign(amount) : amount / len;
		
		var nextLerp = Mathf.Clamp01(Lerp + lerp);

		// E.g. len 4, Lerp 0.5, amount 3: nextLerp clamps to 1, 2 units are used, and 1 is
		// returned.
		amount -= (nextLerp - Lerp) * len;
		
		Lerp = nextLerp;
		// An edge end becomes lerp 1 of the previous edge or lerp 0 of the next; at most one edge
		// is crossed per call.
		if (Lerp <= 0) //go to last point
		{
            PointId = PointId == 0 ? Island.Points.Length - 1 : PointId - 1;
			Lerp = 1;
		}
		else if (Lerp >= 1) //go to next point
		{
			PointId = PointId == Island.Points.Length - 1 ? 0 : PointId + 1;
            Lerp = 0;
		}

		// Fires with the new edge's gradient whenever the edge changed.
		if(prevPntId != PointId && OnSegment != null)
            OnSegment(this, this.Gradient);

		return amount;
	}

	public static bool IsFlat(Vector2 grad) { return Mathf.Abs(grad.x) > CliffGradient * Mathf.Abs(grad.y); }
    /// <summary>
    /// Ground and roof differ only by the sign of x, which depends on the winding of Points.
    /// </summary>
    public static bool IsGround(Vector2 grad) { return IsFlat(grad) && grad.x > 0; }
    public static bool IsRoof(Vector2 grad) { return IsFlat(grad) && grad.x < 0; }
    public static bool IsWall(Vector2 grad) { return !IsFlat(grad); }

    public override string ToString()
    {
        return Island + " @" + PointId + "+" + Lerp;
    }
}
