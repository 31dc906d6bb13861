/*
 * Called when the loading-bar animation ends; runs SceneLoader's bar-full callback.
 */
using UnityEngine;

public class LoadingBarBehaviour : MonoBehaviour {


	public void EndAnimation() {
		Debug.Log ("We're in");
		GameObject.Find ("SceneLoader").GetComponent<SceneLoader> ().ExecuteOnBarFullCallback ();

	}

}
