/*
 * Marks a pooled object as free or taken, and keeps its active state in step with that flag.
 */
using UnityEngine;
public class PoolableEntry : MonoBehaviour {

	private bool _available = true;

	public bool available => _available;

	public void SetInUse() {
		_available = false;
		gameObject.SetActive(true);
	}
	
	public void SetIdle() {
		_available = true;
		gameObject.SetActive(false);
	}
}
