/*
 * Holds the app's runtime settings and session state as one MonoBehaviour, and drives start-up.
 * Init reads cookies, web query parameters and device traits, then sends an "init" request. The
 * reply lands in HandleInitData, which copies server settings into the fields and calls
 * DownloadAppBundle. Once the bundle arrives, the LoadDataFromBundle coroutine pulls texts, tips,
 * parrot animations and sounds out of it and advances the shared loading bar as it goes. Update
 * watches that bar to fire one-time actions at 100 percent. ResetBeforeInit clears the caches and
 * flags so that Init can run the whole sequence again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvneFen.Unity.Plugin;
using SimpleJSON;
using UnityEngine.UI;

/// <summary>
/// Several methods read their own fields through AppMaster.Config rather than this, so they act on
/// whatever instance that property returns.
/// </summary>
public class Config : MonoBehaviour {

	/// <summary>
	/// Starts from the "userId" cookie in Init, is replaced by userInfo.id from the server reply,
	/// and is written back to the cookie.
	/// </summary>
	public int userId = 0;
	/// <summary>
	/// Can be set by a positive "instance" web query value. It is then overwritten by the server's
	/// new_instance and becomes part of the app bundle file name.
	/// </summary>
	public int instanceId = 2;
	/// <summary>
	/// Read from the "forced_instance_id" cookie and sent with the init request. HandleInitData
	/// stores the server's instance in that cookie, so the next launch sends it back.
	/// </summary>
	public int ForcedInstanceId;

	public JSONNode userInfo; 
	public string email = string.Empty;
	public int receive_notifications = -1;
	public float last_rated_version = 2F;

	/// <summary>
	/// The tale list the menu shows. It may be trimmed by HideTalesForNonVipUsers or
	/// MakeTheTaleList2by2, while tales_data_full keeps the untrimmed server list for
	/// ShowNonVipHiddenTales.
	/// </summary>
	public JSONNode tales_data;
	public JSONNode tales_data_full;
	public JSONNode protips;
	public string AppName = string.Empty;
	public bool IsVip;

	/// <summary>
	/// These caches are replaced with empty dictionaries by ResetBeforeInit, so a re-init starts
	/// without stale assets.
	/// </summary>
	public Dictionary<string,Sprite> talesThumbs = new Dictionary<string,Sprite> ();
	public Dictionary<string,Sprite> ComingSoonImages = new Dictionary<string,Sprite> ();
	public Dictionary<string,AudioClip> taleTitleSounds = new Dictionary<string,AudioClip> ();
	public Dictionary<string,JSONNode> talesLipsync = new Dictionary<string,JSONNode> ();
	public Dictionary<string,RuntimeAnimatorController> ParrotAnimations = new Dictionary<string, RuntimeAnimatorController>();
	public JSONNode IapsData;
	public bool FreeMode = false;
	public bool StoreDataReceived = false;
	public bool SubscriptionSupported = true;
	public bool ParrotAnimationsReady = false;
	public int taleListPage = 1;

	//Flags
	public bool _debug = false;
	/// <summary>
	/// Set only when the web page query contains a "lipsync" key that has a value. Init then shows
	/// the lipsync tool and moves the tale list off screen.
	/// </summary>
	public bool _lipsync = false;
	public bool _videorecord = false;

	/// <summary>
	/// When _debug is false, HandleInitData overwrites both CDN paths with server values. Debug
	/// runs keep these defaults.
	/// </summary>
	public string backendUrl = "http://back.storytime.example/";
	public string domain = "storytime.example";
	public string cdnPath = "http://cdn.storytime.example/";
	public string cdnPathBundles = "http://pushcdn.storytime.example/";
	/// <summary>
	/// Forms the first part of the app bundle file name and is also sent with the init request.
	/// </summary>
	public string bundlePrefix = "rc501";
	/// <summary>
	/// Reported platform name. platform_for_bundles picks the bundle variant and differs from it on
	/// wp8, which still downloads "windows" bundles.
	/// </summary>
	public string platform = "web";
	public string platform_for_bundles = "web";
	public bool isTablet = false;
	/// <summary>
	/// HandleInitData hides VIP-exclusive tales only when this is at least 2.3.
	/// </summary>
	public float version = 2.66F;
	public bool showParentsButton = true;
	public bool ShowFeedbackButton = false;
	public bool UserHasUnseenMessages = false;

	public string app_market_id = string.Empty; 
	public string main_app_market_id_ios = string.Empty; 
	public string main_app_market_id_android = string.Empty;
	public int ram = 0;


	public bool GamesEnabled = true;
	public bool LowQuality = false;
	public bool AnimationsEnabled = true;


	public int tales_per_page = 6;
	public bool preload_single_tale_page = true;
	/// <summary>
	/// The loading bar budget is 55 for the download plus 27 for extraction. It adds 15 for tales
	/// and a final 3 in LoadDataFromBundle, for a total of 100.
	/// </summary>
	public int AppBundleDownloadPercent =  55;
	public int AppBundleExtractionPercent =  27;
	public int TalesLoadedTotalPercent = 15;
	/// <summary>
	/// Page width and tales per page change together in MakeTheTaleList2by2 (to 658 and 4).
	/// </summary>
	public int tales_page_width = 987;
	public int tales_pages_count;
	/// <summary>
	/// Number of tale buttons on the current page. It is only smaller than tales_per_page on the
	/// last page.
	/// </summary>
	public int active_page_tales_count;
	public int tale_to_play;

	public bool is_single_tale = true;
	/// <summary>
	/// -1 turns single-tale mode off in Init and stops the one-play deduction from
	/// total_tale_plays.
	/// </summary>
	public int single_tale_id = 62;
	public bool single_tale_screen_ready = false;
	public bool comes_from_single = false;
	public AssetBundle single_tale_bundle = null;
	public int single_tale_bundle_version = 0;

	public int total_tale_plays;
	public int app_bundle_version = 0;

	public bool AppBundleHasBeenLoadedAtLeastOnce = false;

	public int progress_times_app_loaded;
	public int progress_times_after_tale_loaded;
	public int progress_house_showed;

	public string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	public string SocialLinkFbPageId = "YOUR_FACEBOOK_PAGE_ID";
	public string SocialLinkTwProtocol = "twitter://user?screen_name=storytimeapp";
	public string SocialLinkFb = "https://www.facebook.com/StoryTimeApp";
	public string SocialLinkTw = "https://twitter.com/StoryTimeApp";
	public string SocialLinkGp = "https://plus.google.com/u/1/b/YOUR_GOOGLE_PLUS_ID/YOUR_GOOGLE_PLUS_ID/about";
	public string SocialLinkYt = "https://www.youtube.com/channel/YOUR_YOUTUBE_CHANNEL_ID?sub_confirmation=1";
	public string WebSiteAddress = "http://www.storytime.example/";
	public string AppLinkReview = "http://www.windowsphone.com/s?appid=YOUR_STORE_APP_ID";
	public string AppLinkMain = "http://www.windowsphone.com/s?appid=YOUR_STORE_APP_ID";
	public string PushAndroidSenderId = "YOUR_GCM_SENDER_ID";
	



	/// <summary>
	/// Null until LoadDataFromBundle parses the bundle's "texts" asset. Text() falls back to
	/// cookies and DefaultTexts while it is null.
	/// </summary>
	private JSONNode AppTexts = null;

	public float BackgroundMaxVolume = 0.15f;
	public float BackgroundFadeTimer = 1F;
	public float BackgroundFadeTimerTalking = 0.2f;

	public int TaleBundlesSlidesPerBundle = 4;

	/// <summary>
	/// Guards the one-time actions that Update runs at 100 percent. ResetBeforeInit and the return
	/// from a single tale clear it.
	/// </summary>
	private bool AppLoaded = false;

	/// <summary>
	/// Set by HandleInitData on the first server reply. Init then takes the light path that only
	/// rebuilds the scene.
	/// </summary>
	private bool hasBeenInitialized = false;

	public SceneLoader loader;
	public bool GetHasBeenInitialized()
	{
		return this.hasBeenInitialized;
	}

	public Vector3 NonTabletButtonsLocalScale = new Vector3(1.3f,1.3f,1.3f);
	public bool LoadAllTaleButtons = false;

	public JSONNode ComingSoonData;

	public string WelcomeText = string.Empty;
	public Vector3 WebViewInsets = new Vector3(180f, 140f, 100f);
	public Vector3 RatingNotifPopupPhoneScale = new Vector3(1.3f,1.3f,1.3f);

	public string RandomProtipText = string.Empty;

	/// <summary>
	/// Switches the tale list to a one-column layout of 658 by 856 cells and keeps at most the
	/// first 24 tales, 4 per page. For example, 30 tales become 24, giving ceil(24/4) = 6 pages,
	/// and the view returns to page 1.
	/// </summary>
	public void MakeTheTaleList2by2()
	{
		GameObject.Find ("LeftButton").SetActive (false);
		GameObject.Find ("RightButton").SetActive (false);
		
		GameObject.Find ("TaleListMask").GetComponent<RectTransform> ().sizeDelta = new Vector2 (658, 987);
		GameObject.Find ("TaleListMask").GetComponent<RectTransform> ().localScale = new Vector3 (0.95f, 0.95f, 0.95f);
		
		GameObject.Find ("TalesListWrapper").GetComponent<RectTransform> ().sizeDelta = new Vector2 (658, 856);
		GameObject.Find ("TalesList").GetComponent<RectTransform> ().sizeDelta = new Vector2 (658, 856);
		tales_page_width = 658;
		tales_per_page = 4;
		GameObject.Find ("TalesList").GetComponent<GridLayoutGroup> ().cellSize = new Vector2 (658, 856);
		
		GameObject.Find ("TaleListMask").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (390, 19);
		GameObject.Find ("TalesListPaging").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (390, -422);
		
		// Copies the first 24 children into a fresh object node. Reassigning tales_data leaves
		// tales_data_full untouched.
		JSONNode tales_new = JSON.Parse("{}");
		int talesAdded = 0;
		foreach(JSONNode tale in tales_data.Childs)
		{
			tales_new.Add(tale);
			talesAdded++;
			if(talesAdded >= 24)
			{
				break;
			}
		}
		tales_data = tales_new;
		tales_pages_count = Mathf.CeilToInt((float)tales_data.Count / (float)tales_per_page);
		taleListPage = 1;
		
		active_page_tales_count = tales_per_page;
		
	}
	

	/// <summary>
	/// Keeps all but the last ten tales. With 30 tales, count1 reaches 20 after the twentieth Add
	/// and the loop breaks, so tales 21 to 30 are dropped. Page counts are not recomputed here;
	/// HandleInitData does that right after calling this.
	/// </summary>
	public void HideTalesForNonVipUsers()
	{
		JSONNode tales_new = JSON.Parse("{}");
		int count1 = 0;
		foreach(JSONNode tale in tales_data.Childs)
		{
			count1++;
			tales_new.Add(tale);
			if(count1 >= tales_data.Count - 10)
			{
				break;
			}
		}
		tales_data = tales_new;
	}

	/// <summary>
	/// Restores the full list and recomputes paging. For example, 25 tales at 6 per page give 5
	/// pages; a saved page of 7 is clamped to 5, and that page holds 25 % 6 = 1 tale. An exact
	/// multiple such as 24 gives 0, which is turned into a full page of 6.
	/// </summary>
	public void ShowNonVipHiddenTales()
	{
		tales_data  = tales_data_full;
		tales_pages_count = Mathf.CeilToInt((float)tales_data.Count / (float)tales_per_page);
		taleListPage = Mathf.Min(taleListPage, tales_pages_count);
		active_page_tales_count = (taleListPage == tales_pages_count)?tales_data.Count % tales_per_page:tales_per_page;
		active_page_tales_count = (active_page_tales_count == 0)?tales_per_page:active_page_tales_count;
		if(AppMaster.CurrentLevel == "mainMenu")
			MainMenu.generateTalesButtons();
	}


	/// <summary>
	/// Undoes the state built by Init, HandleInitData and LoadDataFromBundle so that Init can run
	/// again. Coroutines stop first so that a half-finished LoadDataFromBundle does not keep adding
	/// into the dictionaries being replaced.
	/// </summary>
	public void ResetBeforeInit()
	{
		StopAllCoroutines ();
		AppMaster.Config.loader.percentLoaded = 0;

		AppLoaded = false;
		ShouldOpenAt100PercentIsSet = false;
		hasBeenInitialized = false;
		// Fresh dictionaries are needed because LoadDataFromBundle uses Add, which throws on a key
		// that is already present.
		this.ParrotAnimations = new Dictionary<string, RuntimeAnimatorController> ();
		this.ParrotAnimationsReady = false;
		this.LanguageIcons = new Dictionary<string, Sprite> ();
		AppMaster.Parrot.sounds = new Dictionary<string, AudioClip> ();
		AppMaster.Parrot.Config = null;
		this.talesThumbs = new Dictionary<string, Sprite> ();
		this.taleTitleSounds = new Dictionary<string, AudioClip> ();
		this.talesLipsync = new Dictionary<string, JSONNode> ();

		// Runs before tales_data is replaced. It blanks each known tale's stored response and
		// zeroes its stored bundle version and count, so each tale is fetched again.
		foreach (JSONNode c_tale in AppMaster.Config.tales_data.Childs) 
		{
			FTUtilites.setCookie("tale_raw_responce_data_" + c_tale["id"].Value, string.Empty);
			FTUtilites.setCookie("tale_raw_responce_data_" + c_tale["id"].Value, string.Empty);
			FTUtilites.setCookie("tale_has_responce_data_" + c_tale["id"].Value, 0);
			FTUtilites.setCookie("tale_bundle_version_" + c_tale["id"].Value, 0);
			FTUtilites.setCookie("tale_bundles_count_" + c_tale["id"].Value, 0);
		}

		// Also stops any downloads in progress and empties Unity's bundle cache, which forces the
		// app bundle to download again.
		AppMaster.FTBundle.StopAllCoroutines ();
		Caching.CleanCache ();
		Resources.UnloadUnusedAssets ();
		GC.Collect ();
	}

	/// <summary>
	/// The first run, or a run with ForceInitDueToError, does the full start-up and ends in an
	/// async "init" request. Later runs only find the scene loader and rebuild the current screen.
	/// </summary>
	public void Init(bool ForceInitDueToError = false)
	{
		if(!hasBeenInitialized || ForceInitDueToError)
		{
			Debug.Log("Init with !hasBeenInitialized");
			AppMaster.Instance.CheckForInternet();

			// The previous mode is compared with the new one. If single-tale mode was on and has
			// now ended (its cookie says it is over), the main menu loads instead and nothing else
			// runs.
			bool shouldLoadSingle = this.is_single_tale;
			this.is_single_tale = (this.single_tale_id != -1 && FTUtilites.getCookieInt("singleTaleOver") != 1)?true:false;
			if(shouldLoadSingle && !this.is_single_tale)
			{
				Application.LoadLevel("mainMenu");
				return;
			}

			ram = SystemInfo.systemMemorySize;
			Screen.autorotateToLandscapeLeft = true;
			Screen.autorotateToLandscapeRight = true;
			Screen.autorotateToPortrait = false;
			Screen.autorotateToPortraitUpsideDown = false;
			Screen.orientation = ScreenOrientation.AutoRotation;

			this.RandomProtipText = FTUtilites.getCookieString("RandomProtip");
			
			var SceneLoader = GameObject.Find("SceneLoader");
			// Throws if no object named "SceneLoader" is in the scene. Every later loading-bar
			// call depends on this reference.
			loader = SceneLoader.GetComponent<SceneLoader>();
			loader.enableLoadingBar();
			
			Debug.Log("Init 0");
			loader.updateLoadingBar(0);

			this.userId = FTUtilites.getCookieInt("userId");
			// A positive value here takes precedence over the user id read from the cookie.
			if(this.iDeviceRecognized > 0)
			{
				this.userId = this.iDeviceRecognized;
			}

			this.email = FTUtilites.getCookieString("email");
			this.taleListPage = FTUtilites.getCookieInt("taleListPage");
			// The cookie reads 0 when it was never saved, so the first page is used.
			this.taleListPage = this.taleListPage==0?1:this.taleListPage;

			this.progress_times_app_loaded = FTUtilites.getCookieInt("progress_times_app_loaded");
			this.progress_times_after_tale_loaded = FTUtilites.getCookieInt("progress_times_after_tale_loaded");
			this.progress_house_showed = FTUtilites.getCookieInt("progress_house_showed");

			this.AppBundleHasBeenLoadedAtLeastOnce = (FTUtilites.getCookieInt("AppBundleHasBeenLoadedAtLeastOnce") == 1);

			this.TalePlayerTooltipsShown = (FTUtilites.getCookieInt("TutorialPlayback") == 1) ? true : false; 

			
			if(Application.isWebPlayer)
			{
				// Splits the page's source URL on '?' and '&' and then each part on '='. For
				// example, "...?instance=5&lipsync=1" sets instanceId to 5 and turns on lipsync. A
				// bare "lipsync" has no '=' and is ignored.
				string PageGet = Application.srcValue;
				
				char[] delimiters = new char[] { '?', '&'};
				
				string[] PageGetKeyVals = PageGet.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
				
				char[] kvDelimiters = new char[] { '='};
				
				for(int i = 0; i < PageGetKeyVals.Length; i++)
				{
					
					string[] kv = PageGetKeyVals[i].Split(kvDelimiters);
					if(kv.Length >= 2)
					{
						string cKey = WWW.UnEscapeURL(kv[0]);
						string cValue = WWW.UnEscapeURL(kv[1]);
						if(cKey == "instance")
						{
							int ci = 0;
							bool success = Int32.TryParse(cValue, out ci);
							if(success)
							{
								// Non-numeric, zero or negative instance values leave the default
								// in place.
								if(ci > 0)
								{
									this.instanceId = ci;
								}
							}
						}
						if(cKey == "lipsync"){
							_lipsync = true;
						}
					}
				}
			}
			if(_lipsync)
			{
				LoadAllTaleButtons = true;
				GameObject LipsyncButton = Instantiate (AppMaster.Instance.LipsyncPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				LipsyncButton.transform.SetParent(GameObject.FindGameObjectWithTag("SceneCanvas").gameObject.transform);
				LipsyncButton.SetActive(true);
				LipsyncButton.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				LipsyncButton.name = "Lipsync";
				
				GameObject.Find ("TaleListMask").GetComponent<Transform> ().localPosition = new Vector3 (3000f, 3000f, 3000f);
				GameObject.Find ("ParentsButton").GetComponent<Transform> ().localPosition = new Vector3 (3000f, 3000f, 3000f);
			}

			if(Application.platform == RuntimePlatform.Android)
			{
				if(this.platform == "web")
				{
					this.platform = "android";
				}
				platform_for_bundles = "android";
				DisplayMetricsAndroid();
				// Screen diagonal in inches from pixel size over density. For example, 1080 by
				// 1920 at 480 dpi gives sqrt(2.25² + 4²) ≈ 4.59, which is not a tablet; more than
				// 5 counts as a tablet.
				float diagonalInches = Mathf.Sqrt (Mathf.Pow (((float)WidthPixels / DensityDPI), 2) + (Mathf.Pow (((float)HeightPixels / DensityDPI), 2)));
				if(diagonalInches > 5)
					isTablet = true;
			}
			else if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				this.platform = "ios";
				platform_for_bundles = "ios";
				if(SystemInfo.deviceModel.ToLower().Contains("ipad"))
				{
					isTablet = true;
				}
			}
			else if(Application.platform == RuntimePlatform.WSAPlayerARM)
			{
				this.platform = "wp8";
				platform_for_bundles = "windows";
			}
			else if(Application.platform == RuntimePlatform.WSAPlayerX86)
			{
				this.platform = "windows";
				platform_for_bundles = "windows";
				isTablet = true;
			}
			else
			{
				isTablet = true;
			}
			// RAM is in megabytes. For example, an Android device with 1200 MB gets low quality,
			// because 1200 < 1400, yet keeps games (over 900) and animations (over 1000).
			if(platform == "ios" && ram < 700)
			{
				GamesEnabled = false;
				LowQuality = true;
				AnimationsEnabled = false;
			}
			else if(platform == "android" || platform == "amazon-fireos")
			{
				LowQuality = (ram < 1400)?true:false;
				GamesEnabled = (ram > 900)?true:false;
				AnimationsEnabled = (ram > 1000)?true:false;
			}
			else if(platform == "wp8" && ram < 700)
			{
				GamesEnabled = false;
				LowQuality = true;
				AnimationsEnabled = false;
			}
			else if(platform == "windows" && ram < 1000)
			{
				GamesEnabled = true;
				LowQuality = false;
				AnimationsEnabled = true;
			}

			string InternetType = "None";
			if(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
			{
				InternetType = "Cellular";
			}
			else if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
			{
				InternetType = "Wifi";
			}
			// LowQuality, already decided above, is reported as the device speed. The event name
			// adds "SingleTale", "MainApp" or "MainAppFirstTime".
			Dictionary<string, string> DeviceSpeed = new Dictionary<string, string>{ { "DeviceSpeed", ((LowQuality)?"Slow":"Fast") }, { "InternetType", InternetType } };
			FTUtilites.LogAnalyticsEvent("AppStart" + ((this.is_single_tale == true)?"SingleTale":((AppBundleHasBeenLoadedAtLeastOnce)?"MainApp":"MainAppFirstTime")), DeviceSpeed);

			if(this.email == String.Empty && this.platform == "android")
			{
				var accounts = AndroidAccountReader.getAccountEmails();
				// The first account fills an empty email; after that, only accounts of type
				// com.google replace it. The result is the last such account, or the first account
				// if none has that type.
				foreach (Account account in accounts) 
				{  
					if(account.getType() == "com.google" || this.email == String.Empty)
					{
						this.email = account.getEmail();
					} 
				}
			}

			this.ForcedInstanceId = FTUtilites.getCookieInt("forced_instance_id");
			Hashtable InitPostParams = new Hashtable();
			InitPostParams["bundlePrefix"] = this.bundlePrefix;
			InitPostParams["request[id]"] = this.userId;
			InitPostParams["request[email]"] = this.email;
			InitPostParams["ram"] = this.ram.ToString();
			InitPostParams["resolution"] = (Screen.currentResolution.width).ToString() + "x" + (Screen.currentResolution.height).ToString();
			InitPostParams["forced_instance_id"] = this.ForcedInstanceId;
			if(!this.AppBundleHasBeenLoadedAtLeastOnce)
			{
				// Sent only until the app bundle has loaded once. HandleInitData shows the welcome
				// text under the same condition.
				InitPostParams["welcome"] = 1;
			}
			if(AppMaster.Config.is_single_tale)
			{
				InitPostParams["id"] = AppMaster.Config.single_tale_id;
			}
			// The reply is handled asynchronously by HandleInitData, so fields set there are not
			// ready when Init returns.
			AppMaster.FTAjax.Get (AppMaster.Config.HandleInitData, InitPostParams, "init", true);

			if(platform == "ios")
			{
				FTUtilites.CheckForIOSNotificationColdStart();
			}
			// Background clips load from Resources right away, so music can start before the
			// bundle is ready.
			LoadBackgroundSoundsAndPlay();
		}
		else
		{
			Debug.Log("Init with hasBeenInitialized");
			var SceneLoader = GameObject.Find("SceneLoader");
			loader = SceneLoader.GetComponent<SceneLoader>();

			if(AppMaster.Config.is_single_tale)
			{
				GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_singleTale>().Init();
			}
			else
			{
				if(this.comes_from_single)
				{
					loader.enableLoadingBar();
					
					Debug.Log("Init If else");
					// Coming back from a single tale, the bar restarts at 100 − 15 = 85 and the
					// one-time 100-percent actions are re-armed.
					loader.updateLoadingBar(100 - this.TalesLoadedTotalPercent);
					AppLoaded = false;
					ShouldOpenAt100PercentIsSet = false;
				}
				MainMenu.generateTalesButtons ();
			}

			// When returning from a single tale the curtain is not opened here; Update's
			// 100-percent callback handles the reveal.
			if (this.comes_from_single)
				return;
			loader.openCurtain ();
		}
	}

	/// <summary>
	/// Applies the server's init reply. It copies settings and user info, trims and pages the tale
	/// list, merges play counts, saves cookies, and then starts DownloadAppBundle. That call stays
	/// last because the bundle URL needs the instance, CDN path and bundle version set here.
	/// </summary>
	public void HandleInitData(JSONNode data)
	{
		Debug.Log("HandleInitData -> hasBeenInitialized");
		this.hasBeenInitialized = true;

		bool TrueBool = true;

		if(!this._debug)
		{
			this.cdnPath = (string)data["cdn_path"];
			this.cdnPathBundles = (string)data["cdn_path_bundles"];
		}

		this.AppName = (string)data["appname"];

		this.userId = data["userInfo"]["id"].AsInt;
		this.userInfo = data["userInfo"];
		this.instanceId = data["new_instance"].AsInt;
		// Stored so the next Init sends this instance as forced_instance_id.
		FTUtilites.setCookie("forced_instance_id", this.instanceId);
		this.IsVip = data["is_vip"].AsBool;
		this.ShowFeedbackButton = (data["show_feedback_button"] != null && data["show_feedback_button"].AsBool == TrueBool)?true:false;
		this.UserHasUnseenMessages = (data["user_has_unseen_messages"] != null && data["user_has_unseen_messages"].AsBool == TrueBool)?true:false;

		this.ShowCustomFeedbackButton = (data["show_custom_feedback_button"] != null && data["show_custom_feedback_button"].AsBool == TrueBool)?true:false;
		this.CustomFeedbackButtonText = (data["custom_feedback_button_text"] != null)?data["custom_feedback_button_text"].Value:string.Empty;
		this.CustomFeedbackButtonUrl = (data["custom_feedback_button_url"] != null)?data["custom_feedback_button_url"].Value:string.Empty;
		if(data["social"] != null && data["social"].Count > 0)
		{
			SocialButtonsConfig = data["social"];
		}

		this.KidozActive = data["kidoz"].AsInt == 1;
		this.HasCheckedForKidoz = true;

		this.ShowColoringPaymentBonus = (data["app_has_coloring_bonus"] != null && data["app_has_coloring_bonus"].AsBool == TrueBool)?true:false;
		this.ShowUnlock10Tales = (data["app_has_vip_exclusive_tales"] != null && data["app_has_vip_exclusive_tales"].AsBool == TrueBool)?true:false;
		
		/* Setting coming soon data and if the Button that shows them should be visible or not */
		ComingSoonData = data["carousel_data"];
		// Hides the coming-soon button when the carousel data has no entries.
		ComingSoonButtonIsVisible = (ComingSoonData.Count > 0)?true:false;
		
		this.SubscriptionGateIsOn = (data["purchase_parent_gate"] != null && data["purchase_parent_gate"].AsBool == TrueBool)?true:false;
		this.ShowSubscriptionPopupVATNotification = (data["show_vat_notification"] != null && data["show_vat_notification"].AsBool == TrueBool)?true:false;

		/* Single tale landing changes */
		this.ShowPlusOneButton = (data["show_plusone_button"] != null && data["show_plusone_button"].AsBool == TrueBool)?true:false;
		this.ShowMenuRatingPopup = (data["show_rating_in_menu"] != null && data["show_rating_in_menu"].AsBool == TrueBool)?true:false;
		this.SingleTaleTitleData = data["single_tale_title_data"];
		// The promo landing needs single-tale mode to be possible (id not -1), the server promo
		// flag, and a single tale that is not yet marked over.
		if(this.single_tale_id != -1 && data["single_tale_promo"] != null && data["single_tale_promo"].AsBool == true && FTUtilites.getCookieInt("singleTaleOver") != 1)
		{
			this.UseNewSingleTaleLanding = true;
			LoadAllTaleButtons = true;
		}

		if(data["languages"] != null && data["languages"].Count > 0)
		{
			this.LanguagesConfig = data["languages"];
		}

		AppMaster.TaleListIsRandomized = (data["tale_list_is_randomized"] == null) ? false : data["tale_list_is_randomized"].AsBool;


		if(!this.AppBundleHasBeenLoadedAtLeastOnce)
		{
			this.WelcomeText = (string)data["welcome_text"];
			// Shown only on a launch before the bundle has ever loaded; uses the loader found in
			// Init.
			loader.ShowWelcomeMessage();
		}

		if(_lipsync)
		{
			int lipsyncId = FTUtilites.getCookieInt("LipsyncInstance");
			if(lipsyncId > 0)
			{
				this.instanceId = lipsyncId;
			}
			// A positive "LipsyncInstance" cookie overrides the server instance. The lipsync
			// object must already exist, which Init ensures when _lipsync is set.
			GameObject.Find ("Lipsync").GetComponent<Lipsync> ().SetInstance (this.instanceId.ToString ());
		}

		// SimpleJSON gives a JSON null as a node whose Value is "null", so both checks are needed.
		// Store setup runs only when purchase data is present.
		if(data["iaps"] != null && data["iaps"].Value != "null")
		{
			this.IapsData = data["iaps"];
			this.AppVipType = this.IapsData["type"].AsInt;
			this.NonVipWaitingTime = this.IapsData["limits"]["waiting"].AsInt;
			this.AppNonVipTalesLimit = this.IapsData["limits"]["free_tales"].AsInt;

			AppMaster.Instance.InitIAP();

			AppMaster.FTStore.InitAgent();
		}

		if(data["user_purchased_tales"] != null && data["user_purchased_tales"].Value != "null")
		{
			foreach(JSONNode tale_id in data["user_purchased_tales"].Childs)
			{
				UserPurchasedTales.Add(tale_id.AsInt);
			}
		}

		if(data["user_currency_left"] != null && data["user_currency_left"].Value != "null")
		{
			this.UserCurrency = data["user_currency_left"].AsInt;
		}

		this.UserMainMenuSessions = (data["user_menu_sessions"] != null)?data["user_menu_sessions"].AsInt:0;

		/**
		 * userInfo
		 */
		this.email = (string)data["userInfo"]["email"];
		this.receive_notifications = data["userInfo"]["receive_notifications"].AsInt;
		this.last_rated_version = data["userInfo"]["last_rated_version"].AsFloat;
		/**
		 * Other, post-init stuff
		 */
		this.tales_data  = this.tales_data_full = data["tales"];

		if(!this.IsVip && this.ShowUnlock10Tales && version >= 2.3F)
		{
			HideTalesForNonVipUsers();
		}

		// One extra slot is counted when KidozActive is set. For example, 25 tales at 6 per page
		// give ceil(26/6) = 5 pages.
		int TotalTableItems = (this.KidozActive == true)?1:0;
		this.tales_pages_count = Mathf.CeilToInt(((float)tales_data.Count + TotalTableItems) / this.tales_per_page);

		#region Last main menu page
		Debug.Log ("tales_pages_count");
		Debug.Log (this.tales_pages_count);
		
		// Clamps the saved page to the new page count. The last page then holds count % per_page
		// tales, with 0 meaning a full page; the extra slot is not counted here.
		this.taleListPage = Mathf.Min(this.taleListPage, this.tales_pages_count);
		this.active_page_tales_count = (this.taleListPage == this.tales_pages_count)?this.tales_data.Count % this.tales_per_page:this.tales_per_page;
		this.active_page_tales_count = (this.active_page_tales_count == 0)?this.tales_per_page:this.active_page_tales_count;
		#endregion
		
		this.app_bundle_version = data["bundle_created"].AsInt;
		this.total_tale_plays = data["total_tale_plays"].AsInt;
		int local_total_tale_plays = FTUtilites.getCookieInt("total_tale_plays");
		// Uses the larger of the server and local counts, minus one when a single tale id is set.
		// For example, server 10 and cookie 12 give 12, then 11.
		this.total_tale_plays = Mathf.Max(this.total_tale_plays, local_total_tale_plays);
		this.total_tale_plays = (this.single_tale_id == -1)?this.total_tale_plays:this.total_tale_plays - 1;
		this.TimesTalesPlayedTo90Percent = total_tale_plays;

		LastTaleFinishedAt = FTUtilites.getCookieInt("LastTaleFinishedAt");

		// my_items arrives as a JSON string that needs a second parse. Ids already in MyItems are
		// skipped, so repeated inits add no duplicates.
		if(data["my_items"].Value != string.Empty)
		{
			foreach(JSONNode c_item in JSON.Parse(data["my_items"].Value).Childs)
			{
				if(!MyItems.Contains(c_item.AsInt))
					MyItems.Add(c_item.AsInt);
			}
		}
		
		/**
		 * Cookies
		 */
		FTUtilites.setCookie("userId", this.userId);
		FTUtilites.setCookie("email", this.email);
		FTUtilites.setCookie("total_tale_plays", this.total_tale_plays);
		
		if(AppMaster.Config.is_single_tale)
		{
			this.single_tale_bundle_version = data["single_tale_bundle_version"].AsInt;
			AppMaster.SingleTaleGamesData = data;
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_singleTale>().Init();
		}

		FTUtilites.LogAnalyticsEvent("UserLogin");
		string[] notifIds  = {this.PushAndroidSenderId};
		if(this.platform == "android") {
			NativeGCM.Instance().Init(notifIds);
			NativeGCM.Instance().RegisterDevice();
		}	

		DownloadAppBundle();
	}

	/// <summary>
	/// Writes the three progress counters to the same cookies that Init reads them from.
	/// </summary>
	public void SaveUserProgress()
	{
		FTUtilites.setCookie("progress_times_app_loaded", this.progress_times_app_loaded);
		FTUtilites.setCookie("progress_times_after_tale_loaded", this.progress_times_after_tale_loaded);
		FTUtilites.setCookie("progress_house_showed", this.progress_house_showed);
	}

	/// <summary>
	/// Last-resort texts for the error and no-internet popups, which can appear before the bundle's
	/// texts are loaded.
	/// </summary>
	public Dictionary<string,string> DefaultTexts = new Dictionary<string,string>
	{
		{ "no_internet_popup_title", "No internet connection" },
		{ "no_internet_popup_subtitle", "You need internet connection to use this app. Please connect to the internet and try again." },
		{ "no_internet_popup_button_ok", "OK" },
		{ "error_popup_title", "Something went wrong" },
		{ "error_popup_subtitle", "Please, close this window and try again or write us for help." },
		{ "error_popup_button_ok", "OK" }
	};
	/// <summary>
	/// Looks up a display text and fills in placeholders; returns an empty string when nothing is
	/// found. Before the bundle loads, only error and no-internet keys are looked up in cookies,
	/// then DefaultTexts. Afterwards only AppTexts is used. "{app_name}" becomes AppName and "{0}",
	/// "{1}" take parameters in order, so "Page {0} of {1}" with ["2","5"] gives "Page 2 of 5".
	/// </summary>
	public string Text(string key, System.Collections.Generic.List<string> parameters = null)
	{
		string result = string.Empty;

		if(AppTexts == null)
		{
			Debug.LogWarning ("App texts aren't loaded yet. Please call the script after the Config has been initialized.");

			if(key.Contains("error_popup") || key.Contains("no_internet_popup"))
			{
				string stored_text = FTUtilites.getCookieString ("text_" + key);
				if(!String.IsNullOrEmpty(stored_text))
				{
					Debug.LogWarning ("Using stored in cookie value for text with key " + key + ".");
					result = stored_text;
				}
			}

			if(DefaultTexts.ContainsKey(key) && String.IsNullOrEmpty(result))
			{
				Debug.LogWarning ("Using default text value for text with key " + key + ".");
				result = DefaultTexts[key];
			}
		}
		else
		{
			if(AppTexts[key] == null)
			{
				Debug.LogWarning("There is no Application text with key " + key + ".");
			}
			else
			{
				result = AppTexts[key].Value;
			}
		}

		if(!String.IsNullOrEmpty(result))
		{
			result = result.Replace ("{app_name}", this.AppName);
			
			if(parameters != null)
			{
				int param_key = 0;
				foreach(string parameter in parameters)
				{
					result = result.Replace("{" + param_key.ToString() + "}", parameter);
					param_key++;
				}
			}
		}

		return result;
	}

	private string BundleUrl;

	public int NonVipWaitingTime;
	public int AppVipType;

	public int AppNonVipTalesLimit;
	public int LastTaleFinishedAt;

	public int TimesTalesPlayedTo90Percent = 0;

	private bool AllAppBundlesAreCached = false;

	public bool TalePlayerTooltipsShown = false;

	public JSONNode SocialButtonsConfig;

	/// <summary>
	/// Builds the app bundle URL from the bundle CDN path, prefix, bundle platform and instance id.
	/// It asks FTBundle which bundles are cached, then downloads against app_bundle_version so that
	/// a version change fetches a new copy.
	/// </summary>
	public void DownloadAppBundle()
	{
		LastBundleLoadingPercent = 0;
		BundleUrl = AppMaster.Config.cdnPathBundles + "appAssets/bundles/" + bundlePrefix + "_" + AppMaster.Config.platform_for_bundles + "_app_" + AppMaster.Config.instanceId + "_2048_final.Bundle";

		Dictionary<string, int> bundlesToCheck = new Dictionary<string, int> ();
		bundlesToCheck.Add (BundleUrl, AppMaster.Config.app_bundle_version);
		AppMaster.FTBundle.CheckBundlesAreCached (bundlesToCheck, delegate(Dictionary<string, bool> bundlesCached) {
			AllAppBundlesAreCached = true;
			foreach(bool IsCached in bundlesCached.Values)
			{
				if(!IsCached)
				{
					AllAppBundlesAreCached = false;
					break;
				}
			}
			// wp8 always counts as cached, whatever the check returned.
			if(platform == "wp8")
			{
				AllAppBundlesAreCached = true;
			}
			Dictionary<string, Action> events = new Dictionary<string, Action> {
				{ "AfterCacheCheck", delegate {
					BundleIsLoading = true;
				} },
				{ "BundleIsCached", delegate {
					BundleIsCached = true;
					BundleIsLoading = false;
				} },
				{ "BundleIsNotCached", delegate {
					FTUtilites.LogAnalyticsEvent("AppBundleDownload");
				} }
			};
			AppMaster.FTBundle.Download(BundleUrl, AppMaster.Config.app_bundle_version, "DownloadAppBundle", delegate(AssetBundle bundle) {
				// Started by method name, so renaming LoadDataFromBundle silently breaks this
				// call. The menu buttons are built right away, while the coroutine is still
				// loading.
				StartCoroutine("LoadDataFromBundle", bundle);
				if(!AppMaster.Config.is_single_tale)
				{
					MainMenu.generateTalesButtons();
				}
			}, events, OnDownloadUpdate);
		});
	}

	private bool BundleIsLoading = false;
	private bool BundleIsCached = true;
	private float LastBundleLoadingPercent = 0;

	/// <summary>
	/// Turns download progress from 0 to 1 into bar percent and adds only the change since the last
	/// call. For example, 0.2 then 0.5 of 55 adds 11 and then 16.5. DownloadAppBundle resets the
	/// running total to 0.
	/// </summary>
	public void OnDownloadUpdate(float Progress)
	{
		if(BundleIsLoading)
		{
			float loadingBarPercent = Progress * AppBundleDownloadPercent;
			loader.addPercentToLoadingBar(loadingBarPercent - LastBundleLoadingPercent);
			LastBundleLoadingPercent = loadingBarPercent;
		}
	}

	/// <summary>
	/// Defaults to an empty array, so the flag-icon loop does nothing when the server sends no
	/// languages.
	/// </summary>
	public JSONNode LanguagesConfig = new JSONArray();

	public Dictionary<string, Sprite> LanguageIcons = new Dictionary<string, Sprite>();


	/// <summary>
	/// Pulls data out of the downloaded bundle in a fixed order: language icons, texts, tips,
	/// parrot config, then animations and sounds. The parrot sounds depend on the parrot config
	/// loaded before them. The extraction share (27) is split evenly over the primary animations
	/// and start-up sounds.
	/// </summary>
	private IEnumerator LoadDataFromBundle(AssetBundle bundle)
	{
		foreach(JSONNode Language in this.LanguagesConfig.Childs)
		{
			Texture2D newTexture = Resources.Load<Texture2D>("Flags/" + Language["icon"].Value);
			// Cuts a 64 by 64 sprite from the flag texture, so each flag texture must be at least
			// that size. A repeated icon name would make Add throw.
			Sprite sprite = Sprite.Create(newTexture, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100);
			LanguageIcons.Add(Language["icon"].Value, sprite);
		}

		AssetBundleRequest request = bundle.LoadAssetAsync("texts", typeof(TextAsset));
		yield return request;
		
		AppTexts = JSON.Parse((request.asset as TextAsset).text);

		// Error and no-internet texts are copied to cookies so Text() can use them on a later
		// launch, before the bundle loads.
		foreach(string key in AppTexts.Keys) {
			if(key.Contains("error_popup") || key.Contains("no_internet_popup"))
			{
				FTUtilites.setCookie ("text_" + key, AppTexts[key].Value);
			}
		}
		
		request = bundle.LoadAssetAsync("protips_new", typeof(TextAsset));
		yield return request;
		protips = JSON.Parse((request.asset as TextAsset).text);

		List<string> tmp_protips = new List<string> ();
		// Tips are grouped per tale two levels deep and flattened into one list. Random.Range with
		// ints excludes the upper bound, so the list must not be empty. The pick is saved for the
		// next Init to show early.
		foreach (JSONNode taleProtips in protips.Childs) {
			foreach (JSONNode protip in taleProtips.Childs) {
				tmp_protips.Add(protip.Value);
			}
		}
		RandomProtipText = tmp_protips [UnityEngine.Random.Range (0, tmp_protips.Count)];
		FTUtilites.setCookie ("RandomProtip", RandomProtipText);

		request = bundle.LoadAssetAsync("parrot", typeof(TextAsset));
		yield return request;
		AppMaster.Parrot.Config = JSON.Parse((request.asset as TextAsset).text);
		
		Dictionary<string,string> audioFilesToLoad = new Dictionary<string,string>();

		int soundsNeededForMainMenu = 0;

		List<string> ParrotAnimationsListPrimary = new List<string>();

		// Without animations, only the slow parrot controller is loaded.
		if(AnimationsEnabled == false)
		{
			ParrotAnimationsListPrimary.Add("Parrot_slow");
		}
		else
		{
			ParrotAnimationsListPrimary.Add("Parrot_waving");
			ParrotAnimationsListPrimary.Add("Parrot_wavingStart");
			ParrotAnimationsListPrimary.Add("Parrot_disappearing");
			ParrotAnimationsListPrimary.Add("Parrot_lookArround");
			ParrotAnimationsListPrimary.Add("Parrot_wingsPicking");
			ParrotAnimationsListPrimary.Add("Parrot_scratching");
			ParrotAnimationsListPrimary.Add("Parrot_yawning");
		}
		soundsNeededForMainMenu += ParrotAnimationsListPrimary.Count;
		// Every key except "items" is a sound group whose entries map to "group_entry" names.
		// Embedded sounds come from Resources; main_start or single_start sounds come from the
		// bundle. Each of them counts toward the extraction share.
		foreach(string SoundKey in AppMaster.Parrot.Config.Keys)
		{
			if(SoundKey != "items")
			{
				foreach(string SubSoundKey in AppMaster.Parrot.Config[SoundKey].Keys)
				{
					if(AppMaster.Parrot.Config[SoundKey][SubSoundKey]["embedded"].AsBool == true)
					{
						audioFilesToLoad.Add(SoundKey + "_" + SubSoundKey, "resources");
						soundsNeededForMainMenu += 1;
					}
					else if(AppMaster.Parrot.Config[SoundKey][SubSoundKey]["main_start"].AsBool == true || AppMaster.Parrot.Config[SoundKey][SubSoundKey]["single_start"].AsBool == true)
					{
						audioFilesToLoad.Add(SoundKey + "_" + SubSoundKey, "bundle");
						soundsNeededForMainMenu += 1;
					}
				}
			}
		}

		int filesLoaded = 0;

		foreach(string animName in ParrotAnimationsListPrimary)
		{
			ParrotAnimations.Add(animName, Resources.Load("Parrot/" + animName) as RuntimeAnimatorController);
			// For example, 7 animations plus 13 sounds give 20 items, so each adds 27/20 = 1.35
			// percent and all of them add up to 27.
			float loadingBarPercent = (1.0F/(float)soundsNeededForMainMenu) * AppBundleExtractionPercent;
			AppMaster.Config.loader.addPercentToLoadingBar(loadingBarPercent);
			filesLoaded++;
		}
		ParrotAnimationsReady = true;

		AudioClip result = null;
		// Registered under "dummy_1" before the other sounds are loaded.
		result = Resources.Load<AudioClip>("Sounds/dummy");
		AppMaster.Parrot.sounds.Add("dummy_1", result);
		foreach(string file in audioFilesToLoad.Keys)
		{
			
			if(audioFilesToLoad[file] == "bundle")
			{
				request = bundle.LoadAssetAsync(file, typeof(AudioClip));
				yield return request;
				result = (request.asset as AudioClip);
			}
			else if(audioFilesToLoad[file] == "resources" && !file.Contains("background"))
			{
				result = Resources.Load <AudioClip>("Sounds/" + file);
			}
			// A clip missing from the bundle is left out, so the dummy sound plays for it.
			if(!file.Contains("background") && result != null)
			{
				AppMaster.Parrot.sounds.Add(file, result);
			}

			float loadingBarPercent = (1.0F/(float)soundsNeededForMainMenu) * AppBundleExtractionPercent;
			AppMaster.Config.loader.addPercentToLoadingBar(loadingBarPercent);
			filesLoaded++;
		}
		// Once the primary sounds are done, download progress no longer moves the bar.
		BundleIsLoading = false;
		Debug.Log("Sounds downloaded");
		audioFilesToLoad = new Dictionary<string,string>();
		// Second pass: sounds with no start or embedded flag, plus tap and unlock sounds for each
		// item, are loaded from the bundle without touching the bar. Missing clips are left out.
		foreach(string SoundKey in AppMaster.Parrot.Config.Keys)
		{
			if(SoundKey != "items")
			{
				foreach(string SubSoundKey in AppMaster.Parrot.Config[SoundKey].Keys)
				{
					if(AppMaster.Parrot.Config[SoundKey][SubSoundKey]["main_start"].AsBool == false && AppMaster.Parrot.Config[SoundKey][SubSoundKey]["single_start"].AsBool == false && AppMaster.Parrot.Config[SoundKey][SubSoundKey]["embedded"].AsBool == false)
					{
						audioFilesToLoad.Add(SoundKey + "_" + SubSoundKey, "");
						soundsNeededForMainMenu += 1;
					}
				}
			}
			else
			{
				foreach(string itemName in AppMaster.Parrot.Config[SoundKey].Keys)
				{
					audioFilesToLoad.Add("item_" + itemName + "_tap_1", "");
					audioFilesToLoad.Add("item_" + itemName + "_unlock_1", "");
					
					soundsNeededForMainMenu += 2;
				}
			}
		}
		foreach(string file in audioFilesToLoad.Keys)
		{
			request = bundle.LoadAssetAsync(file, typeof(AudioClip));
			yield return request;

			result = (request.asset as AudioClip);
			if(result != null)
			{
				AppMaster.Parrot.sounds.Add(file, result);
			}
		}
		Debug.Log("Sounds processed");

		// The final 3 percent brings the bar to 100 together with the download, extraction and
		// tale shares.
		AppMaster.Config.loader.addPercentToLoadingBar(3);

		// The bundle is released only after every asset above has been read from it.
		AppMaster.FTBundle.Dispose (BundleUrl, true);
	}

	/// <summary>
	/// Loads background_1 to background_3 from Resources and skips any already present. Music
	/// starts only in the main app, not in single-tale mode.
	/// </summary>
	private void LoadBackgroundSoundsAndPlay()
	{
		AudioClip result = null;
		for(int i=1; i<=3; i++)
		{
			string FileName = "background_" + i;
			if(AppMaster.Parrot.sounds.ContainsKey(FileName) == true)
			{
				continue;
			}
			result = Resources.Load <AudioClip>("Sounds/" + FileName);
			AppMaster.Parrot.sounds.Add(FileName, result);
		}
		if(!AppMaster.Config.is_single_tale)
		{
			AppMaster.Instance.PlayBackgroundSound();
		}
	}

	public bool ShouldShowNoInternetTooltip = true;
	public bool SubscriptionGateIsOn = false;
	public bool ComingSoonButtonIsVisible = true;

	public bool ShowSubscriptionPopupVATNotification = false;

	public bool UseNewSingleTaleLanding = false;
	public JSONNode SingleTaleTitleData;

	/// <summary>
	/// Cleared by ResetBeforeInit and by the return from a single tale, so Update registers the
	/// 100-percent callback again.
	/// </summary>
	public bool ShouldOpenAt100PercentIsSet = false;

	public void Start()
	{

	}
	private void Update()
	{
	

		if(AppMaster.Config.loader != null)
		{
			// Registers the callback again whenever this flag is cleared or the loader's own flag
			// is not set. The callback runs the after-loading actions of whichever controller the
			// current mode uses.
			if(!ShouldOpenAt100PercentIsSet || !AppMaster.Config.loader.ShouldOpenWhenAt100Perc)
			{
				ShouldOpenAt100PercentIsSet = true;
				AppMaster.Config.loader.OpenWhenAt100P(delegate() {
					if(AppMaster.Config.is_single_tale)
					{
						GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_singleTale>().MenuAfterLoadingActions();
					}
					else
					{
						GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>().MenuAfterLoadingActions();
					}
				});
			}
		}

		// Snaps 99.9 percent or more to exactly 100, since the float shares may not add up to it
		// exactly.
		if(!AppLoaded && AppMaster.Config.loader != null && AppMaster.Config.loader.percentLoaded >= 99.9F)
		{
			AppMaster.Config.loader.percentLoaded = 100;
		}

		// Runs once per load, because AppLoaded blocks it after that. The funnel event is sent
		// only while the bundle has never been marked as loaded.
		if(!AppLoaded && AppMaster.Config.loader != null && AppMaster.Config.loader.percentLoaded >= 99.9F)
		{
			AppLoaded = true;
			if(!AppBundleHasBeenLoadedAtLeastOnce)
			{
				FTUtilites.LogAnalyticsEvent("AppBundleDownloaded");
				Hashtable eventParams = new Hashtable{
					{"step" , "app_loaded"}
				};
				AppMaster.FTAjax.Get(null, eventParams, "funnel", false);
			}
			if(!AppMaster.Config.is_single_tale && this.AnimationsEnabled == true)
			{
				AppMaster.Parrot.PlayAnimation("wavingStart");
			}
		}
	}

	public bool ShowPlusOneButton = false;
	public bool ShowMenuRatingPopup = false;

	public int UserMainMenuSessions = 0;

	public List<int> UserPurchasedTales = new List<int>();
	public int UserCurrency = 0;

	#region Device manipulation codes
	
	/// <summary>
	/// Filled by DisplayMetricsAndroid on Android only; Init uses the pixel sizes and densityDpi to
	/// detect tablets.
	/// </summary>
	public static float Density {get; protected set;}
	public static int DensityDPI {get; protected set;}
	public static int HeightPixels {get; protected set;}
	public static int WidthPixels {get; protected set;}
	public static float ScaledDensity {get; protected set;}
	public static float XDPI {get; protected set;}
	public static float YDPI {get; protected set;}
	
	/// <summary>
	/// Reads the default display's metrics through the Java bridge: activity, window manager,
	/// display, then getMetrics. Each Java reference is disposed by its using block. On other
	/// platforms it returns at once and the statics stay unset.
	/// </summary>
	private static void DisplayMetricsAndroid ()
	{
		
		if (Application.platform != RuntimePlatform.Android) 
		{
			return;
		}
		
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (AndroidJavaClass displayMetricsClass = new AndroidJavaClass("android.util.DisplayMetrics")) {
				using (AndroidJavaObject displayMetrics = new AndroidJavaObject("android.util.DisplayMetrics")) {
					using(AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
						using(AndroidJavaObject windowManager = currentActivity.Call<AndroidJavaObject>("getWindowManager")) {
							using(AndroidJavaObject display = windowManager.Call<AndroidJavaObject>("getDefaultDisplay")) {
								display.Call("getMetrics", displayMetrics);
								
								Density = displayMetrics.Get<float>("density");
								DensityDPI = displayMetrics.Get<int>("densityDpi");
								HeightPixels = displayMetrics.Get<int>("heightPixels");
								WidthPixels = displayMetrics.Get<int>("widthPixels");
								ScaledDensity = displayMetrics.Get<float>("scaledDensity");
								XDPI = displayMetrics.Get<float>("xdpi");
								YDPI = displayMetrics.Get<float>("ydpi");
							}
						}
					}
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// Never assigned in the code shown, so the user id override in Init does not apply.
	/// </summary>
	private int iDeviceRecognized;

	public bool HasCheckedForKidoz = false;
	public bool KidozActive = false;

	public bool ShowCustomFeedbackButton = false;
	public string CustomFeedbackButtonText = string.Empty;
	public string CustomFeedbackButtonUrl = string.Empty;
	public bool CustomFeedbackButtonVisible = false;

	public bool ShowColoringPaymentBonus = false;
	public bool ShowUnlock10Tales = false;
	/// <summary>
	/// Item ids the user owns, filled from my_items in HandleInitData without duplicates.
	/// </summary>
	public List<int> MyItems = new List<int>();
}
