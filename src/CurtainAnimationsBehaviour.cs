/*
 * Relays curtain Opened and Closed events to the nearest SceneLoader up the hierarchy.
 */
using UnityEngine;

public class CurtainAnimationsBehaviour : MonoBehaviour {
	public void Opened() {
		gameObject.GetComponentInParent<SceneLoader>().Opened();
	}

	public void Closed() {
		gameObject.GetComponentInParent<SceneLoader>().Closed();
	}
}
