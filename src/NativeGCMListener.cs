/*
 * Receives the native push agent's registration, messaging and notification callbacks and reacts
 * to them from one scene object. Awake hands a shared flag to NativeGCMAgent.RetainGameObject and
 * creates the NativeGCM instance. OnEnable and OnDisable attach and detach the handlers on the
 * agent's static events. Most handlers only log. Two have effects: a new registration id goes to
 * FTUtilites.sendDeviceId, and an incoming notification goes to FTUtilites.pushReceived.
 */
using UnityEngine;
using System.Collections.Generic;


public class NativeGCMListener : MonoBehaviour {
	/// <summary>
	/// Gates every log call below; it is private and set only here, so logging stays on unless this
	/// value is edited.
	/// </summary>
	private bool _debug = true;
	
	/// <summary>
	/// Static, so one flag is shared by every NativeGCMListener; it is passed by reference so
	/// RetainGameObject can read and set it.
	/// </summary>
	private static bool _instanceFound = false;
	
	void Awake () {
		NativeGCMAgent.RetainGameObject(ref _instanceFound, gameObject);

		/*
			Instantialize NativeGCM object
		*/
		NativeGCM.Instance();
	}
	
	/// <summary>
	/// Each handler added here is removed in OnDisable. Otherwise the static events would keep a
	/// reference to this instance and call it after it is disabled or destroyed, and re-enabling
	/// would add it twice.
	/// </summary>
	void OnEnable () {
		/*
			Add event handlers
		*/
		NativeGCMAgent.OnDeviceRegistered 					+= OnDeviceRegistered;
		NativeGCMAgent.OnFailedToRegisterDevice 			+= OnFailedToRegisterDevice;
		NativeGCMAgent.OnDeviceUnregistered 				+= OnDeviceUnregistered;
		NativeGCMAgent.OnFailedToUnregisterDevice 			+= OnFailedToUnregisterDevice;
		NativeGCMAgent.OnMessageSentToCloud 				+= OnMessageSentToCloud;
		NativeGCMAgent.OnFailedToSendMessageToCloud 		+= OnFailedToSendMessageToCloud;
		NativeGCMAgent.OnDeviceRegistrationIdPosted 		+= OnDeviceRegistrationIdPosted;
		NativeGCMAgent.OnFailedToPostDeviceRegistrationId	+= OnFailedToPostDeviceRegistrationId;
		NativeGCMAgent.OnNotificationReceived 				+= OnNotificationReceived;
	}
	
	void OnDisable () {
		/*
			Remove event handlers
		*/
		NativeGCMAgent.OnDeviceRegistered 					-= OnDeviceRegistered;
		NativeGCMAgent.OnFailedToRegisterDevice 			-= OnFailedToRegisterDevice;
		NativeGCMAgent.OnDeviceUnregistered 				-= OnDeviceUnregistered;
		NativeGCMAgent.OnFailedToUnregisterDevice 			-= OnFailedToUnregisterDevice;
		NativeGCMAgent.OnMessageSentToCloud 				-= OnMessageSentToCloud;
		NativeGCMAgent.OnFailedToSendMessageToCloud 		-= OnFailedToSendMessageToCloud;
		NativeGCMAgent.OnDeviceRegistrationIdPosted 		-= OnDeviceRegistrationIdPosted;
		NativeGCMAgent.OnFailedToPostDeviceRegistrationId 	-= OnFailedToPostDeviceRegistrationId;
		NativeGCMAgent.OnNotificationReceived 				-= OnNotificationReceived;
	}
	
	void OnDeviceRegistered ( string registrationId ) {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnDeviceRegistered fired. registrationId -> " + registrationId);
		FTUtilites.sendDeviceId(registrationId);
	}
	
	void OnFailedToRegisterDevice ( string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnFailedToRegisterDevice fired. Error -> " + err);
	}
	
	void OnDeviceUnregistered () {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnDeviceUnregistered fired.");	
	}
	
	void OnFailedToUnregisterDevice ( string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnFailedToUnregisterDevice fired. Error -> " + err);
	}
	
	void OnMessageSentToCloud ( string msgId ) {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnMessageSentToCloud fired. msgId -> " + msgId);
	}
	
	void OnFailedToSendMessageToCloud ( string msgId, string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnFailedToSendMessageToCloud fired. msgId -> " + msgId + ", Error -> " + err);
	}
	
	void OnDeviceRegistrationIdPosted ( string registrationId, string response ) {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnDeviceRegistrationIdPosted fired. registrationId -> " + registrationId + ", response -> " + response);
	}
	
	void OnFailedToPostDeviceRegistrationId ( string registrationId, string err ) {
		if (_debug) Debug.Log(GetType().ToString ()+"::OnFailedToPostDeviceRegistrationId fired. registrationId -> " + registrationId + ", Error -> " + err);
	}
	
	void OnNotificationReceived ( Dictionary<string, string> notification ) {
		// Forwarded before the debug block, so the notification reaches FTUtilites even with
		// logging off.
		FTUtilites.pushReceived(notification);
		if (_debug) {
			Debug.Log(GetType().ToString ()+"::OnNotificationReceived fired. notification.fields -> " + notification.Count);
			// The loop walks a copy of the keys rather than the dictionary itself, and entries
			// with a null value are skipped.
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
