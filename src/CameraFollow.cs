/*
 * Places its object at a position plus an offset, taking z from the offset alone.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {
	[SerializeField] public Vector3 offset;
	public static CameraFollow instance;

	private void Start() {
		instance = this;
	}

	public void SetPosition(Vector3 position) {
		transform.position = new Vector3(position.x + offset.x, position.y + offset.y, offset.z);
	}
}
