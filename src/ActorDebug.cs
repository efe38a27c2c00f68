/*
 * Holds editor test settings for the Actor on the same object; with ExecuteInEditMode it also runs
 * outside play mode, and Awake finds that Actor.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class ActorDebug : MonoBehaviour 
{
	public Actor Actor;
	public float Radius = 0.5f;
	public Vector2 Velocity = new Vector2(5f, 0f);
	public float FrameRate = 60f;
	public int FrameCount = 50;
	

	private int hashCache = -1;

	public Vector2 Position
	{
		get { return transform.position.XY(); }
	}

	private void Awake()
	{
		Actor = GetComponent<Actor>();
	}

}
