/*
 * Runs the main menu screen. Start sets up the camera and sizes the canvas to a fixed 2048-unit
 * width. Each frame, Update eases the background and parrot wrappers toward a position taken from
 * the accelerometer. The public methods fill labels, choose which buttons show, play the parrot's
 * greetings and send reports to the server. Most of them branch between a single-tale landing
 * layout and the standard menu, and they read and change shared state on AppMaster and
 * AppMaster.Config. Kidoz view events are subscribed in ActivateButtons when Kidoz is active and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Controller_mainMenu : MonoBehaviour {
	
	/* ******************** Buttons ******************** */
	public GameObject MainMenuCanvas;
	public GameObject ParentsMenuBtn;
	public GameObject CloseButton;
	
	/* * Feedback button * */
	public GameObject FeedbackButton;
	public GameObject FeedbackButtonText;
	
	/* * Coming soon button * */
	public GameObject ComingSoonBtn;
	public GameObject ComingSoonBtnText;
	
	/* * Social buttons * */
	public GameObject SocialWrapper;
	public GameObject SocialText;
	public GameObject SocialLike;
	public GameObject SocialFb;
	public GameObject SocialGp;
	public GameObject SocialTw;
	
	/* * Currency button * */
	public GameObject CurrencyButton;
	public GameObject CurrencyCount;
	public GameObject CurrencyTooltip;
	public GameObject CurrencyTooltipText;
	
	/* * Wifi button * */
	public GameObject WifiButton;
	
	/* * Click spamming prevention stuff * */
	int LastTimeSocialBtnClicked;
	
	/* * Plus One Button * */
	public GameObject PlusOneWrapper;
	public GameObject PlusOneText;
	public GameObject PlusOnePositioner;
	/// <summary>
	/// Stays null until ShowPlusOneButton runs, which is why ReinitPlusOneButton and
	/// HidePlusOneButton check it first.
	/// </summary>
	private PlusOneButton plusOneButton;
	
	// Language tooltip
	public GameObject LanguageMenu;

	public GameObject BigBackground;
	public GameObject[] ParrotWrappers;
	
	public GameObject AvailableOnWrapper;
	public GameObject SingleTalePromoShield;
	
	/// <summary>
	/// Set once in Start; from then on Update calls setupCamera every frame.
	/// </summary>
	bool StartedUpdatingCamera;
	
	public GameObject AvailableOnButton;
	public GameObject AvailableOnTitle;
	public GameObject AvailableOnDescription;
	
	public GameObject KidozGameObject;
	/// <summary>
	/// Makes Update apply the Kidoz visibility only once, on the first frame after Config reports
	/// that the Kidoz check has finished.
	/// </summary>
	private bool KidozStatusSet;
	public GameObject KidozButtonRel;
	
	void Start () {
		FTUtilites.setupCamera();
		StartedUpdatingCamera = true;
		AppMaster.Config.Init(false);
		// The canvas width is pinned to 2048 and its height is scaled by the same factor to keep
		// the screen's aspect; for example, a 1024x768 screen gives ratio 2 and height 1536.
		float ratio = 1f * 2048 / FTUtilites.screenW;
		MainMenuCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(2048, FTUtilites.screenH * ratio);

		/* ***** Positioning badges on the main menu screen ***** */
		if (AppMaster.Config == null || AppMaster.Config.isTablet) return;
		// Only non-tablets reach this point, because tablets return on the check above. The
		// parents, currency and language buttons then take the configured non-tablet scale.
		ParentsMenuBtn.GetComponent<RectTransform>().localScale = AppMaster.Config.NonTabletButtonsLocalScale;
		CurrencyButton.GetComponent<RectTransform>().localScale = AppMaster.Config.NonTabletButtonsLocalScale;
		LanguageMenu.GetComponent<RectTransform>().localScale = AppMaster.Config.NonTabletButtonsLocalScale;
	}

	void Update () {
		if (!KidozStatusSet && AppMaster.Config != null && AppMaster.Config.HasCheckedForKidoz) {
			Debug.Log("Initting Kidoz");
			KidozStatusSet = true;
			KidozGameObject.SetActive(AppMaster.Config.KidozActive);
		}
		
		// The largest distance, in canvas units, the background may move per axis in one frame. It
		// smooths sudden tilts into a gradual drift.
		float LagCoefficient = 2f;
		
		// Tilt is scaled by 50, so a reading of ±1 on an axis targets ±50 units from the anchor.
		float xNew = 50 * Input.acceleration.x;
		float yNew = 50 * Input.acceleration.y;
		
		Vector2 CurrPos = BigBackground.GetComponent<RectTransform>().anchoredPosition;
		
		float xDiff = Mathf.Abs(CurrPos.x - xNew);
		float yDiff = Mathf.Abs(CurrPos.y - yNew);
		
		// If the target is more than 2 units away, the move is capped at a 2-unit step. For
		// example, current x 10 and target 30 give new x 12. Within 2 units the background jumps
		// straight to the target.
		if (xDiff > LagCoefficient) {
			xNew = (CurrPos.x > xNew) ? CurrPos.x - LagCoefficient : CurrPos.x + LagCoefficient;
		}
		
		if (yDiff > LagCoefficient) {
			yNew = (CurrPos.y > yNew) ? CurrPos.y - LagCoefficient : CurrPos.y + LagCoefficient;
		}
		
		BigBackground.GetComponent<RectTransform>().anchoredPosition = new Vector2(xNew, yNew);
		
		// The parrots take the same offset so they stay aligned with the background.
		foreach(GameObject ParrotWrapper in ParrotWrappers) {
			ParrotWrapper.GetComponent<RectTransform>().anchoredPosition = new Vector2(xNew, yNew);
		}
        
		if (StartedUpdatingCamera) {
            FTUtilites.setupCamera();
        }
	}
	
	
	public void CloseAppButton() {
		// The flag is set on AppMaster before CloseApp is called, so it is already true while
		// CloseApp runs.
		AppMaster.Instance.TriedToCloseApp = true;
		AppMaster.Instance.CloseApp();
	}
	
	/* **** Character House click action **** */
	public void CharacterHouseClick() {
		
		GameObject SceneLoaderGameObject = GameObject.Find("SceneLoader");
		
		// The scene name is stored before the curtain closes, so it is in place whenever the
		// loader reads it.
		AppMaster.LevelToLoad = "characterHouse";
		SceneLoaderGameObject.GetComponent<SceneLoader>().closeCurtain();
		
		// Stops the coroutines running on every object tagged TaleButton.
		StopAllButtonsCoroutines();
	}
	
	/* **** Send randomized tales to the server **** */
	public void SendRandomizedTales() {
		Hashtable sendingParams = new Hashtable();
		// A 1-based position in tales_data, not a tale id.
		int cursor = 1;
		
		// Positions 1, 2, 3, 5 and 6 are always reported. Position 4 is added only when
		// single_tale_id is -1, so with a single tale configured the fourth tale is left out.
		System.Collections.Generic.List<int> TalesOnFirstPage = new System.Collections.Generic.List<int>() {1, 2, 3, 5, 6};
		if (AppMaster.Config.single_tale_id == -1) {
			TalesOnFirstPage.Add(4);
		}
		
		foreach (SimpleJSON.JSONNode Tale in AppMaster.Config.tales_data.Childs) {
			if (TalesOnFirstPage.Contains(cursor)) {
				sendingParams["tales_list[" + cursor + "]"] = Tale["id"].Value;
			}
			// Stops after position 6, so at most six entries are sent. With fewer tales, fewer
			// parameters go out.
			if (cursor >= 6) break;
			cursor++;
		}
		
		// RandomizedTalesSent becomes true only inside the request callback; the response itself
		// is ignored.
		AppMaster.FTAjax.Get((result) => {
			AppMaster.RandomizedTalesSent = true;
			
		}, sendingParams, "randomized_tale_list");
		
	}

	/* **** Actions after load is completed **** */
	public void MenuAfterLoadingActions() {
		/* New single tale landing page */
		if (AppMaster.Config.UseNewSingleTaleLanding) {
			// The landing layout only plays the promo for users arriving from the single tale. In
			// every case it returns before the standard bookkeeping, so the load count, cookie and
			// reports below are skipped.
			if (AppMaster.Config.comes_from_single) {
				// The three promo sounds are chained, each starting in the previous one's
				// completion callback. The third sound triggers Expand on AvailableOnButton
				// through its action list. With animations enabled, the same chain runs after the
				// turnArround animation.
				if (!AppMaster.Config.AnimationsEnabled) {
					AppMaster.Parrot.PlaySound("singleTalePromo1", null, 0, delegate() {
						AppMaster.Parrot.PlaySound("singleTalePromo2", null, 0.5f, delegate() {
							AppMaster.Parrot.PlaySound("singleTalePromo3", new System.Collections.Generic.List<System.Action>() {
								delegate() {AvailableOnButton.GetComponent<Animator>().SetTrigger("Expand");}
							}, 0.5f);
						});
					});
				} else {
					AppMaster.Parrot.PlayAnimation("turnArround", delegate() {
						AppMaster.Parrot.PlaySound("singleTalePromo1", null, 0, delegate() {
							AppMaster.Parrot.PlaySound("singleTalePromo2", null, 0.5f, delegate() {
								AppMaster.Parrot.PlaySound("singleTalePromo3", new System.Collections.Generic.List<System.Action>() {
									delegate() {AvailableOnButton.GetComponent<Animator>().SetTrigger("Expand");}
								}, 0.5f);
							});
						});
					});
				}
			}
			return;
		}
		
		/* IF the standard menu */
		AppMaster.continue_loading_tales = true;
		// The flag is kept both in Config and in a cookie.
		AppMaster.Config.AppBundleHasBeenLoadedAtLeastOnce = true;
		FTUtilites.setCookie("AppBundleHasBeenLoadedAtLeastOnce", 1);
		
		// The count is incremented and saved before the greeting is chosen. That is why the
		// first-load test below compares against 1.
		AppMaster.Config.progress_times_app_loaded++;
		AppMaster.Config.SaveUserProgress();
		
		SendRandomizedTales();

		// Greeting priority: returning from the single tale first, then the very first load,
		// otherwise the tapOnHouse3 prompt. Each one follows the matching parrot animation when
		// animations are enabled.
		if (AppMaster.Config.comes_from_single) {
			if (!AppMaster.Config.AnimationsEnabled) AppMaster.Parrot.PlaySound("after_single_tale");
			else AppMaster.Parrot.PlayAnimation("turnArround", delegate() {
				AppMaster.Parrot.PlaySound("after_single_tale"); 
			});
			// Cleared so that later menu loads use the other greetings.
			AppMaster.Config.comes_from_single = false;
		} else if (AppMaster.Config.progress_times_app_loaded == 1) {
			if (!AppMaster.Config.AnimationsEnabled) AppMaster.Parrot.PlaySound("loadedForFirstTimeIntro");
			else AppMaster.Parrot.PlayAnimation("waving", delegate() {
				AppMaster.Parrot.PlaySound("loadedForFirstTimeIntro"); 
			});
		} else {
			if (!AppMaster.Config.AnimationsEnabled) AppMaster.Parrot.PlaySound("tapOnHouse3");
			else AppMaster.Parrot.PlayAnimation("turnArround", delegate() {
				AppMaster.Parrot.PlaySound("tapOnHouse3"); 
			});
		}

		
		// A report with no callback and no parameters.
		AppMaster.FTAjax.Get(null, null, "app_loaded");
		
	}

	public void OnCurtainOpen () {
		
		Debug.Log("OnCurtainOpen");

		FTUtilites.LogAnalyticsEvent("MainMenu");
		Hashtable reportSend=new Hashtable();
		reportSend["step"]="menu_reached";
		// Reports the menu_reached step on every curtain open, before the layouts branch.
		AppMaster.FTAjax.Get(null, reportSend, "funnel");

		AppMaster.Parrot.StartIdlingTimeout();

		/* New single tale landing page */
		if (AppMaster.Config.UseNewSingleTaleLanding) {
			ActivateCharacterHouseGlow();
			// The landing layout only lights the house and starts cycling the tales. It returns
			// before the plus-one button, session counter, internet check, drag threshold and
			// rating popup.
			StartCoroutine("CycleThroughTalesList", 4f);
			return;
		}

		/* If the standard menu */
		if (AppMaster.Config.ShowPlusOneButton) {
			ShowPlusOneButton();
		}
		
		AppMaster.timesMainMenuShowedThisSession++;
		
		// The house glow is switched on through the sound's action list. The flag is cleared in
		// the completion callback, so the pointing hint plays until one playback finishes.
		if (AppMaster.ShouldPointToTheHouse) {
			AppMaster.Parrot.PlaySound("tapOnHouse2", new System.Collections.Generic.List<System.Action>() {
				ActivateCharacterHouseGlow
			}, 0, delegate () {AppMaster.ShouldPointToTheHouse = false;});
		} else {
			ActivateCharacterHouseGlow();
		}
		
		AppMaster.Instance.CheckForInternet();

		float DragThresholdDivider = 10f;
		// The drag threshold is a tenth of the screen width; for example, 1280 pixels gives 128.
		UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = (int)(FTUtilites.screenW / DragThresholdDivider);

		/* Now the Gold Rating system */
		if (AppMaster.Config.ShowMenuRatingPopup) {
			AppMaster.Instance.ShowPopup("MainMenuRatingPopup");
		}
	}
	
	public void ShowComingSoonPopup() {
		AppMaster.Instance.ShowPopup("ComingSoonPopup");
	}
	
	
	/// <summary>
	/// The requested action is stored on AppMaster and read again inside the gate callback once the
	/// gate is passed. "OpenMenu" or an empty string opens the parents menu, "Feedback" opens it on
	/// feedback, and any other value does nothing. The parents sound plays only the first time
	/// AppMaster's flag is unset.
	/// </summary>
	public void ShowParentsPopup(string AfterAction) {
		AppMaster.ParentsGateAfterAction = AfterAction;
		FTUtilites.LogAnalyticsEvent("ParentsGateOpen");
		
		if (!AppMaster.ParentsMenuSoundPlayed) {
			AppMaster.ParentsMenuSoundPlayed = true;
			AppMaster.Parrot.PlaySound("parentsButton");
		}
		
		AppMaster.Instance.ShowGate(() => {
			if (AppMaster.ParentsGateAfterAction == "OpenMenu" || AppMaster.ParentsGateAfterAction == "") {
				GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_parentsMenu>().ShowMenu();
			}
			
			if (AppMaster.ParentsGateAfterAction == "Feedback")
				GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_parentsMenu>().ShowMenu("Feedback");
		}, false);
	}
	
	public void ClickSingleTalePromoShield() {
		AppMaster.Instance.navigateToAppStore(true);
	}
	
	/// <summary>
	/// Waits, then scrolls right only if enough tales are loaded to fill the next page or the page
	/// index equals tales_pages_count. For example, on page 0 with 6 tales per page it needs
	/// talesLoaded of at least 6. Otherwise it checks again after 0.5 s. Each run starts the next
	/// one by name, so the cycle continues with no end of its own.
	/// </summary>
	IEnumerator CycleThroughTalesList(float Timeout = 4f) {
		yield return new WaitForSeconds(Timeout);
		
		if (AppMaster.talesLoaded >= (AppMaster.Config.taleListPage + 1) * AppMaster.Config.tales_per_page || AppMaster.Config.taleListPage == AppMaster.Config.tales_pages_count) {
			GameObject.FindGameObjectWithTag("TalesList").GetComponent<TalesListBehaviour>().ScrollRight();
			StartCoroutine("CycleThroughTalesList", 4f);
		} else {
			StartCoroutine("CycleThroughTalesList", 0.5f);
		}
	}
	
	public void SetSceneTexts() {

		/* New single tale landing page */
		if (AppMaster.Config.UseNewSingleTaleLanding) {
			if (AppMaster.Config.UseNewSingleTaleLanding) {
				AvailableOnTitle.GetComponent<Text>().text = AppMaster.Config.Text("product_name");
				AvailableOnDescription.GetComponent<Text>().text = AppMaster.Config.Text("available_on_description");
			}
			
			// The landing layout hides the standard controls and shows only the available-on panel
			// and the promo shield.
			ParentsMenuBtn.SetActive(false);
			CloseButton.SetActive(false);
			FeedbackButton.SetActive(false);
			FeedbackButtonText.SetActive(false);

			ComingSoonBtn.SetActive(false);
			SocialWrapper.SetActive(false);
			CurrencyButton.SetActive(false);
			WifiButton.SetActive(false);
			PlusOneWrapper.SetActive(false);
			LanguageMenu.SetActive(false);
			
			AvailableOnWrapper.SetActive(true);
			SingleTalePromoShield.SetActive(true);
			return;
		}
		
		// The Kidoz button label is optional and set only when that reference is assigned.
		if (KidozButtonRel != null) {
			KidozButtonRel.GetComponent<KidozButtonBehaviour>().MyText.GetComponent<Text>().text = AppMaster.Config.Text("kidoz_button");	
		}

		// The label is only written when the button is already active at this point.
		if (ParentsMenuBtn.activeSelf) {
			ParentsMenuBtn.GetComponentInChildren<Text>().text = AppMaster.Config.Text("parents");
		}

		// When the user has unseen messages, the feedback label switches to the response text.
		if (!AppMaster.Config.UserHasUnseenMessages) {
			FeedbackButtonText.GetComponent<Text>().text = AppMaster.Config.Text("feedback");
		} else {
			FeedbackButtonText.GetComponent<Text>().text = AppMaster.Config.Text("feedback_response");
		}
		
		// Refreshes the currency button's visibility and count with the tooltip hidden.
		ShowCurrencyButton(false);
		
		ComingSoonBtnText.GetComponent<Text>().text = AppMaster.Config.Text("parents_coming");
		
		// Sets the upper-cased "new" text on every object tagged TaleLabelNew.
		foreach (GameObject NewLabel in GameObject.FindGameObjectsWithTag("TaleLabelNew")) {
			NewLabel.GetComponentInChildren<Text>().text = AppMaster.Config.Text("new").ToUpper();
		}
		
		// The order matters: ActivateButtons hides the social wrapper, and ActivateSocialButtons
		// may then show it again.
		ActivateButtons ();
		ActivateSocialButtons ();
		if (AppMaster.Config.ShowPlusOneButton) {
			PlusOneButtonPreparation();
		}
		
		LanguageMenu.GetComponent<LanguageMenu>().Init();
	}

	public void ActivateButtons () {
		
		// On screens wider than 4:3 (after a 0.1 margin), the feedback and coming-soon buttons
		// move to y = 130.
		if (((FTUtilites.screenW / FTUtilites.screenH) - 0.1f) > (4f/3f)) {
			FeedbackButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 130);
			ComingSoonBtn.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 130);
		}

		/* Feedback button or Coming soon button */
		bool ShowedFeedback = false;
		// Reset on every call, so it is true only if the custom feedback branch below runs this
		// time.
		AppMaster.Config.CustomFeedbackButtonVisible = false;
		// At most one of the three is shown, in this order of priority: the standard feedback
		// button, then coming soon, then the custom feedback button with its own text. Offline
		// mode suppresses the first two.
		if (AppMaster.Config != null && AppMaster.Config.ShowFeedbackButton && !AppMaster.OfflineMode) {
			FeedbackButton.SetActive(true);
			ShowedFeedback = true;
		} else {
			FeedbackButton.SetActive(false);
		}

		bool ShowedCommingSoon = false;
		if (AppMaster.Config.ComingSoonButtonIsVisible && !ShowedFeedback && !AppMaster.OfflineMode) {
			ComingSoonBtn.SetActive(true);
			ShowedCommingSoon = true;
		} else {
			ComingSoonBtn.SetActive(false);
		}

		if (!ShowedCommingSoon && !ShowedFeedback && AppMaster.Config.ShowCustomFeedbackButton) {
			ShowedFeedback = true;
			FeedbackButtonText.GetComponent<Text>().text = AppMaster.Config.CustomFeedbackButtonText;
			FeedbackButton.SetActive(true);
			AppMaster.Config.CustomFeedbackButtonVisible = true;
		}

		/*  Parent menu and Close buttons */
		if (AppMaster.Config.platform == "windows" || AppMaster.Config.platform == "wp8") {
			GetComponent<Controller_parentsMenu>().ParentsMenu.SetActive(false);
			CloseButton.SetActive(true);
			ParentsMenuBtn.SetActive(false);
		} else if (!AppMaster.OfflineMode) {
			CloseButton.SetActive(false);
			ParentsMenuBtn.SetActive(true);
		}

		if (!AppMaster.OfflineMode) {
			LanguageMenu.SetActive(true);
		}

	
		// Always hidden here; only ActivateSocialButtons shows the social buttons again.
		SocialWrapper.SetActive(false);

		/* Kidoz event handlers*/
		if (AppMaster.Config.KidozActive) {
			// The handlers are added only when Kidoz is active. OnDestroy removes them.
			KidozSDK.Kidoz.viewOpened += KidozViewOpened;
			KidozSDK.Kidoz.viewClosed += KidozViewClosed;
		}
	}

	void OnDestroy() {
		KidozSDK.Kidoz.viewOpened -= KidozViewOpened;
		KidozSDK.Kidoz.viewClosed -= KidozViewClosed;
	}

	/// <summary>
	/// Background audio fades out while a Kidoz view is open and resumes in KidozViewClosed.
	/// </summary>
	void KidozViewOpened(string value) {
		AppMaster.Instance.FadeOutAndStop();
	}

	void KidozViewClosed(string value) {
		AppMaster.Instance.PlayBackgroundSound(true);
	}
	
	/// <summary>
	/// The close and currency buttons are left untouched.
	/// </summary>
	public void DeactivateButtons () {
		ParentsMenuBtn.SetActive(false);
		LanguageMenu.SetActive(false);
		ComingSoonBtn.SetActive(false);
		FeedbackButton.SetActive(false);
		SocialWrapper.SetActive(false);
	}
	
	public void ActivateSocialButtons () {
		// Nothing happens offline or without a social config. Otherwise each button's visibility
		// follows its boolean in the config.
		if (AppMaster.Config.SocialButtonsConfig != null && !AppMaster.OfflineMode) {
			SocialWrapper.SetActive(true);
			SocialText.GetComponent<Text>().text = AppMaster.Config.Text("social_buttons_text");
			SocialLike.SetActive(AppMaster.Config.SocialButtonsConfig["like"].AsBool);
			SocialFb.SetActive(AppMaster.Config.SocialButtonsConfig["fb"].AsBool);
			SocialGp.SetActive(AppMaster.Config.SocialButtonsConfig["gp"].AsBool);
			SocialTw.SetActive(AppMaster.Config.SocialButtonsConfig["tw"].AsBool);
			FTUtilites.LogAnalyticsEvent("SocialButtonsDisplayed");
		}
	}

	public void DeactivateSocialButtons () {
		SocialWrapper.SetActive(false);
	}

	public void ActivateCharacterHouseGlow () {
		GameObject.FindGameObjectWithTag("HouseGlow").GetComponent<Image>().enabled = true;
	}

	public void StopAllButtonsCoroutines() {
		foreach (GameObject TaleButton in GameObject.FindGameObjectsWithTag("TaleButton")) {
			TaleButton.GetComponent<TaleButtonBehaviour>().StopAllCoroutines();
		}
	}
	
	
	public void ClickSocialBtn (string WhichBtn) {
		
		int Now = FTUtilites.unixTimestamp();
		// A click is ignored unless unixTimestamp has advanced by at least 1 since the last
		// accepted click. Ignored clicks do not update the stored time.
		if (Now - LastTimeSocialBtnClicked < 1) {
			return;
		}
		LastTimeSocialBtnClicked = Now;
		
		string BtnName = "";
		// "Like" only reports the click. Any unrecognised value falls through to the Twitter
		// branch.
		switch(WhichBtn) {
		case "Fb":
			BtnName = "Facebook";
			AppMaster.Instance.OpenFb();
			break;
		case "Like":
			BtnName = "Like";
			break;
		case "Gp":
			BtnName = "PlusOne";
			AppMaster.Instance.PlusOne();
			break;
		default:
			BtnName = "Twitter";
			AppMaster.Instance.OpenTw();
			break;
		}
		
		FTUtilites.LogAnalyticsEvent("SocialButtonsClick" + BtnName);
		
		Hashtable anSendParams = new Hashtable();
		anSendParams["button"] = BtnName;
		// Each accepted click is logged as an analytics event and also sent to the server with the
		// button name.
		AppMaster.FTAjax.Get(null, anSendParams, "user_social_click");
		
	}
	

	/* Subscription Currency Button behaviors */
	public void ShowCurrencyButton (bool ShowTooltip) {
		
		// The button is shown only when AppVipType is 2 and the currency is non-zero. In every
		// other case the button and tooltip are both hidden.
		if (AppMaster.Config.AppVipType == 2 && AppMaster.Config.UserCurrency != 0) {
			
			CurrencyCount.GetComponent<Text>().text = AppMaster.Config.UserCurrency.ToString();
			CurrencyButton.SetActive(true);
			
			if (ShowTooltip) {
				CurrencyTooltipText.GetComponent<Text>().text = AppMaster.Config.Text("subscription_currency_tooltip");
				CurrencyTooltip.SetActive(true);
			} else {
				CurrencyTooltip.SetActive(false);
			}
			
		} else {
			
			CurrencyButton.SetActive(false);
			CurrencyTooltip.SetActive(false);
			
		}
	}

	public void ClickCurrencyButton() {
		CurrencyTooltipText.GetComponent<Text>().text = AppMaster.Config.Text("subscription_currency_tooltip");
		// Each click flips the tooltip between shown and hidden, refreshing its text first.
		CurrencyTooltip.SetActive(!CurrencyTooltip.activeSelf);
	}

	/* Plus One Button */
	private void PlusOneButtonPreparation() {
		PlusOneWrapper.SetActive(true);
		PlusOneText.GetComponent<Text>().text = AppMaster.Config.Text("plus_one_button_description");
		
		if (!AppMaster.Config.isTablet) {
			// On non-tablets the positioner is 70 units wider than its current preferred width.
			// Each call adds another 70.
			PlusOnePositioner.GetComponent<LayoutElement>().preferredWidth += 70;
		}
	}
	
	public void ShowPlusOneButton() {
		if (!AppMaster.Config.ShowPlusOneButton) {
			return;
		}
		
		/* Constructing PlayStore app ref */
		string Delimiter = "=";
		// Needs AppLinkReview to contain '='. The text after the first '=' (up to any next '=') is
		// taken as the package name.
		string PackageName = AppMaster.Config.AppLinkReview.Split(Delimiter.ToCharArray())[1];
		string AppLink = "https://market.android.com/details?id=" + PackageName;
		
		/* START Calculating button width and position */
		float ParentsMenuButtonRightCoordinate = 1024 - PlusOneWrapper.GetComponent<RectTransform>().sizeDelta.x/2;
		float PlusOneButtonShift = PlusOnePositioner.GetComponent<RectTransform>().anchoredPosition.x - 50;
		
		float NativeToUnityRatio = FTUtilites.screenW / 2048;

		int ButtonYCoordinate = Mathf.CeilToInt(20f * NativeToUnityRatio);
		int ButtonXCoordinate = Mathf.CeilToInt((ParentsMenuButtonRightCoordinate + PlusOneButtonShift) * NativeToUnityRatio);
		/* END Calculating button width and position */
		
		PlusOneParams ButtonParams = new PlusOneParams();
		ButtonParams.X = ButtonXCoordinate;
		ButtonParams.Y = ButtonYCoordinate;
		ButtonParams.Size = PlusOneParams.SIZE_TALL;
		ButtonParams.Annotation = PlusOneParams.ANNOTATION_BUBBLE;
		
		// Non-tablets get a tall button with no annotation; tablets get the bubble annotation.
		if (!AppMaster.Config.isTablet) {
			ButtonParams.Annotation = PlusOneParams.ANNOTATION_NONE;
		}
		
		// Replaces any earlier reference. Reinit and Hide act only on this latest button.
		plusOneButton = new PlusOneButton(AppLink, ButtonParams);
		plusOneButton.addToScreen();
		
	}
	
	public void ReinitPlusOneButton () {
		if (plusOneButton != null) {
			plusOneButton.reinitialize();
		}
	}

	public void HidePlusOneButton() {
		// The wrapper is hidden whether or not a native button was ever added.
		PlusOneWrapper.SetActive(false);
		if (plusOneButton != null) {
			plusOneButton.removeFromScreen();
		}
	}
}
