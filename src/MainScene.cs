using UnityEngine;

/// <summary>
/// The start: builds in code what the Unity scene and its prefabs hold, in their plainest working
/// form. The host program and the tests call Build, then drive the frame loop.
/// </summary>
public class MainScene
{
	public Camera Camera;

	public static MainScene Build()
	{
		var scene = new MainScene();
		scene.Camera = new GameObject("Main Camera").AddComponent<Camera>();
		scene.Camera.transform.position = new Vector3(0f, 2f, -20f);
		return scene;
	}
}
