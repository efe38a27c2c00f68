using UnityEngine;

/// <summary>
/// Keeps the game camera at Offset from Target along x, easing toward it, and reports what the
/// camera sees. Target is a rig that follows the hero.
/// </summary>
public class CameraManager : MonoBehaviour
{
	public Transform Target;
	public Camera Camera;
	public Vector3 Offset = new Vector3(6f, 2f, -20f);
	public float FollowRate = 8f;

	protected void LateUpdate()
	{
		if (Target == null) { return; }

		Vector3 target = new Vector3(Target.position.x + Offset.x, Offset.y, Offset.z);
		transform.position = Vector3.Lerp(transform.position, target, 1f - Mathf.Exp(-FollowRate * Time.deltaTime));
	}

	/// <summary>
	/// The world x-interval the camera sees at depth z.
	/// </summary>
	public void GetVisibleRange(float z, out float left, out float right)
	{
		Camera camera = Camera != null ? Camera : Camera.main;
		float distance = z - camera.transform.position.z;

		left = camera.ViewportToWorldPoint(new Vector3(0f, 0.5f, distance)).x;
		right = camera.ViewportToWorldPoint(new Vector3(1f, 0.5f, distance)).x;
	}
}
