// Stand-in for the NativeGCM push plugin: registering reports a fixed registration id and
// unregistering succeeds, both through NativeGCMAgent's events. The host delivers notifications
// with NativeGCMAgent.DeliverNotification and taps them with NativeNotificationAgent.ClickNotification.
using System;
using System.Collections.Generic;
using UnityEngine;

public class NativeGCM {
	public const string RegistrationId = "stub-registration-id";

	private static NativeGCM _instance;

	public static NativeGCM Instance () {
		if (_instance == null)
			_instance = new NativeGCM();
		return _instance;
	}

	public void Init (string[] senderIds) {
		Debug.Log("[NativeGCM] Init " + (senderIds != null ? string.Join(",", senderIds) : ""));
	}

	public void RegisterDevice () {
		Debug.Log("[NativeGCM] RegisterDevice: " + RegistrationId);
		NativeGCMAgent.RaiseDeviceRegistered(RegistrationId);
	}

	public void UnregisterDevice () {
		Debug.Log("[NativeGCM] UnregisterDevice");
		NativeGCMAgent.RaiseDeviceUnregistered();
	}
}

public static class NativeGCMAgent {
	// The stand-in never raises some of these; the game's scripts still subscribe to them all.
#pragma warning disable CS0067
	public static event Action<string> OnDeviceRegistered;
	public static event Action<string> OnFailedToRegisterDevice;
	public static event Action OnDeviceUnregistered;
	public static event Action<string> OnFailedToUnregisterDevice;
	public static event Action<string> OnMessageSentToCloud;
	public static event Action<string, string> OnFailedToSendMessageToCloud;
	public static event Action<string, string> OnDeviceRegistrationIdPosted;
	public static event Action<string, string> OnFailedToPostDeviceRegistrationId;
	public static event Action<Dictionary<string, string>> OnNotificationReceived;
#pragma warning restore CS0067

	/// <summary>
	/// The first caller keeps its GameObject across scene loads; later ones destroy theirs.
	/// </summary>
	public static void RetainGameObject (ref bool created, GameObject go) {
		if (!created) {
			created = true;
			UnityEngine.Object.DontDestroyOnLoad(go);
		} else {
			UnityEngine.Object.Destroy(go);
		}
	}

	/// <summary>
	/// Called by the host to deliver a received push notification.
	/// </summary>
	public static void DeliverNotification (Dictionary<string, string> data) {
		Debug.Log("[NativeGCM] DeliverNotification");
		OnNotificationReceived?.Invoke(data);
	}

	internal static void RaiseDeviceRegistered (string registrationId) {
		OnDeviceRegistered?.Invoke(registrationId);
	}

	internal static void RaiseDeviceUnregistered () {
		OnDeviceUnregistered?.Invoke();
	}
}

public static class NativeNotificationAgent {
	public static event Action<Dictionary<string, string>> OnNotificationClicked;

	public static void RetainGameObject (ref bool created, GameObject go) {
		NativeGCMAgent.RetainGameObject(ref created, go);
	}

	/// <summary>
	/// Called by the host when the user taps a notification.
	/// </summary>
	public static void ClickNotification (Dictionary<string, string> data) {
		Debug.Log("[NativeNotification] ClickNotification");
		OnNotificationClicked?.Invoke(data);
	}
}
