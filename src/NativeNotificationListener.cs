/*
 * Forwards clicks on native notifications to FTUtilites.PushClicked while this object is enabled,
 * subscribing in OnEnable and unsubscribing in OnDisable. Awake passes a static flag to
 * NativeNotificationAgent.RetainGameObject.
 */
using System.Collections.Generic;
using UnityEngine;


public class NativeNotificationListener : MonoBehaviour {
	/// <summary>
	/// Public, so logging can be switched per object in the Inspector; the click is forwarded
	/// either way.
	/// </summary>
	public bool debug = true;
	
	private static bool _instanceFound = false;
	
	void Awake () {
		NativeNotificationAgent.RetainGameObject(ref _instanceFound, gameObject);
	}
	
	void OnEnable () {
		/*
			Add event handlers
		*/
		NativeNotificationAgent.OnNotificationClicked += OnNotificationClicked;
	}
	
	void OnDisable () {
		/*
			Remove event handlers
		*/
		NativeNotificationAgent.OnNotificationClicked -= OnNotificationClicked;
	}
	
	void OnNotificationClicked ( Dictionary<string, string> notification ) {
		FTUtilites.PushClicked(notification);
		if (debug) {
			Debug.Log(GetType().ToString ()+"::OnNotificationClicked fired. notification.fields -> " + notification.Count);
			List<string> pairKeys = new List<string>(notification.Keys);
			foreach(string key in pairKeys) {
				string value = notification[key];
				if (key != null && value != null) {
					Debug.Log("notification[\""+key+"\"] -> " + value);
				}
			}
		}
	}
}
