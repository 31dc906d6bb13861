/*
 * Acts as the app's persistent hub: one object survives scene loads, adds the shared service
 * components and publishes them, along with app-wide state, through static fields. Awake must run
 * before anything reads those statics. It copies the components and inspector objects into them,
 * then starts the connectivity check and the one-second loop that resends saved requests. The rest
 * of the class runs rotating background music with fades, slides popups onto the scene loader's
 * popup shield, and routes the hardware back button by CurrentLevel. It also decides whether tales
 * are locked. Timers are coroutines started by name, so they can be stopped by name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System;
using UnityEngine;
using UnityEngine.UI;

using SimpleJSON;

/// <summary>
/// Only the first instance survives; any later copy destroys itself in Awake, so the statics always
/// point at the first object's components.
/// </summary>
public class AppMaster : MonoBehaviour {
	/// <summary>
	/// Shared invariant culture, so numbers parsed or formatted with it do not change with the
	/// device locale.
	/// </summary>
	public static CultureInfo CI = CultureInfo.InvariantCulture;

	/// <summary>
	/// Inspector-assigned prefabs and scene objects; Awake copies several of them into the static
	/// fields below so other code can reach them without an instance.
	/// </summary>
	public GameObject TalesPage;
	public GameObject TaleButton;
	public GameObject TaleButtonKidoz;
	public GameObject TalesBullet;
	public GameObject BackgroundMusicObject;
	public GameObject ForegroundMusicObject;
	public GameObject AmbientSoundObject;
	public GameObject TaleSoundObject;
	public GameObject LipsyncPrefab;
	public GameObject Reporter;
	/// <summary>
	/// Popup prefabs are matched by GameObject name in ShowPopup and the first match wins, so names
	/// should be unique.
	/// </summary>
	public List<GameObject> PopupsList = new List<GameObject>();
	public GameObject IAPAgent;
	public GameObject IAPListener;

	/// <summary>
	/// Set in Awake from components added to this object; they stay null until the first AppMaster
	/// has woken.
	/// </summary>
	public static FTAjax FTAjax;
	public static FTBundle FTBundle;
	public static FTStore FTStore;
	public static Config Config;
	public static Parrot Parrot;
	public static PopupBehaviour Popup;

	public static GameObject TalesPg;
	public static GameObject TaleBtn;
	public static GameObject TaleBtnKidoz;
	public static GameObject TalesBlt;
	public static GameObject TalePObject;
	public static GameObject MainSound;
	public static GameObject BackgroundSound;
	public static GameObject AmbientSound;
	public static GameObject TaleSound;
	public static GameObject MainMenuCanvas;

	public static AppMaster Instance;
	/// <summary>
	/// Static guard that tells the first AppMaster apart from duplicates arriving with later
	/// scenes.
	/// </summary>
	private static bool created = false;

	public static int talesLoaded = 0;
	public static bool TaleListInitialised = false;
	public static bool continue_loading_tales = false;
	public static bool OfflineMode = false;
	public static int timesMainMenuShowedThisSession = 0;
	public static bool explainedItemUnlocking = false;
	public static int totalItemsUnlocked = 0;
	public static bool returningFromTalePlayer = false;

	/// <summary>
	/// Compared against "mainMenu", "singleTale", "characterHouse" and "talePlayer" by the back
	/// button, notification and connectivity handlers.
	/// </summary>
	public static string LevelToLoad = "mainMenu";
	public static string CurrentLevel = "mainMenu";

	public static bool ErrorPopup = false;
	public static string ErrorPopupAction = string.Empty;
	public static bool RatingPopupNewVersion = false;

	/// <summary>
	/// Starts at 0, outside the 1 to 3 track range, so the first pick in PlayBackgroundSound
	/// accepts any track.
	/// </summary>
	public static int LastPlayedBackgroundSoundId = 0;
	public static JSONNode GamesData = null;
	public static JSONNode SingleTaleGamesData = null;
	public static bool GameIsActive = false;
	public static bool SaidLookAtAllTheGames = false;
	public static bool TaleButtonLoading = false;

	public static bool WebViewShouldBeVisible = false;
	public static bool ParentsMenuSoundPlayed = false;

	/// <summary>
	/// One-shot fallback: ClosePopup uses it only when called without a callback, then clears it.
	/// </summary>
	public static Action PopupCloseCallback = null;

	public static bool ShouldPointToTheHouse = false;

	/// <summary>
	/// Non-empty while a popup is open; BackButtonPressed then sends the press to TryClosingPopup
	/// instead of the scene.
	/// </summary>
	public static string CurrentlyOpenPopupName = string.Empty;

	public static bool TaleListIsRandomized = false;
	public static bool RandomizedTalesSent = false;

	public static Dictionary<string, SmartIAPItem> IAPItems = new Dictionary<string,SmartIAPItem>();

	public static string ParrotCurrentAnimatorController = string.Empty;

	public static string ParentsGateAfterAction = string.Empty;

	public static JSONNode SavedRequests = null;

	public static bool HasCheckedForInternet = false;

	/// <summary>
	/// AutoReleaseLockTimeout releases the screen lock only if this is still true when its wait
	/// ends; AcquireLock and ReleaseLock both clear it.
	/// </summary>
	public static bool AutoReleaseLock = false;
	public static float ReleaseLockAfterSeconds = 10;

	public int FadesStarted = 0;
	public bool BackgroundSoundIsPlaying = false;

	private bool ListenForIOSNotificationsToken = false;
	public static bool PurchaseOngoing = false;
	/// <summary>
	/// Armed by the first back press on a quit screen; a second press within two seconds quits.
	/// </summary>
	public bool TriedToCloseApp;

	public static bool GamesBoardVisible = false;

	/// <summary>
	/// Unix-second start of the current window of back presses made while the tale player blocks
	/// backing, and the count within that window.
	/// </summary>
	private int LastTimeTriedToBackFromTalePlayerLoading = 0;
	private int TimesTriedToBackFromTalePlayerLoading = 0;

	/// <summary>
	/// Components are added before the GetComponent calls read them. SavedRequests is loaded before
	/// the connectivity check and the resend loop start.
	/// </summary>
	void Awake() {
		if (!created) {
			DontDestroyOnLoad(gameObject);
			Application.targetFrameRate = 60;
			gameObject.AddComponent<FTAjax>();
			gameObject.AddComponent<Config>();
			gameObject.AddComponent<Parrot>();
			gameObject.AddComponent<PopupBehaviour>();
			gameObject.AddComponent<FTBundle>();
			gameObject.AddComponent<FTStore>();

			FTAjax = GetComponent<FTAjax>();
			FTBundle = GetComponent<FTBundle>();
			FTStore = GetComponent<FTStore>();
			Config = GetComponent<Config>();
			Parrot = GetComponent<Parrot>();
			Popup = GetComponent<PopupBehaviour>();

			Instance = this;

			TalesPg = TalesPage;
			TaleBtn = TaleButton;
			TaleBtnKidoz = TaleButtonKidoz;
			TalesBlt = TalesBullet;

			BackgroundSound = BackgroundMusicObject;
			MainSound = ForegroundMusicObject;
			AmbientSound = AmbientSoundObject;
			TaleSound = TaleSoundObject;

			created = true;

			InitReporter();

			SavedRequests = FTAjax.GetMissedRequests();
			CheckForInternet ();
			CheckForUnsentRequests ();

			TriedToCloseApp = false;
		}
		else {
			// A duplicate, for example from a scene that contains its own AppMaster being loaded
			// again, removes itself so the original statics stay valid.
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The reporter object is created only when the config's debug flag is set.
	/// </summary>
	private void InitReporter() {
		if (Config._debug) {
			Instantiate(Reporter, Vector3.zero, Quaternion.identity);
		}
	}

	/// <summary>
	/// The SKU lists are written onto the IAPAgent prefab before it is instantiated, so the clone
	/// carries them. The dictionary from FTStore must contain all four keys, or the indexer throws
	/// KeyNotFoundException.
	/// </summary>
	public void InitIAP() {
		Dictionary<string, string[]> items = FTStore.GetInitData();
		IAPAgent.GetComponent<SmartIAPAgent>().googlePlayPublicKey = Config.GooglePlayPublicKey;
		IAPAgent.GetComponent<SmartIAPAgent>().consumableProductSkus = items["Consumables"];
		IAPAgent.GetComponent<SmartIAPAgent>().nonconsumableProductSkus = items["NonConsumables"];
		IAPAgent.GetComponent<SmartIAPAgent>().subscriptionProductSkus = items["Subscriptions"];
		IAPAgent.GetComponent<SmartIAPAgent>().samsungSkusMap = items["SamsungMap"];

		// The clones are given fixed names, dropping Unity's "(Clone)" suffix.
		GameObject goSmartIAPAgent = Instantiate(IAPAgent, Vector3.zero, Quaternion.identity) as GameObject;
		goSmartIAPAgent.name = "SmartIAPAgent";
		GameObject goSmartIAPListener = Instantiate(IAPListener, Vector3.zero, Quaternion.identity) as GameObject;
		goSmartIAPListener.name = "SmartIAPListener";
	}

	void Update() {
		// Unity reports the hardware back key as Escape; on iOS it is ignored.
		if (Config != null && Config.platform != "ios" && Input.GetKeyDown(KeyCode.Escape)) BackButtonPressed();
		if (ListenForIOSNotificationsToken) ListenForIOSToken();
	}

	/// <summary>
	/// When called during a scene change with music already playing, the current track continues.
	/// Otherwise it picks a track that differs from the last one and plays it, either at full
	/// volume or faded in. ChangeTracks is then scheduled for the clip's length, so the music
	/// rotates without end until FadeOutAndStop stops it.
	/// </summary>
	public void PlayBackgroundSound(bool FadeIn = false, bool ChangingScenes = false) {
		if (BackgroundSound.GetComponent<AudioSource>().isPlaying && ChangingScenes) {
			return;
		}

		int SoundId = LastPlayedBackgroundSoundId;
		// Random.Range with ints excludes the maximum, so ids are 1 to 3; with last id 2 the loop
		// repeats until it draws 1 or 3.
		while (SoundId == LastPlayedBackgroundSoundId) {
			SoundId = UnityEngine.Random.Range(1, 4);
		}
		LastPlayedBackgroundSoundId = SoundId;

		BackgroundSound.GetComponent<AudioSource>().GetComponent<AudioSource>().clip = Parrot.sounds["background_" + SoundId.ToString()];
		if (!FadeIn) {
			BackgroundSound.GetComponent<AudioSource>().volume = Config.BackgroundMaxVolume;
		}
		else {
			BackgroundSound.GetComponent<AudioSource>().volume = 0;
			FadeBackgroundAudio(FadeIn);
		}
		BackgroundSound.GetComponent<AudioSource>().GetComponent<AudioSource>().Play();
		BackgroundSoundIsPlaying = true;

		float time = BackgroundSound.GetComponent<AudioSource>().GetComponent<AudioSource>().clip.length;
		// Started by name so FadeOutAndStop can cancel it with StopCoroutine("ChangeTracks").
		StartCoroutine("ChangeTracks", time);
	}

	/// <summary>
	/// With ParrotTalking the fade-out stops at 0.05 instead of silence, so music stays faintly
	/// audible under speech.
	/// </summary>
	public void FadeBackgroundAudio(bool FadeIn, bool ParrotTalking = false) {
		StartCoroutine(FadeAudio(FadeIn, ParrotTalking));
	}

	/// <summary>
	/// The source is stopped after a fixed 3 seconds, whatever the configured fade timer is.
	/// </summary>
	public void FadeOutAndStop() {
		StartCoroutine(FadeAudio(false, false));
		StopCoroutine("ChangeTracks");
		Invoke("StopBackgroundSound", 3f);
	}

	public void StopBackgroundSound() {
		BackgroundSound.GetComponent<AudioSource>().Stop();
		BackgroundSoundIsPlaying = false;
	}

	private IEnumerator ChangeTracks(float AfterSeconds) {
		yield return new WaitForSeconds(AfterSeconds);
		PlayBackgroundSound(true, false);
	}

	/// <summary>
	/// Lerps the background volume from its current level to the target. i advances by deltaTime
	/// divided by the timer, so the fade lasts about timer seconds: with a timer of 2, step is 0.5,
	/// and at 60 fps i grows by about 0.0083 per frame. The loop ends once i passes 1 or a newer
	/// fade has started.
	/// </summary>
	private IEnumerator FadeAudio(bool FadeIn, bool ParrotTalking) {
		// Each fade takes the next number; an older fade stops once a newer one has started.
		int FadeNumber = ++FadesStarted;

		AudioSource BGRSound = BackgroundSound.GetComponent<AudioSource>();
		float MinVolume = ParrotTalking ? 0.05f : 0f;

		float start = BGRSound.volume;
		float end = FadeIn ? Config.BackgroundMaxVolume : MinVolume;
		float i = 0f;
		// A fade-out while the parrot talks uses its own timer; every other fade uses
		// BackgroundFadeTimer.
		float timer = (ParrotTalking && !FadeIn) ? Config.BackgroundFadeTimerTalking : Config.BackgroundFadeTimer;
		float step = 1.0f / timer;

		DateTime lastTime = DateTime.Now.ToUniversalTime();
		float delta = 0f;
		while (i <= 1.0f && FadeNumber == FadesStarted) {
			DateTime now = DateTime.Now.ToUniversalTime();
			TimeSpan deltaSpan = now.Subtract(lastTime);
			lastTime = now;
			delta = (deltaSpan.Minutes * 60f + deltaSpan.Seconds + (deltaSpan.Milliseconds / 1000f));

			i += step * Time.deltaTime;
			BGRSound.volume = Mathf.Lerp(start, end, i);
			yield return new WaitForSeconds(step * Time.deltaTime);
		}
	}

	public void FadeParrotSound(bool FadeIn) {
		StartCoroutine("FadeParrotSoundIE", FadeIn);
	}

	/// <summary>
	/// Fades the foreground source over about one second of wall-clock time; with timer 1, step is
	/// 1, so i grows by the real seconds elapsed since the last pass.
	/// </summary>
	private IEnumerator FadeParrotSoundIE(bool FadeIn) {
		AudioSource BGRSound = MainSound.GetComponent<AudioSource>();
		float MinVolume = 0f;

		float start = BGRSound.volume;
		float end = FadeIn ? 1f : MinVolume;
		float i = 0f;
		float timer = 1f;
		float step = 1.0f / timer;

		DateTime lastTime = DateTime.Now.ToUniversalTime();
		float delta = 0f;
		while (i <= 1.0f) {
			DateTime now = DateTime.Now.ToUniversalTime();
			TimeSpan deltaSpan = now.Subtract(lastTime);
			lastTime = now;
			delta = (deltaSpan.Minutes * 60f + deltaSpan.Seconds + (deltaSpan.Milliseconds / 1000f));

			i += step * delta;
			BGRSound.volume = Mathf.Lerp(start, end, i);
			yield return new WaitForSeconds(step * delta);
			// Mathf.Lerp clamps t, so a finished fade-out lands on exactly 0. Parrot is then told
			// to finish stopping, and the volume is reset to 1 for the next playback.
			if (BGRSound.volume == 0f) {
				Parrot.FinishStoppingGracefully();
				BGRSound.volume = 1f;
			}
		}
	}

	/// <summary>
	/// StopCoroutine with a name stops every running IETimeout on this object, including the
	/// delayed cleanup queued by ClosePopup.
	/// </summary>
	public static void ClearTimeout() {
		Instance.ClrTimeout();
	}

	public void ClrTimeout() {
		StopCoroutine("IETimeout");
	}

	/// <summary>
	/// The callback and delay are wrapped in a Timeout object because a coroutine started by name
	/// takes a single argument.
	/// </summary>
	public static void SetTimeout(Action callback, float timeout = 0) {
		var opts = new Timeout();
		opts.callback = callback;
		opts.timeout = timeout;
		Instance.SetTimeout(opts);
	}

	public void SetTimeout(Timeout opts) {
		StartCoroutine("IETimeout", opts);
	}

	private IEnumerator IETimeout(Timeout opts) {
		yield return new WaitForSeconds(opts.timeout);
		opts.callback();
	}

	/// <summary>
	/// Disabling the GraphicRaycaster leaves the canvas visible but stops it receiving clicks; this
	/// does nothing when no object carries the tag.
	/// </summary>
	public static void SetSceneCanvasActive(bool active) {
		if (GameObject.FindGameObjectWithTag("SceneCanvas") != null) GameObject.FindGameObjectWithTag("SceneCanvas").GetComponent<GraphicRaycaster>().enabled = active;
	}

	public static void SetCurtainCanvasActive(bool active) {
		if (GameObject.FindGameObjectWithTag("CurtainCanvas") != null) GameObject.FindGameObjectWithTag("CurtainCanvas").GetComponent<GraphicRaycaster>().enabled = active;
	}

	/// <summary>
	/// Only one popup is shown at a time: a request made while the shield already holds a child is
	/// dropped. The popup is created at y 1500, parented to the shield and slid to the origin over
	/// 0.4 s. Scene and curtain input are disabled first; the curtain is re-enabled after the
	/// slide, and the scene canvas stays disabled until ClosePopup.
	/// </summary>
	public void ShowPopup(string PopupName) {
		GameObject PopupShield = GameObject.Find("SceneLoader").GetComponent<SceneLoader>().PopupShield;
		if (PopupShield.transform.childCount > 0) {
			return;
		}

		GameObject UsedPopup = null;
		foreach (GameObject Popup in PopupsList) {
			if (Popup.name == PopupName) {
				UsedPopup = Popup;
				break;
			}
		}

		if (UsedPopup == null) {
			Debug.LogError("There is no " + PopupName + " prefab in the AppMaster GameObject PopupsList.");
			return;
		}

		CurrentlyOpenPopupName = PopupName;
		SetSceneCanvasActive(false);
		SetCurtainCanvasActive(false);

		Vector3 DefaultPosition = new Vector3(0f, 1500f);
		GameObject newPopup = Instantiate(UsedPopup, DefaultPosition, Quaternion.identity) as GameObject;
		newPopup.transform.SetParent(PopupShield.transform);
		// SetParent keeps world scale by default, which can leave a scaled local scale under the
		// shield, so the scale is reset to 1.
		newPopup.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
		newPopup.name = PopupName;
		PopupShield.SetActive(true);

		Vector3 TargetPosition = new Vector3(0f, 0f);
		GOTransform UsedTransform = new GOTransform(DefaultPosition, TargetPosition);
	 	Dictionary<string, GOTransform> ChangedTransforms = new Dictionary<string, GOTransform>();
	 	ChangedTransforms.Add("move", UsedTransform);

		FTUtilites.ChangeGOPosition(newPopup, ChangedTransforms, 0.4f, true); 
		Invoke("ActivateCurtainCanvas", 0.4f); 
	}

	private void ActivateSceneCanvas() {
		SetSceneCanvasActive(true);
	}

	private void ActivateCurtainCanvas() {
		SetCurtainCanvasActive(true);
	}

	/// <summary>
	/// Takes the shield's first child as the open popup and does nothing if there is none. Presses
	/// coming from the shield or the back button cannot dismiss the error, rating or notification
	/// popups, and the subscription popup stays open while a purchase is ongoing. The popup slides
	/// back to y 1500. After 0.4 s it is destroyed, the shield is hidden, the callback runs and
	/// input returns.
	/// </summary>
	public void ClosePopup(Action callback = null, bool FromPopupShield = false) {
		GameObject PopupShield = GameObject.Find("SceneLoader").GetComponent<SceneLoader>().PopupShield;
		GameObject UsedPopup = null;
		foreach (Transform child in PopupShield.transform) {
			UsedPopup = child.gameObject;
			break;
		}

		if (UsedPopup == null) {
			return;
		}

		string PopupName = UsedPopup.name;
		if (FromPopupShield == true) {
			if (PopupName == "ErrorPopup" || PopupName == "RatingPopup" || PopupName == "NotificationsPopup" || PopupName == "MainMenuRatingPopup") {
				return;
			}
		}
		if (PopupName == "SubscriptionPopup" && PurchaseOngoing) {
			return;
		}
		if (callback == null && PopupCloseCallback != null) {
			callback = PopupCloseCallback;
			PopupCloseCallback = null;
		}

		SetCurtainCanvasActive(false);
		Vector3 TargetPosition = new Vector3(0f, 1500f);
		GOTransform UsedTransform = new GOTransform(Vector3.zero, TargetPosition);
	 	Dictionary<string, GOTransform> ChangedTransforms = new Dictionary<string, GOTransform>();
	 	ChangedTransforms.Add("move", UsedTransform);
		FTUtilites.ChangeGOPosition(UsedPopup, ChangedTransforms, 0.4f, true);
		AppMaster.SetTimeout(delegate () {
			Destroy(UsedPopup);
			PopupShield.SetActive(false);
			if (callback != null) callback();
		}, 0.4f);
		Invoke("ActivateCurtainCanvas", 0.4f);
		Invoke("ActivateSceneCanvas", 0.4f);

		ErrorPopupAction = string.Empty;

		// Cleared at once rather than after the slide, so a back press during the 0.4 s slide-out
		// is routed to the scene, not to the closing popup.
		CurrentlyOpenPopupName = string.Empty;
	}

	public void ClosePopupSimple() {
		ClosePopup(null, false);
	}

	/// <summary>
	/// Both error helpers show the same ErrorPopup prefab; only the static ErrorPopup flag (false
	/// here, true in ShowErrorPopup) and the stored action differ.
	/// </summary>
	public void ShowNoInternetPopup(string action) {
		ErrorPopupAction = action;
		ErrorPopup = false;
		ShowPopup("ErrorPopup");
	}

	public void ShowErrorPopup(string action) {
		ErrorPopupAction = action;
		ErrorPopup = true;
		ShowPopup("ErrorPopup");
	}

	public void registerPushNotifications() {
		NativeGCM.Instance().RegisterDevice();
	}

	public void unregisterDevice() {
		NativeGCM.Instance().UnregisterDevice();
	}

	public void RegisterIOSNotifications() {
	}

	private void ListenForIOSToken() {
		return;
	}

	/// <summary>
	/// Passes the app's package name, an app URI built from the page id and a web link; the other
	/// social buttons follow the same pattern or open a URL directly.
	/// </summary>
	public void OpenFb() {
		AppAvailability.OpenAppOrUrlAndroid("com.facebook.katana", "fb://page/" + Config.SocialLinkFbPageId, Config.SocialLinkFb);
	}

	public void OpenTw() {
		AppAvailability.OpenAppOrUrlAndroid("com.twitter.android", Config.SocialLinkTwProtocol, Config.SocialLinkTw);
	}

	public void PlusOne() {
		OpenGp();
	}

	public void OpenGp() {
		Application.OpenURL(Config.SocialLinkGp);
	}

	public void OpenYt() {
		Application.OpenURL(Config.SocialLinkYt);
	}

	/// <summary>
	/// OpenMainApp replaces the review link with the main-app link; nothing opens when the
	/// resulting link is empty.
	/// </summary>
	public void navigateToAppStore(bool OpenMainApp = false) {
		string link = string.Empty;
		if (!System.String.IsNullOrEmpty(Config.AppLinkReview)) {
			link = Config.AppLinkReview;
		}
		if (OpenMainApp) {
			link = Config.AppLinkMain;
		}
		if (link != string.Empty) {
			Application.OpenURL(link);
		}
	}

	/// <summary>
	/// Runs when the app is paused and again when it resumes; both branches act only on resume.
	/// </summary>
	public void OnApplicationPause(bool IsPaused) {
		if (!IsPaused && Config.platform == "ios") {
			FTUtilites.CheckForIOSNotificationColdStart();
		}

		if (!IsPaused && Config.platform == "android" && Config.ShowPlusOneButton && CurrentLevel == "mainMenu") {
			// The +1 button is only in the main menu, which sets it up again whenever it opens.
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>().ReinitPlusOneButton();
		}
	}

	/// <summary>
	/// An open popup takes the press first. If the scene loader blocks backing, only the tale
	/// player can be forced out, and the other levels ignore the press. Otherwise the current level
	/// decides: the main menu hides an open parents menu or starts the double-press quit, the
	/// single tale screen quits, the character house closes the games board or returns to the menu,
	/// and the tale player exits.
	/// </summary>
	public void BackButtonPressed() {
		if (!String.IsNullOrEmpty(CurrentlyOpenPopupName)) {
			TryClosingPopup();
			return;
		}

		bool CanBackFromHere = CheckCurtainForBacking();
		bool ForceCloseTalePlayer = false;
		if (!CanBackFromHere) {
			if (CurrentLevel != "talePlayer") {
				return;
			}

			int CurrentTimestamp = FTUtilites.unixTimestamp();
			// The window is fixed from its first press. Presses at 100, 102 and 103 count 1, 2 and
			// 3, so the third forces closing. A press at 106 would instead start a new window at
			// count 1.
			if (LastTimeTriedToBackFromTalePlayerLoading + 5 < CurrentTimestamp) {
				LastTimeTriedToBackFromTalePlayerLoading = CurrentTimestamp;
				TimesTriedToBackFromTalePlayerLoading = 0;
			}

			TimesTriedToBackFromTalePlayerLoading++;
			if (TimesTriedToBackFromTalePlayerLoading >= 3) {
				ForceCloseTalePlayer = true;
			}
			else {
				return;
			}
		}

		if (CurrentLevel == "mainMenu") {
			// Cookie value 1 means the parents menu was left open.
			bool IsParentsMenuOpen = FTUtilites.getCookieInt("parents_menu_open") == 1 ? true : false;
			if (Config.showParentsButton && IsParentsMenuOpen) {
				GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
				if (ScriptController != null && ScriptController.GetComponent<Controller_parentsMenu>() != null && ScriptController.GetComponent<Controller_parentsMenu>().ContainerVisible == true) {
					ScriptController.GetComponent<Controller_parentsMenu>().HideContainer();
					ScriptController.GetComponent<Controller_parentsMenu>().DisableButtons();
				}
				else {
					CloseApp();
				}
			}
			else {
				CloseApp();
			}
		}

		if (CurrentLevel == "singleTale") {
			CloseApp();
		}

		if (CurrentLevel == "characterHouse") {
			if (GamesBoardVisible) {
				GameObject.Find("GamesWrapper").GetComponent<GamesController>().CloseAll(true);
			}
			else {
				GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
				if (ScriptController != null && ScriptController.GetComponent<Controller_characterHouse>() != null) {
					ScriptController.GetComponent<Controller_characterHouse>().BackToMainMenu(false);
				}
			}
		}

		if (CurrentLevel == "talePlayer") {
			TryExitingTalePlayer(ForceCloseTalePlayer);
		}
	}

	/// <summary>
	/// Only ErrorPopup, ParentsGate and ComingSoonPopup react to back; other popups stay open.
	/// ErrorPopup goes through its own button handler instead of ClosePopup.
	/// </summary>
	private void TryClosingPopup() {
		if (CurrentlyOpenPopupName == "ErrorPopup") {
			GameObject.Find(CurrentlyOpenPopupName).GetComponent<ErrorPopup>().ButtonClicked();
		}

		if (CurrentlyOpenPopupName == "ParentsGate" || CurrentlyOpenPopupName == "ComingSoonPopup") {
			bool IsParentsMenuOpen = FTUtilites.getCookieInt("parents_menu_open") == 1 ? true : false;
			if (CurrentlyOpenPopupName == "ComingSoonPopup" && Config.showParentsButton && IsParentsMenuOpen) {
				GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
				if (ScriptController != null && ScriptController.GetComponent<Controller_parentsMenu>() != null) {
					ScriptController.GetComponent<Controller_parentsMenu>().DisableButtons();
				}
			}
			ClosePopup(null, true);
		}
	}

	/// <summary>
	/// The first call arms TriedToCloseApp for two seconds, and a second call inside that window
	/// quits. Stopping TryClosingApp first keeps a pending reset from disarming the flag between
	/// the two presses.
	/// </summary>
	public void CloseApp() {
		StopCoroutine("TryClosingApp");
		if (TriedToCloseApp) {
			TriedToCloseApp = false;
			Application.Quit();
		}
		else {
			TriedToCloseApp = true;
			StartCoroutine("TryClosingApp");
		}
	}

	private IEnumerator TryClosingApp() {
		yield return new WaitForSeconds(2);
		TriedToCloseApp = false;
	}

	/// <summary>
	/// Defaults to true when no SceneLoader exists, so backing is allowed outside scenes that have
	/// one.
	/// </summary>
	private bool CheckCurtainForBacking() {
		bool YouCanBackFromHere = true;
		GameObject SceneLoaderObject = GameObject.Find("SceneLoader");
		if (SceneLoaderObject != null && SceneLoaderObject.GetComponent<SceneLoader>() != null) {
			YouCanBackFromHere = SceneLoaderObject.GetComponent<SceneLoader>().YouCanBackFromHere;
		}
		
		return YouCanBackFromHere;
	}

	private void TryExitingTalePlayer(bool ForceClose) {
		// True only when the loader currently blocks backing, which here means the forced exit
		// after three presses.
		bool ShouldTriggerClosing = !CheckCurtainForBacking();

		GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
		if (ScriptController != null && ScriptController.GetComponent<Controller_talePlayer>() != null) {
			bool TaleControlsVisible = ScriptController.GetComponent<Controller_talePlayer>().TaleControlsVisible;
			// The first back press shows the tale controls for 5 s; a press while they are
			// visible, or a forced one, leaves the player.
			if (TaleControlsVisible || ForceClose) {
				if (Config.is_single_tale) {
					ScriptController.GetComponent<Controller_talePlayer>().goBackToSingleTaleScreen(false, ShouldTriggerClosing);
				}
				else {
					ScriptController.GetComponent<Controller_talePlayer>().goBackToTaleSelectionScreen(ShouldTriggerClosing);
				}
			}
			else {
				ScriptController.GetComponent<Controller_talePlayer>().ShowTaleControls(5f);
			}
		}
	}

	/// <summary>
	/// Free mode, the new single-tale landing, missing IAP data or VIP status all unlock every
	/// tale. For non-VIP users the VIP type decides. Type 1 locks after the played-tales limit
	/// until the waiting time since the last finished tale has passed. Type 2 locks by position
	/// once the free sessions are used up. Type 4 locks only when both limits are reached, and any
	/// other type unlocks.
	/// </summary>
	public static bool CheckTaleIsLocked(int TaleId = 0) {
		if (Config.FreeMode) {
			return false;
		}

		if (Config.UseNewSingleTaleLanding) {
			return false;
		}

		if (Config.IapsData != null) {
			if (Config.IsVip == false) {
				if (Config.AppVipType == 1) {
					if (Config.TimesTalesPlayedTo90Percent >= Config.AppNonVipTalesLimit) {
						int CurrentTimestamp = FTUtilites.unixTimestamp();
						// With LastTaleFinishedAt 1000 and NonVipWaitingTime 3600, tales stay
						// locked until the Unix time reaches 4600.
						if (CurrentTimestamp < Config.LastTaleFinishedAt + Config.NonVipWaitingTime) {
							return true;
						}
						else {
							return false;
						}
					}
					else {
						return false;
					}
				}
				else if (Config.AppVipType == 2) {
					int CurrentTimestamp = FTUtilites.unixTimestamp();
					if (Config.UserMainMenuSessions < Config.IapsData["limits"]["free_sessions"].AsInt) {
						return false;
					}

					if (Config.UserPurchasedTales.Contains(TaleId)) {
						return false;
					}

					if (Config.single_tale_id == TaleId) {
						return false;
					}

					// CurrentTaleNumber is the tale's 1-based position in tales_data. The first
					// tale is always free, and a tale id not found in the list falls through to
					// locked.
					int CurrentTaleNumber = 1;
					foreach (JSONNode TaleObject in Config.tales_data.Childs) {
						if (TaleObject["id"].AsInt == TaleId) {
							if (CurrentTaleNumber == 1) {
								return false;
							}
							
							if (Config.IapsData["limits"]["free_tales"].AsInt == 0) {
								break;
							}
							List<int> TalesList = new List<int>() { 
								1, 4, 2, 5, 3, 6, 7, 10, 8, 11, 9, 12
							};

							// The first free_tales entries of the fixed order are free; with
							// free_tales 3, positions 1, 4 and 2 are open, and position 5 is
							// locked.
							TalesList = TalesList.GetRange(0, Config.IapsData["limits"]["free_tales"].AsInt);
							string TalesString = string.Empty;
							foreach (int TaleNumberInList in TalesList) {
								TalesString = TalesString + TaleNumberInList.ToString() + ", ";
							}

							if (TalesList.Contains(CurrentTaleNumber)) {
								return false;
							}
							break;
						}
						CurrentTaleNumber++;
					}
					return true;
				}
				else if (Config.AppVipType == 4) {
					bool TalesLimitIsReached = Config.TimesTalesPlayedTo90Percent >= Config.AppNonVipTalesLimit;
					bool SessionsLimitIsReached = Config.UserMainMenuSessions >= Config.IapsData["limits"]["free_sessions"].AsInt;
					if (TalesLimitIsReached && SessionsLimitIsReached) {
						return true;
					}
				}
			}
			else {
				return false;
			}
		}
		else {
			return false;
		}

		return false;
	}

	/// <summary>
	/// Runs its body at most once per cookie store. Called with the default id 0, so under type 2
	/// it reports locked once the free sessions are used up unless 0 matches a purchased,
	/// single-tale or listed tale id. It then logs an analytics event and sends a "monetization"
	/// funnel step.
	/// </summary>
	public static void CheckAppHasBecomePaid() {
		if (CheckTaleIsLocked() && FTUtilites.getCookieInt("AppHasBecomePaid") == 0) {
			FTUtilites.setCookie("AppHasBecomePaid", 1);
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("Type", Config.AppVipType.ToString());
			FTUtilites.LogAnalyticsEvent("AppHasBecomePaid", parameters);

			Hashtable data = new Hashtable();
			data["step"] = "monetization";
			FTAjax.Get(null, data, "funnel");
		}
	}

	public static void OnNotificationReceivedAction(string NotificationType) {
		if (NotificationType == "new_tale") {
			if (CurrentLevel != "mainMenu" || TaleListInitialised == false) {
				Config.taleListPage = 1;
				Instance.GoToMainMenu();
			}
			else {
				// Scrolls back to page 1: on page 3 this is -2 pages; on page 1 it is 0, and
				// nothing scrolls.
				int PagesForward = (Config.taleListPage - 1) * (-1);
				if (PagesForward != 0) {
					GameObject.FindGameObjectWithTag("TalesList").GetComponent<TalesListBehaviour>().ScrollList(PagesForward);
				}
			}
		}
	}

	/// <summary>
	/// Leaves through the current scene's own controller; levels without a handled controller are
	/// left as they are.
	/// </summary>
	public void GoToMainMenu() {
		if (CurrentLevel == "mainMenu") return;
		if (CurrentLevel == "characterHouse") {
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().BackToMainMenu(false);
		}
		if (CurrentLevel == "talePlayer") {
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_talePlayer>().backButtonPressed();
		}
	}

	IEnumerator CheckForInternetTimeout() {
		yield return new WaitForSeconds(5f);
		CheckForInternet();
	}

	/// <summary>
	/// Checks in two stages: the device must report a connection, then fetching internet.txt from
	/// the CDN must return a node with "ok". A pending recheck is stopped first so only one timer
	/// runs, and CheckForInternetAction starts the next one, giving a poll about every 5 s.
	/// </summary>
	public void CheckForInternet() {
		StopCoroutine("CheckForInternetTimeout");
		if (FTUtilites.CheckConnectedToInternet()) {
			FTAjax.Get(
				delegate(JSONNode result) {
					bool HasInternet = result["ok"] != null;
					CheckForInternetAction(HasInternet);
				},
				null,
				string.Empty,
				false,
				delegate() {
					CheckForInternetAction(false);
				},
				Config.cdnPath + "internet.txt"
			);
		}
		else {
			CheckForInternetAction(false);
		}
	}

	public void CheckForInternetAction(bool HasInternet) {
		// Initialises the store agent once online, but only when config and IAP data are ready and
		// no store data or items have arrived yet.
		if (HasInternet == true && Config.GetHasBeenInitialized() && Config.IapsData != null && !Config.StoreDataReceived && IAPItems.Count == 0) {
			FTStore.InitAgent();
		}

		// The no-internet tooltip is flagged only on a change from online to offline, because
		// OfflineMode still holds the previous result here.
		if (!OfflineMode && !HasInternet) {
			Config.ShouldShowNoInternetTooltip = true;
		}

		OfflineMode = !HasInternet;

		if (CurrentLevel == "mainMenu" || CurrentLevel == "characterHouse") {
			GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
			// While a scene loads, its controller can be missing or still the last scene's; the
			// scene's own controller checks again when it starts.
			if(CurrentLevel == "mainMenu") {
				if (ScriptController != null && ScriptController.GetComponent<Controller_mainMenu>() != null) {
					ScriptController.GetComponent<Controller_mainMenu>().WifiButton.GetComponent<WifiButtonBehaviour>().UpdateStatus();
				}
			}
			else if (ScriptController != null && ScriptController.GetComponent<Controller_characterHouse>() != null) {
				ScriptController.GetComponent<Controller_characterHouse>().WifiButton.GetComponent<WifiButtonBehaviour>().UpdateStatus();
			}
		}

		StartCoroutine("CheckForInternetTimeout");

		if (!OfflineMode) {
			FTAjax.SendMissedRequest();
		}

		// Set after the first result, online or offline.
		HasCheckedForInternet = true;
	}

	IEnumerator CheckForUnsentRequestsTimeout() {
		yield return new WaitForSeconds(1f);
		CheckForUnsentRequests();
	}

	/// <summary>
	/// Resends missed requests every second while online; the internet check also resends whenever
	/// it reports a connection.
	/// </summary>
	public void CheckForUnsentRequests() {
		if (!OfflineMode) {
			FTAjax.SendMissedRequest();
		}
		StartCoroutine("CheckForUnsentRequestsTimeout");
	}

	/// <summary>
	/// Keeps the screen awake, and clears AutoReleaseLock so a pending auto-release finds it false
	/// and leaves the lock in place.
	/// </summary>
	public void AcquireLock() {
		AutoReleaseLock = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void ReleaseLock() {
		AutoReleaseLock = false;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
	}

	/// <summary>
	/// After ReleaseLockAfterSeconds (10 by default), the lock is released only if AutoReleaseLock
	/// has been set to true meanwhile.
	/// </summary>
	public void ReleaseLockAfterSomeTime() {
		StartCoroutine("AutoReleaseLockTimeout");
	}

	IEnumerator AutoReleaseLockTimeout() {
		yield return new WaitForSeconds(ReleaseLockAfterSeconds);
		if (AutoReleaseLock) {
			ReleaseLock();
		}
	}

	/// <summary>
	/// Both gate calls require a GameObject named "SceneLoader" in the current scene.
	/// </summary>
	public void ShowGate (Action Callback, bool Payment) {
		GameObject.Find("SceneLoader").GetComponent<SceneLoader>().ShowGate(Callback, Payment);
	}

	public void HideGate() {
		GameObject.Find("SceneLoader").GetComponent<SceneLoader>().CloseGate();
	}

	/// <summary>
	/// Carrier for SetTimeout's callback and delay in seconds.
	/// </summary>
	public class Timeout {
		public Action callback;
		public float timeout;
	}
}
