/*
 * Serializable art, pivots, text and head scale read by BaseTutorial.DrawChef. Each pivot is the
 * pixel point of its texture that is placed at the draw position.
 */
using UnityEngine;

[System.Serializable]
public class TutorialChef
{
	public Vector2 BodyPivot;
	public Texture2D BodyTexture;
	public Vector2 HeadPivot;
	public Texture2D HeadTexture;
	public Vector2 QuotePivot;
	public Texture2D QuoteTexture;
	public UIStyle QuoteStyle;
	public Vector2 PropPivot;
	public Texture2D PropTexture;
	public string Text;
	public float HeadScale = 1;
}
