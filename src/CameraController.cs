/*
 * The follow camera: each LateUpdate puts this camera height above and distance behind its target
 * along the world's z axis. With no target it stays where it is.
 */
using UnityEngine;

[System.Serializable]
public class CameraController : MonoBehaviour {
	public Transform target;
	public float distance = 10.0f;
	public float height = 5.0f;

	public virtual void LateUpdate () {
		if (target != null)
			transform.position = target.position + new Vector3 (0, height, -distance);
	}
}
