/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;
using EvneFen.Unity.Plugin;

public class PopupBehaviour : MonoBehaviour {

	void Start () {

	}
	

	void Update () {

	}
}
