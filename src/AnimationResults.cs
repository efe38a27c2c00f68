/*
 * A plain value pair holding a rectangle and an alpha level.
 */
using UnityEngine;

public struct AnimationResults {
	public Rect Rect;
	public float Alpha;
}
