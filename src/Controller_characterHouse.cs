/*
 * Runs the character house scene. On start it fits the canvas and camera to the screen, shows the
 * items the player owns, hides their map points, builds the games panel if enabled, and asks the
 * server for next-tale data unless offline. The server reply and the curtain opening arrive in
 * either order, so each records a flag that lets the popups show whichever comes second. Once
 * popups close, either the treasure map opens or AfterTaleActions runs directly. Picking a map
 * item stores its id and finds the matching house item, which AfterTaleActions unlocks when the
 * map closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Controller_characterHouse : MonoBehaviour
{
	private GameObject NewItem;
	public GameObject NextTaleTV;

	public GameObject GamesBoard;
	public SimpleJSON.JSONNode NextTaleData;
	public GameObject ReplayButton;
	public GameObject BackButton;
	public GameObject GamesPrefab;
	public GameObject MiniGamesButton;
	public GameObject WifiButton;

	bool ShowRatePopup = false;
	bool ShowNotificationsPopup = false;
	bool CurtainHasBeenOpened = false;
	bool ShouldExplainHouse = false;
	public bool ParrotIsExplainingStuff = false;
	public bool NextTaleDataLoaded = false;
	bool StartedUpdatingCamera = false;

	public GameObject MapWrapper;
	public GameObject MapAnimatorGO;
	public GameObject MapItemsWrapper;

	int ChosenItemId = 0;

	void Start ()
	{
		MapAnimatorGO.GetComponent<RectTransform> ().localScale = Vector3.zero;

		// Canvas height is fixed at 1536 and the width scaled to keep the screen's aspect, e.g. a
		// 1334x750 screen gives ratio 2.048 and width about 2732.
		float ratio = 1536f / FTUtilites.screenH;
		GameObject.FindGameObjectWithTag ("SceneCanvas").GetComponent<RectTransform> ().sizeDelta = new Vector2 (FTUtilites.screenW * ratio, 1536f);

		// Reset so that ActivateItems recounts owned items from zero on each entry to the scene.
		AppMaster.totalItemsUnlocked = 0;
		FTUtilites.setupCamera (true);
		StartedUpdatingCamera = true;

		// Scales the loader by aspect ratio times 0.75, e.g. 2048/1536*0.75 = 1.0, while a 16:9
		// screen gives about 1.33.
		float borderWidth = FTUtilites.screenW / FTUtilites.screenH * 0.75f;
		GameObject.Find ("SceneLoader").GetComponent<Transform> ().localScale = new Vector2 (borderWidth, borderWidth);

		FTUtilites.LogAnalyticsEvent ("CharacterHouse");

		GetNextTale ();
	
		if (!AppMaster.returningFromTalePlayer) { // this means we are coming from the main menu, or return form the game scene
						ReplayButton.SetActive (false);
						AppMaster.GamesData = null;
				}
		
		if (AppMaster.Config != null)
			if (!AppMaster.Config.isTablet) {// prepare Buttons for mobile devices
						BackButton.GetComponent<RectTransform> ().localScale = AppMaster.Config.NonTabletButtonsLocalScale;
						ReplayButton.GetComponent<RectTransform> ().localScale = AppMaster.Config.NonTabletButtonsLocalScale;
				}

		ActivateItems ();
		PrepareMap ();

		if (AppMaster.Config.GamesEnabled) {
			GameObject GamesWrapper = Instantiate (GamesPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			GamesWrapper.GetComponent<GamesController> ().IAmInCharacterHouse = true;
			GamesWrapper.name = "GamesWrapper";
			GamesWrapper.GetComponent<GamesController> ().Init ();		

			MiniGamesButton.GetComponent<Button> ().onClick.AddListener (() => {
				// Clicks are ignored while the parrot is narrating the first-visit tour.
				if (GameObject.FindGameObjectWithTag ("ScriptController").GetComponent<Controller_characterHouse> ().ParrotIsExplainingStuff)
					return;

				GamesWrapper.GetComponent<GamesController> ().ShowGames ();

			});
		} else {
			MiniGamesButton.SetActive(false);
		}

		AppMaster.Instance.CheckForInternet ();
	}

	/// <summary>
	/// Configure habitation items that can be seen on map
	/// </summary>
	void PrepareMap()
	{
		// Points for items the player already owns are hidden, so the map offers only unowned
		// items.
		foreach (Transform Mapitem in MapItemsWrapper.transform) {
			int ItemId = Mapitem.gameObject.GetComponent<TreasureMapItem> ().ItemId;
			if (AppMaster.Config.MyItems.Contains (ItemId)) {
				Mapitem.gameObject.SetActive (false);
			} 
		}
	}

	/// <summary>
	/// Activates the items that the user has.
	/// </summary>
	void ActivateItems ()
	{
		if (AppMaster.Config != null)
			foreach (Transform CharacterItemTransform in GameObject.FindGameObjectWithTag("CharacterItems").transform) {
				int ItemId = CharacterItemTransform.GetComponent<CharacterItemBehaviour> ().Id;
				if (AppMaster.Config.MyItems.Contains (ItemId)) {
					// Owned items are shown in their appeared state, counted and marked unlocked.
					CharacterItemTransform.GetComponent<Animator> ().SetTrigger ("SetAppeared");
					AppMaster.totalItemsUnlocked++;
					CharacterItemTransform.GetComponent<CharacterItemBehaviour> ().locked = false;
				} 
			}
	}

	/// <summary>
	/// Gets the data about next tale from server.
	/// </summary>
	void GetNextTale ()
	{

		// Offline there is no request, so NextTaleDataLoaded stays false and GetNextTaleActions
		// does nothing; the curtain is opened here instead.
		if (AppMaster.OfflineMode) {
			GameObject SceneLoader = GameObject.Find ("SceneLoader");
			SceneLoader.GetComponent<SceneLoader> ().openCurtain ();
			GamesBoard.SetActive (false);
		} else {
			Hashtable args = new Hashtable ();
			args.Add ("id", AppMaster.Config.tale_to_play);
			AppMaster.FTAjax.Get (GetNextTaleCallback, args, "get_next_tale", true);
		}
	}

	/// <summary>
	/// Next tale data returned
	/// </summary>
	public void GetNextTaleActions ()
	{
		// Public and guarded so that it returns until GetNextTaleCallback has stored the data.
		if (!NextTaleDataLoaded)
			return;
		
		GameObject SceneLoader = GameObject.Find ("SceneLoader");
		SceneLoader.GetComponent<SceneLoader> ().openCurtain ();

		AppMaster.Config.IsVip = NextTaleData ["is_vip"].AsBool;

		if (NextTaleData ["notifications_popup"].AsBool) {
			// If the curtain is already open the popup shows now; otherwise the flag lets
			// OnCurtainOpen show it.
			if (CurtainHasBeenOpened)
				AppMaster.Instance.ShowPopup ("NotificationsPopup");
			
			ShowNotificationsPopup = true;	
		}

		if (NextTaleData ["rating_popup"].AsBool) {
			AppMaster.RatingPopupNewVersion = NextTaleData ["is_new_version"].AsBool;
			if (CurtainHasBeenOpened)
				AppMaster.Instance.ShowPopup ("RatingPopup");

			ShowRatePopup = true;	
		}
	}

	void GetNextTaleCallback (SimpleJSON.JSONNode data)
	{
		// Set before calling GetNextTaleActions, which returns early while this is false.
		NextTaleDataLoaded = true;
		NextTaleData = data;

		GetNextTaleActions ();
	}
	
	void Update ()
	{
		// Once Start has run, the camera setup is reapplied every frame.
		if (StartedUpdatingCamera)
			FTUtilites.setupCamera (true);
	}


	public void BackToMainMenu (bool FromErrorPopup = false)
	{
		GameObject SceneLoader = GameObject.Find ("SceneLoader");
		// Set before either call so the scene loader knows which scene to load next.
		AppMaster.LevelToLoad = "mainMenu";
		if (FromErrorPopup)
			SceneLoader.GetComponent<SceneLoader> ().Closed ();
		else
			SceneLoader.GetComponent<SceneLoader> ().closeCurtain ();
	}

	/// <summary>
	/// Call after main curtain opened
	/// </summary>
	public void OnCurtainOpen ()
	{		
		CurtainHasBeenOpened = true;
	
		// True only on the first visit; saving the flag at once means the house tour plays a
		// single time.
		ShouldExplainHouse = AppMaster.Config.progress_house_showed == 0;
		AppMaster.Config.progress_house_showed = 1;
		AppMaster.Config.SaveUserProgress();

		System.Action PrepareForAfterTaleActions = () => {
			// The map opens only when returning from a tale, not during the first tour, and while
			// fewer than 20 items are owned; otherwise the parrot actions run directly.
			if (AppMaster.returningFromTalePlayer && !ShouldExplainHouse && AppMaster.Config.MyItems.Count < 20) {
				// show map
				MapWrapper.SetActive (true);
				// The first time, three clips play in sequence and the cookie is set only after
				// the last finishes; later visits play one shorter clip.
				if (FTUtilites.getCookieInt ("TreasureMapShown") == 0) {
					AppMaster.Parrot.PlaySound ("treasuremap1", null, 1.5f, () => {
						AppMaster.Parrot.PlaySound ("treasuremap2", null, 0.15f, () => {
							AppMaster.Parrot.PlaySound ("treasuremap3", null, 0.15f, () => {
								FTUtilites.setCookie ("TreasureMapShown", 1);
							});
						});
					});
				} else {
					AppMaster.Parrot.PlaySound ("treasuremap_next", null, 1.5f);
				}

			} else {
				AfterTaleActions ();
			}
		};

		// With no popups pending, the after-tale step runs immediately.
		if (ShowNotificationsPopup || ShowRatePopup) {
			// so after popups will be hide, the next script will be started
			AppMaster.PopupCloseCallback = PrepareForAfterTaleActions;
			
			if (ShowNotificationsPopup)
				AppMaster.Instance.ShowPopup ("NotificationsPopup");
			
			if (ShowRatePopup)
				AppMaster.Instance.ShowPopup ("RatingPopup");

		} else {
			PrepareForAfterTaleActions();
		}
	}

	public void CheckForNewItems ()
	{
		// Zero means no item was chosen; if several children share the id, the last one found is
		// kept.
		if (ChosenItemId != 0) {
			foreach (Transform CharacterItemTransform in GameObject.FindGameObjectWithTag("CharacterItems").transform) {
				if(CharacterItemTransform.GetComponent<CharacterItemBehaviour>().Id == ChosenItemId) {
					NewItem = CharacterItemTransform.gameObject;
				}
			}
		}
	}

	/// <summary>
	/// Parrot talk stuff that needs to be said after tale
	/// </summary>
	public void AfterTaleActions ()
	{
		//if it is the very first entrance
		if (ShouldExplainHouse) {

			// Stays true until the completion callback of the final clip, blocking the mini-games
			// button meanwhile.
			ParrotIsExplainingStuff = true;
			// These lists are passed with the clip that introduces each object, triggering its
			// expand animation.
			var GamesCallbacks = new List<System.Action> ();
			GamesCallbacks.Add (() => {
				GamesBoard.GetComponent<Animator> ().SetTrigger ("Expand");
			});
			var NextTaleCallbacks = new List<System.Action> ();
			NextTaleCallbacks.Add (() => {
				NextTaleTV.GetComponent<Animator> ().SetTrigger ("Expand");
			});

			AppMaster.ShouldPointToTheHouse = true;

			/// If games are enabled, the games board is explained too
			if (AppMaster.Config.GamesEnabled) {
				AppMaster.Parrot.PlaySound ("afterTale1", null, 0.25f, () => {
					AppMaster.Parrot.PlaySound ("afterTale5", NextTaleCallbacks, 0.25f, () => {
						AppMaster.Parrot.PlaySound ("afterTale4", GamesCallbacks, 0f, () => {
							ParrotIsExplainingStuff = false;
						});
					});	
				});
			} else {
				AppMaster.Parrot.PlaySound ("afterTale1", null, 0.25f, () => {
					AppMaster.Parrot.PlaySound ("afterTale5", NextTaleCallbacks, 0.25f, () => {
						ParrotIsExplainingStuff = false;
					});	
				});
			}

	
		} 
		/// Coming return from tale player
		else if (AppMaster.returningFromTalePlayer) { 
			// NewItem is set only after a map choice; without one the parrot plays a plain
			// after-tale line.
			if (NewItem != null) {
				NewItem.GetComponent<CharacterItemBehaviour> ().Unlock (true);
			} else {
				AppMaster.Parrot.PlaySound ("afterTale6");
			}
		}

		// Cleared so a later call does not repeat the return-from-tale actions.
		AppMaster.returningFromTalePlayer = false;
	}

	public void ReplayTale ()
	{
		// A locked tale shows the subscription popup instead of reloading the tale player.
		if (AppMaster.CheckTaleIsLocked (AppMaster.Config.tale_to_play)) {
			AppMaster.Instance.ShowPopup ("SubscriptionPopup");
		} else {
			GameObject SceneLoader = GameObject.Find ("SceneLoader");
			AppMaster.LevelToLoad = "talePlayer";
			SceneLoader.GetComponent<SceneLoader> ().closeCurtain ();
		}
	}

	/// <summary>
	/// Remember that player will open the point. After map closed, item will be activated.
	/// </summary>
	public void ChooseItemToOpen (int ItemId)
	{
		// The id is stored and the new item found here, so NewItem is ready when MapHasClosed runs
		// AfterTaleActions.
		ChosenItemId = ItemId;
		MapAnimatorGO.GetComponent<Animator> ().SetTrigger ("Close");
		CheckForNewItems ();
	}

	public void MapHasClosed ()
	{
		// AfterTaleActions runs before the map is destroyed, and destroying it keeps the map from
		// reopening during this visit.
		AfterTaleActions ();
		Destroy (MapWrapper);
	}
}
