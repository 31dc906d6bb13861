/*
 * Holds static helpers shared across scenes: camera and canvas sizing from the screen resolution,
 * price formatting, time stamps, PlayerPrefs storage, push-notification handling, and tween-style
 * animation of a GameObject. setupCamera writes screenW, screenH and screenCoef, and other code
 * reads them to size its own UI, so it must run before those readers. A received Android push
 * stores its type in PlayerPrefs. A later click reads that stored type after a one-second delay,
 * clears it, dispatches it and reports it to the server. GOTransform carries the start and end
 * values that ChangeGOPosition turns into animation curves.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class FTUtilites : MonoBehaviour
{
	public static float screenW;
	public static float screenH;
	public static float screenCoef = 1;
	public static Vector2 defaultSize = new Vector2(1024, 768);
	static GameObject MyCamera;
	static GameObject MyCanvas;
	
	/// <summary>
	/// Finds the object named "Camera" on first use and caches it; a destroyed cached object
	/// compares equal to null in Unity, so a new scene's camera is looked up again.
	/// </summary>
	static GameObject CurrentCamera
	{
		get
		{
			if(MyCamera == null)
			{
				MyCamera = GameObject.Find("Camera");
			}
			
			return MyCamera;
		}
	}
	
	static GameObject CurrentCanvas
	{
		get
		{
			if(MyCanvas == null)
			{
				MyCanvas = GameObject.FindGameObjectWithTag("SceneCanvas");
			}
			
			return MyCanvas;
		}
	}
	
	/// <summary>
	/// Fits the orthographic camera and the tagged scene canvas to the display resolution. The
	/// normal layout fixes the canvas width at 2048; the character house fixes the canvas height at
	/// 1536.
	/// </summary>
	public static void setupCamera(bool isCharacterHouse=false)
	{
		float screenWidth = Screen.currentResolution.width;
		float screenHeight = Screen.currentResolution.height;
		screenW = screenWidth;
		screenH = screenHeight;

		float originalSize = 7.68f;
		screenCoef = 1f;
		
		// The coefficient is the aspect ratio relative to 4:3. For 2048x1536 it is 1.0 and the
		// size stays 7.68; for 1920x1080 it is 1.333 and the size becomes 5.76. The character
		// house keeps the coefficient at 1.
		if(!isCharacterHouse)
		{
			screenCoef = screenWidth / screenHeight * 0.75f;
		}
		
		CurrentCamera.GetComponent<Camera>().orthographicSize = originalSize / screenCoef;
		
		if(CurrentCanvas != null)
		{
			if(!isCharacterHouse)
			{
				// Keeps the width at 2048 and scales the height by the same factor. For a
				// 1920x1080 screen that gives 2048x1152.
				float CanvasScale = 2048 / screenW;
				
				CurrentCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(2048, screenH * CanvasScale);
				
				// The parents menu repositions its elements after the canvas resize; any exception
				// there is only logged, so camera setup still completes.
				if (AppMaster.CurrentLevel == "mainMenu" && !AppMaster.Config.is_single_tale) {
					try {
						GameObject.FindGameObjectWithTag ("ScriptController").GetComponent<Controller_parentsMenu> ().FixPositions ();
					} catch(Exception error) {
						Debug.Log (error);
					}
				}
			}
			else
			{
				// Fixes the height at 1536 and scales the width instead. For 1920x1080 that gives
				// about 2730.7x1536.
				float CanvasScale = 1536 / screenH;
				
				CurrentCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(screenW * CanvasScale, 1536);
			}
		}

	}
	
	/// <summary>
	/// Shows two decimals for prices under 100 or with a fractional part, using the current
	/// culture's format. For example 5 gives "5.00", 150 gives "150" and 150.5 gives "150.50".
	/// </summary>
	public static string FormatPrice(float Price)
	{
		string PriceText = Price.ToString();
		
		if (Price < 100 || Price != Mathf.Round(Price))
			PriceText = Price.ToString("F2");
		
		return PriceText;
	}

	public static void LogAnalyticsEvent(string eventId) {
	}
	
	public static void LogAnalyticsEvent(string eventId, Dictionary<string, string> parameters) {
	}

	/// <summary>
	/// Converts local now to UTC and returns the whole seconds since 1970-01-01 UTC, truncated by
	/// the int cast.
	/// </summary>
	public static int unixTimestamp()
	{
		int unixTimestamp;
		
		System.DateTime currentTime = System.DateTime.Now;
		System.DateTime universalTime = currentTime.ToUniversalTime();
		System.DateTime sinceTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		
		unixTimestamp = (int) (universalTime.Subtract(sinceTime)).TotalSeconds;
		
		return unixTimestamp;
	}
	
	/// <summary>
	/// Returns only the milliseconds component (0 to 999) of the elapsed time since the epoch, not
	/// a total.
	/// </summary>
	public static float GetCurrentSecondMilliseconds()
	{
		int unixTimestamp;
		
		System.DateTime currentTime = System.DateTime.Now;
		System.DateTime universalTime = currentTime.ToUniversalTime();
		System.DateTime sinceTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		
		unixTimestamp = (int) (universalTime.Subtract(sinceTime)).Milliseconds;
		
		return unixTimestamp;
	}
	
	/// <summary>
	/// Each setter calls PlayerPrefs.Save so the value is written to disk at once, not only at
	/// quit.
	/// </summary>
	public static void setCookie(string key, int value) {
		PlayerPrefs.SetInt(key, value);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// A missing key reads as 0, the same as a stored 0.
	/// </summary>
	public static int getCookieInt(string key) {
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : 0;
	}
	
	public static void setCookie(string key, float value) {
		PlayerPrefs.SetFloat(key, value);
		PlayerPrefs.Save();
	}
	
	public static float getCookieFloat(string key) {
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetFloat(key) : 0;
	}
	
	public static void setCookie(string key, string value) {
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
	}
	
	/// <summary>
	/// A missing key reads as an empty string. InvokableAndroidNotificationClicked relies on this
	/// to mean "no pending notification".
	/// </summary>
	public static string getCookieString(string key) {
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : string.Empty;
	}
	
	/// <summary>
	/// Sends the registration id as device_id to the "register_user_device" endpoint; DeviceIdSent
	/// runs on the response.
	/// </summary>
	public static void sendDeviceId(string registrationId)
	{
		Hashtable ForData = new Hashtable();
		
		ForData["device_id"] = registrationId;

		AppMaster.FTAjax.Get(DeviceIdSent, ForData, 
		                          "register_user_device", false);
	}
	
	public static void DeviceIdSent(JSONNode response)
	{
		AppMaster.Config.receive_notifications = 1;
	}
	
	/// <summary>
	/// Acts only on Android pushes that carry an "extra" JSON payload. A non-empty
	/// notification_type is stored so the click handler can read it later.
	/// </summary>
	public static void pushReceived(Dictionary<string, string> notification) {
		if (AppMaster.Config.platform == "android" && notification.ContainsKey("extra")) {
			JSONNode notificationData = JSON.Parse(notification["extra"]);
			
			if (notificationData["notification_type"] != null && notificationData["notification_type"] != string.Empty) {
				setCookie("last_received_notification_type", notificationData["notification_type"].Value);
			}
		}
	}
	
	/// <summary>
	/// The clicked notification's own data is not read; after one second the handler works from the
	/// type stored by pushReceived.
	/// </summary>
	public static void PushClicked(Dictionary<string, string> notification) {
		AppMaster.SetTimeout(InvokableAndroidNotificationClicked, 1f);
	}
	
	static void InvokableAndroidNotificationClicked() {
		string NotificationType = getCookieString("last_received_notification_type");
		
		// Clears the stored type before dispatching, so another click cannot replay the same
		// notification.
		if (NotificationType != string.Empty) {
			setCookie("last_received_notification_type", string.Empty);
			AppMaster.OnNotificationReceivedAction(NotificationType);
			SendNotificationClicked(NotificationType);
		}
	}
	
	static void SendNotificationClicked(string NotificationType)
	{
		Hashtable ForData = new Hashtable();
		
		ForData.Add("notification_type", NotificationType);
		AppMaster.FTAjax.Get(null, ForData, "notification_click", false);
	}
	
	/// <summary>
	/// Builds a legacy AnimationClip whose curves run over normalized time 0 to 1 and plays it as
	/// "TmpAnimation". Speed = 1 / Duration stretches that unit clip to Duration seconds; Duration
	/// 2 gives speed 0.5. The keys "move", "color", "rotate", "scale" and "size" each add their own
	/// curves to one shared clip.
	/// </summary>
	public static void ChangeGOPosition(GameObject GO, Dictionary<string, GOTransform> changes, float Duration = 1, bool anchored = false, string EndCallbackFunctionName = "")
	{
		float Speed = 1f / Duration;
		AnimationClip animationClip = null;

		if (changes.ContainsKey("move")) {
			if (!animationClip) {
				animationClip = new AnimationClip ();
				animationClip.legacy = true;
			}
			
			AnimationCurve moveCurveX;
			AnimationCurve moveCurveY;
			AnimationCurve moveCurveZ;
			
			moveCurveX = AnimationCurve.EaseInOut(0, changes ["move"].StartVector.x, 1, changes ["move"].EndVector.x);
			moveCurveY = AnimationCurve.EaseInOut(0, changes ["move"].StartVector.y, 1, changes ["move"].EndVector.y);
			moveCurveZ = AnimationCurve.EaseInOut(0, changes ["move"].StartVector.z, 1, changes ["move"].EndVector.z);
			
			// Anchored moves drive the RectTransform's anchored position and use only x and y; the
			// z value of the move is not applied.
			if (!anchored) {
				animationClip.SetCurve ("", typeof(Transform), "localPosition.x", moveCurveX);
				animationClip.SetCurve ("", typeof(Transform), "localPosition.y", moveCurveY);
				animationClip.SetCurve ("", typeof(Transform), "localPosition.z", moveCurveZ);
			} else {
				animationClip.SetCurve ("", typeof(RectTransform), "m_AnchoredPosition.x", moveCurveX);
				animationClip.SetCurve ("", typeof(RectTransform), "m_AnchoredPosition.y", moveCurveY);
			}
		}

		if (changes.ContainsKey("color")) {
			if (!animationClip) {
				animationClip = new AnimationClip ();
				animationClip.legacy = true;
			}
			
			AnimationCurve colorCurveA;
			
			// Only the alpha channel of the SpriteRenderer color is animated.
			colorCurveA = AnimationCurve.EaseInOut(0, changes ["color"].StartColor.a, 1, changes ["color"].EndColor.a);
			
			animationClip.SetCurve ("", typeof(SpriteRenderer), "m_Color.a", colorCurveA);
		}
		
		
		if (changes.ContainsKey("rotate")) {
			if (!animationClip) {
				animationClip = new AnimationClip ();
				animationClip.legacy = true;
			}
			
			AnimationCurve rotateCurveX;
			AnimationCurve rotateCurveY;
			AnimationCurve rotateCurveZ;
			AnimationCurve rotateCurveW;
			
			// Each quaternion component is interpolated linearly and on its own, with no spherical
			// interpolation.
			rotateCurveX = AnimationCurve.Linear(0, changes ["rotate"].StartQuaternion.x, 1, changes ["rotate"].EndQuaternion.x);
			rotateCurveY = AnimationCurve.Linear(0, changes ["rotate"].StartQuaternion.y, 1, changes ["rotate"].EndQuaternion.y);
			rotateCurveZ = AnimationCurve.Linear(0, changes ["rotate"].StartQuaternion.z, 1, changes ["rotate"].EndQuaternion.z);
			rotateCurveW = AnimationCurve.Linear(0, changes ["rotate"].StartQuaternion.w, 1, changes ["rotate"].EndQuaternion.w);
	
			animationClip.SetCurve ("", typeof(Transform), "localRotation.x", rotateCurveX);
			animationClip.SetCurve ("", typeof(Transform), "localRotation.y", rotateCurveY);
			animationClip.SetCurve ("", typeof(Transform), "localRotation.z", rotateCurveZ);
			animationClip.SetCurve ("", typeof(Transform), "localRotation.w", rotateCurveW);
		}
		
		if (changes.ContainsKey("scale")) {
			if (!animationClip) {
				animationClip = new AnimationClip ();
				animationClip.legacy = true;
			}
			
			AnimationCurve scaleCurveX;
			AnimationCurve scaleCurveY;
			AnimationCurve scaleCurveZ;
			
			scaleCurveX = AnimationCurve.EaseInOut(0, changes ["scale"].StartVector.x, 1, changes ["scale"].EndVector.x);
			scaleCurveY = AnimationCurve.EaseInOut(0, changes ["scale"].StartVector.y, 1, changes ["scale"].EndVector.y);
			scaleCurveZ = AnimationCurve.EaseInOut(0, changes ["scale"].StartVector.z, 1, changes ["scale"].EndVector.z);
			
			animationClip.SetCurve ("", typeof(Transform), "localScale.x", scaleCurveX);
			animationClip.SetCurve ("", typeof(Transform), "localScale.y", scaleCurveY);
			animationClip.SetCurve ("", typeof(Transform), "localScale.z", scaleCurveZ);
		}

		if (changes.ContainsKey("size")) {
			if (!animationClip) {
				animationClip = new AnimationClip ();
				animationClip.legacy = true;
			}
			
			AnimationCurve sizeCurveX;
			AnimationCurve sizeCurveY;
			
			sizeCurveX = AnimationCurve.EaseInOut(0, changes ["size"].StartVector.x, 1, changes ["size"].EndVector.x);
			sizeCurveY = AnimationCurve.EaseInOut(0, changes ["size"].StartVector.y, 1, changes ["size"].EndVector.y);
			
			animationClip.SetCurve ("", typeof(RectTransform), "m_SizeDelta.x", sizeCurveX);
			animationClip.SetCurve ("", typeof(RectTransform), "m_SizeDelta.y", sizeCurveY);
		}
		
		if (GO.GetComponent("Animation") == null) {
			GO.AddComponent<Animation>();
		}

		// A running TmpAnimation is sampled at its current time and removed first, so the new clip
		// can reuse the same name.
		if (GO.GetComponent<Animation>().IsPlaying("TmpAnimation")) {
			GO.GetComponent<Animation>().Sample();
			GO.GetComponent<Animation>().RemoveClip("TmpAnimation");
		}
		
		if (!string.IsNullOrEmpty(EndCallbackFunctionName)) {
			// An event at time 1, the end of the normalized clip, calls the named method on the
			// GameObject's components when the animation finishes.
			AnimationEvent EndEvent = new AnimationEvent();
			EndEvent.time = 1f;
			EndEvent.functionName = EndCallbackFunctionName;
			
			animationClip.AddEvent(EndEvent);
		}
		
		GO.GetComponent<Animation>().AddClip(animationClip, "TmpAnimation");
		GO.GetComponent<Animation>()["TmpAnimation"].speed = Speed;
		GO.GetComponent<Animation>().Play("TmpAnimation");
	}

	/// <summary>
	/// Children of the paging container are counted from 1 in hierarchy order. The matching page
	/// gets Activate and every other page gets Deactivate; a number outside that range deactivates
	/// them all. The opposite trigger is reset so a pending one cannot fire afterwards.
	/// </summary>
	public static void SetTalePageActive(int talePage)
	{
		GameObject pagesContainer = GameObject.FindGameObjectWithTag("TalesListPaging");

		int counter = 1;
		foreach (Transform page in pagesContainer.transform) {
			if (counter == talePage) {
				page.GetComponent<Animator>().ResetTrigger("Deactivate");
				page.GetComponent<Animator>().SetTrigger("Activate");
			} else {
				page.GetComponent<Animator>().ResetTrigger("Activate");
				page.GetComponent<Animator>().SetTrigger("Deactivate");
				
			}
			
			counter++;
		}
	}
	
	/// <summary>
	/// Hashes the UTF-8 bytes. Each byte is written as two lowercase hex digits, so 16 hash bytes
	/// give 32 characters.
	/// </summary>
	public static string MD5(string strToEncrypt)
	{
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		string hashString = string.Empty;
		for (int i = 0; i < hashBytes.Length; i++)
		{
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		return hashString.PadLeft(32, '0');
	}
	
	public static void CheckForIOSNotificationColdStart() {

	}
	
	public static bool CheckConnectedToInternet() {
		bool IsConnected = false;

		// Any reachability other than NotReachable counts as connected.
		if(Application.internetReachability != NetworkReachability.NotReachable) {
			IsConnected = true;
		}
		
		return IsConnected;
	}

	/// <summary>
	/// Sends "Popup_error" or "Popup_no_internet". A "Bundle" value is URL-escaped in the caller's
	/// own dictionary.
	/// </summary>
	public static void ErrorAnalytics(bool IsError, Dictionary<string, string> Params) {
		string ErrorString = IsError ? "error" : "no_internet";
		
		if (Params.ContainsKey ("Bundle")) {
			Params ["Bundle"] = WWW.EscapeURL (Params ["Bundle"]);
		}
		
		LogAnalyticsEvent ("Popup_" + ErrorString, Params);
	}
}

/// <summary>
/// Holds a start and end value for one kind of change. Each constructor fills only its own pair and
/// leaves the others at their defaults. Vector4 also accepts Vector2 and Vector3 through Unity's
/// implicit conversions.
/// </summary>
public class GOTransform
{
	public GOTransform(Vector4 start, Vector4 end)
	{
		this.StartVector = start;
		this.EndVector = end;
	}
	
	public GOTransform(Quaternion start, Quaternion end)
	{
		this.StartQuaternion = start;
		this.EndQuaternion = end;
	}
	
	public GOTransform(Color start, Color end)
	{
		this.StartColor = start;
		this.EndColor = end;
	}
	
	public Quaternion StartQuaternion
	{
		get;
		set;
	}

	public Quaternion EndQuaternion
	{
		get;
		set;
	}

	public Vector4 StartVector
	{
		get;
		set;
	}

	public Vector4 EndVector
	{
		get;
		set;
	}
	
	public Color StartColor
	{
		get;
		set;
	}
	
	public Color EndColor
	{
		get;
		set;
	}
}
