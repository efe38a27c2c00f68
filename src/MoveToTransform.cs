/*
 * Copies a target transform's position and rotation onto this object every frame, each switchable.
 * With MakeFollowPlayer set, the GameManager's hero becomes the target each frame, and the
 * GameManager is searched for while none is assigned.
 */
using UnityEngine;

public class MoveToTransform : MonoBehaviour 
{
	public Transform Follow;
	
	public bool Position = true;
	public bool Rotation = true;
	
	public bool MakeFollowPlayer;
	
	public GameManager Game;
	
	public void Update()
	{
		if (MakeFollowPlayer)
		{
			if (Game == null)
			{
				Game = GameObject.FindObjectOfType<GameManager>();
			}
			if (Game != null && Game.Hero != null)
			{
				Follow = Game.Hero.transform;
			}
		}
		
		if (Follow != null)
		{
			if (Position)
			{
				transform.position = Follow.position;
			}
			if (Rotation)
			{
				transform.rotation = Follow.rotation;
			}
		}
	}
}
