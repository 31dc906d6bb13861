/*
 * Applies MySkin as the active GUI skin on every immediate-mode GUI pass.
 */
using UnityEngine;

public class SkinnedObject : MonoBehaviour {
	public GUISkin MySkin;
	
	void OnGUI(){ 
		GUI.skin = MySkin; 
	}
}
