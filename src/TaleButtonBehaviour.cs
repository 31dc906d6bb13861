/*
 * Drives one tale thumbnail button in a paged list. It fetches and caches the tale's thumbnail,
 * title sound and lipsync data, shows locked, offline and cached state, and runs a two-tap play
 * flow. Loads go one at a time through the shared AppMaster.TaleButtonLoading flag:
 * PrepareToLoadStuff polls until the flag is clear, LoadStuff reuses assets already held in the
 * AppMaster.Config dictionaries, and LoadDataFromBundle downloads what is missing and stores it
 * back for other instances. Each finished or failed load increments AppMaster.talesLoaded and can
 * advance the loading bar. The first tap enlarges this button and greys the others; a second tap
 * within collapseDelay seconds opens the tale player. When a KidozButtonBehaviour is on the same
 * object, most methods return at once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;

public class TaleButtonBehaviour : MonoBehaviour {
	
	/// <summary>
	/// Key for the shared Config dictionaries (as a string), for the cookie names and for the
	/// bundle paths.
	/// </summary>
	public int taleId;
	/// <summary>
	/// Version passed to FTBundle.Download for the title bundle.
	/// </summary>
	public int bundleVersion;
	
	public bool isNew = false;
	
	/// <summary>
	/// Stays null until it is taken from Config.talesLipsync or from the bundle's meta asset;
	/// ClickButton reads its "lipsync" child.
	/// </summary>
	public JSONNode lipsync;
	public AudioClip mySound;
	
	/// <summary>
	/// Set by SetThumbImage; when true, LoadDataFromBundle skips loading the thumbnail texture.
	/// </summary>
	public bool imageIsSet = false;
	public string taleName = "Cinderella";
	public GameObject Timer;
	public GameObject Lock;
	public GameObject Wifi;
	/// <summary>
	/// Seconds the enlarged state lasts, which is also the window for the second, playing tap.
	/// </summary>
	public float collapseDelay = 2f;
	public bool TaleIsLocked = true;
	
	/// <summary>
	/// Set once a load attempt ends, whether it succeeded or failed. ClickButton ignores taps until
	/// then, and LoadStuff will not reload unless the failure was a network one.
	/// </summary>
	private bool iHaveLoadedMyStuff = false;
	/// <summary>
	/// True from the start of the title download until its result is handled. It blocks a second
	/// concurrent load and keeps TrySettingInactiveIfIsNotLoading from deactivating the object,
	/// which would stop the running coroutine.
	/// </summary>
	private bool CurrentlyLoadingStuff = false;
	
	public GameObject PlayIcon;
	public GameObject Loader;
	private Animator myAnimator;
	
	/// <summary>
	/// True between the first tap and the collapse; while it is set, the next ClickButton plays the
	/// tale.
	/// </summary>
	private bool iHaveBeenClicked = false;
	private string BundleUrl;
	
	public bool IsFirstPageTale = false;
	
	/// <summary>
	/// Set by CheckForCachedData once every tale bundle is in Unity's cache. In offline mode, only
	/// buttons with this flag stay playable and saturated.
	/// </summary>
	private bool iHaveCachedMyStuff = false;
	/// <summary>
	/// Set by the download error callback and cleared after a successful unpack; while it is set,
	/// InternetStatusChanged retries the load.
	/// </summary>
	private bool IDidNotLoadMyStuffBecauseOfTheInternet = false;

	private bool IamKidoz = false;
	/// <summary>
	/// If Config already holds this tale's thumbnail, the preloader animations are moved straight
	/// to their loaded state and the loader is hidden before the first frame.
	/// </summary>
	private void Awake()
	{
		myAnimator = GetComponent<Animator>();

		IamKidoz = gameObject.GetComponent<KidozButtonBehaviour>() != null;
		if (IamKidoz) {
			return;
		}
		if (AppMaster.Config != null && AppMaster.Config.talesThumbs.ContainsKey(taleId.ToString()))
		{
			myAnimator.SetTrigger("PreloaderLoaded");
			Loader.GetComponent<Animator>().SetTrigger("PreloaderLoaded");
			Loader.SetActive(false);
		}
	}
	
	// Use this for initialization
	void Start () {
		if (IamKidoz) {
			return;
		}

		IamKidoz = gameObject.GetComponent<KidozButtonBehaviour>() != null;
		
		// Reads the first Text in the children, so the title label must come before any other Text
		// in the hierarchy.
		GetComponentInChildren<Text>().gameObject.GetComponent<Text>().text = taleName;
		
		CheckForPaymentStatus();		
		// Must run before InternetStatusChanged, which reads iHaveCachedMyStuff to choose between
		// the offline and the normal look.
		CheckForCachedData();
		InternetStatusChanged();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	/// <summary>
	/// Hides both indicators, then shows one only when the app is online and the tale is locked.
	/// AppVipType 1 shows and starts the VipTimer, 2 and 4 show the lock, and any other value
	/// leaves both hidden.
	/// </summary>
	public void CheckForPaymentStatus(){

		if (IamKidoz)
			return;

		Timer.SetActive(false);
		Lock.SetActive(false);
		
		if (!AppMaster.OfflineMode && AppMaster.CheckTaleIsLocked(taleId))
		{			
			if (AppMaster.Config.AppVipType == 1)
			{
				Timer.SetActive(true);
				Timer.GetComponent<VipTimer>().StartTimer();
			}
			else if(AppMaster.Config.AppVipType == 2)
			{
				Lock.SetActive(true);
			}
			else if(AppMaster.Config.AppVipType == 4)
			{
				Lock.SetActive(true);
            }
        }
    }
	//===============================//
	// Test for WIFI and  Bundles
	//===============================//
	
	public void InternetStatusChanged()
	{

		if (IamKidoz) {
			return;
		}
		// myAnimator is assigned in Awake. While it is null, the call is retried each second
		// through SetTimeout instead of touching the animator.
		if(myAnimator==null){
			AppMaster.SetTimeout(()=>{
				InternetStatusChanged();
			},1f);
			return;
		}
		if(AppMaster.OfflineMode)
		{
			// An uncached button in offline mode shows the wifi icon, returns to its small
			// saturated state and has any pending collapse cancelled, so it cannot stay armed.
			if(!iHaveCachedMyStuff)
			{
				Wifi.SetActive(true);
				myAnimator.ResetTrigger("Desaturate");
				myAnimator.SetTrigger("Saturate");
				myAnimator.ResetTrigger("ScaleUp");
				myAnimator.SetTrigger("ScaleDown");
				StopCoroutine("waitForCollapse");
				iHaveBeenClicked = false;
			}
		}
		if(!AppMaster.OfflineMode)
		{
			// Back online, the wifi icon goes and any greying left by another button's tap is
			// undone.
			Wifi.SetActive(false);
			myAnimator.ResetTrigger("Desaturate");
			myAnimator.SetTrigger("Saturate");
		}
		// Rechecked because offline mode hides both the lock and the timer.
		CheckForPaymentStatus();
		
		// A load that failed for lack of network is retried, waiting its turn like any other load.
		if(IDidNotLoadMyStuffBecauseOfTheInternet)
		{
			PrepareToLoadStuff();
		}
	}
	
	/// <summary>
	/// Called by the tale list to hide buttons on pages that are off screen; a button that is still
	/// loading stays active so its download can finish.
	/// </summary>
	public void TrySettingInactiveIfIsNotLoading()
	{
		if (IamKidoz) {
			return;
		}
		if(!CurrentlyLoadingStuff)
		{
			gameObject.SetActive(false);
		}
	}
	
	public void ClickButton()
	{
		if (IamKidoz) {
			return;
		}
		// Taps do nothing until a load attempt has ended.
		if(!iHaveLoadedMyStuff) return;
		
		// An uncached tale cannot play offline. The wifi tooltip is opened on the two scenes that
		// have that button, and the no-internet popup is shown in every case.
		if(AppMaster.OfflineMode && !iHaveCachedMyStuff)
		{
			//Show wifi icon's tooltip
			
			if(AppMaster.CurrentLevel == "mainMenu" || AppMaster.CurrentLevel == "characterHouse")
			{
				GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");

				if(AppMaster.CurrentLevel == "mainMenu")
					ScriptController.GetComponent<Controller_mainMenu>().WifiButton.GetComponent<WifiButtonBehaviour>().Tooltip.SetActive(true);
				else
					ScriptController.GetComponent<Controller_characterHouse>().WifiButton.GetComponent<WifiButtonBehaviour>().Tooltip.SetActive(true);
			}
			
			AppMaster.Instance.ShowNoInternetPopup("offline-mode-tale");
			return;
		}

		if(!AppMaster.OfflineMode)
		{
			// With AppVipType 2 and a nonzero UserCurrency, the lock check is skipped and only the
			// play icon is hidden. Otherwise a locked tale opens the subscription popup and the
			// tap ends.
			if(AppMaster.Config.AppVipType == 2 && AppMaster.Config.UserCurrency != 0)
			{
				PlayIcon.SetActive(false);
			}
			else 
			{
				if(AppMaster.CheckTaleIsLocked(taleId))
				{
					Debug.Log(333333333333);
					AppMaster.Instance.ShowPopup("SubscriptionPopup");
					return;
				}
			}
		}

		if(iHaveBeenClicked)
		{
			// Second tap: the tale id and the next level are stored in AppMaster before the
			// curtain closes, so the player scene knows what to load.
			AppMaster.Config.tale_to_play = taleId;
			
			GameObject SceneLoader = GameObject.Find("SceneLoader");
			AppMaster.LevelToLoad = "talePlayer";
			SceneLoader.GetComponent<SceneLoader>().closeCurtain(null);

			if(IsFirstPageTale && AppMaster.TaleListIsRandomized)
			{
				Hashtable data = new Hashtable();
				data["id"] = taleId.ToString();
				AppMaster.FTAjax.Get(null,data,"randomized_tale_played",false,null,string.Empty);
			}
			// Stops coroutines on every tale button, so a pending collapse or a loading poll does
			// not run during the scene change.
			foreach(GameObject TaleButton in GameObject.FindGameObjectsWithTag("TaleButton"))
			{
				TaleButton.GetComponent<TaleButtonBehaviour>().StopAllCoroutines();
			}
		}
		else
		{
			// The first tap speaks the title, shrinks and greys every other button and enlarges
			// this one until waitForCollapse undoes it. A title whose download failed has no
			// lipsync, so the parrot does not say it.
			if(lipsync != null)
				AppMaster.Parrot.sayTaleTitle(lipsync["lipsync"], mySound);
			
			GameObject[] TaleButtons = GameObject.FindGameObjectsWithTag("TaleButton");
			// Every other button is shrunk, greyed and disarmed and its collapse timer is
			// cancelled, so only one button is armed at a time.
			foreach(GameObject TaleButton in TaleButtons)
			{
				if(TaleButton.GetComponent<TaleButtonBehaviour>().taleId != taleId)
				{
					TaleButton.GetComponent<TaleButtonBehaviour>().myAnimator.ResetTrigger("ScaleUp");
					TaleButton.GetComponent<TaleButtonBehaviour>().myAnimator.SetTrigger("ScaleDown");
					TaleButton.GetComponent<TaleButtonBehaviour>().myAnimator.ResetTrigger("Saturate");
					TaleButton.GetComponent<TaleButtonBehaviour>().myAnimator.SetTrigger("Desaturate");
					
					TaleButton.GetComponent<TaleButtonBehaviour>().StopCoroutine("waitForCollapse");
					TaleButton.GetComponent<TaleButtonBehaviour>().iHaveBeenClicked = false;
				}
				
				
			}
			
			myAnimator.ResetTrigger("Desaturate");
			myAnimator.SetTrigger("Saturate");
			myAnimator.ResetTrigger("ScaleDown");
			myAnimator.SetTrigger("ScaleUp");
			iHaveBeenClicked = true;
			// Started by name so that the StopCoroutine("waitForCollapse") calls elsewhere can
			// cancel it.
			StartCoroutine("waitForCollapse");
		}
	}
	
	/// <summary>
	/// After collapseDelay, re-saturates the other buttons (except uncached ones in offline mode,
	/// which stay grey) and then collapses this one, ending the window for the second tap.
	/// </summary>
	public IEnumerator waitForCollapse()
	{
		yield return new WaitForSeconds(collapseDelay);
		
		GameObject[] talesButtons = GameObject.FindGameObjectsWithTag("TaleButton");
		foreach(GameObject btn in talesButtons)
		{
			if(btn.GetComponent<TaleButtonBehaviour>().taleId != taleId)
			{
				if(!AppMaster.OfflineMode || (AppMaster.OfflineMode && btn.GetComponent<TaleButtonBehaviour>().iHaveCachedMyStuff))
				{
					btn.GetComponent<TaleButtonBehaviour>().myAnimator.ResetTrigger("Desaturate");
					btn.GetComponent<TaleButtonBehaviour>().myAnimator.SetTrigger("Saturate");
				}
			}
		}
		
		ForceCollapse();
	}
	
	/// <summary>
	/// Returns the button to its small saturated state and disarms it. The list calls this on every
	/// button before each scroll.
	/// </summary>
	public void ForceCollapse()
	{
		if (IamKidoz) {
			return;
		}
		myAnimator.ResetTrigger("Desaturate");
		myAnimator.SetTrigger("Saturate");
		myAnimator.ResetTrigger("ScaleUp");
		myAnimator.SetTrigger("ScaleDown");
		iHaveBeenClicked = false;
	}
	
	/// <summary>
	/// Returns true and applies the sprite when Config already has this tale's thumbnail; false
	/// means it must still be downloaded.
	/// </summary>
	public bool TrySettingLoadedImage()
	{

		if (IamKidoz) {
			return true;
		}
		if(AppMaster.Config.talesThumbs.ContainsKey(taleId.ToString()))
		{
			SetThumbImage(AppMaster.Config.talesThumbs[taleId.ToString()]);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Applies the sprite to each child Image named "TaleImage" and fires the loaded triggers. If
	/// there is no such child, imageIsSet stays false.
	/// </summary>
	public void SetThumbImage(Sprite newSprite){

		if (IamKidoz) {
			return;
		}
		Image[] allImgs = GetComponentsInChildren<Image>();
		
		foreach (Image img in allImgs)
        {
			if(img.name == "TaleImage")
			{
				img.sprite = newSprite;
				imageIsSet = true;
				myAnimator.SetTrigger("PreloaderLoaded");
				Loader.GetComponent<Animator>().SetTrigger("PreloaderLoaded");
			}
		}
	}
	
	/// <summary>
	/// Copies the shared lipsync JSON for this tale; returns false when Config has none yet.
	/// </summary>
	public bool TrySettingLipsync()
	{
		if (IamKidoz) {
			return true;
		}
		if(AppMaster.Config.talesLipsync.ContainsKey(taleId.ToString()))
		{
			lipsync = AppMaster.Config.talesLipsync[taleId.ToString()];
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Copies the shared title sound for this tale; returns false when Config has none yet.
	/// </summary>
	public bool TrySettingSound()
	{
		if (IamKidoz) {
			return true;
		}
		if(AppMaster.Config.taleTitleSounds.ContainsKey(taleId.ToString()))
		{
			mySound = AppMaster.Config.taleTitleSounds[taleId.ToString()];
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Loads at once only when continue_loading_tales is set and no other button is loading.
	/// Otherwise it checks again every 0.15 s until both hold or the coroutine is stopped.
	/// </summary>
	public void PrepareToLoadStuff()
	{
		if (IamKidoz) {
			return;
		}
		if(AppMaster.continue_loading_tales && !AppMaster.TaleButtonLoading)
		{	
			LoadStuff();
		}
		else
		{
			StartCoroutine("WaitForLoading");
		}
	}

	private IEnumerator WaitForLoading()
	{
		yield return new WaitForSeconds(0.15f);
		PrepareToLoadStuff();
	}
	
	/// <summary>
	/// Decides whether the whole tale can play offline. It needs a nonzero cookie
	/// tale_has_responce_data_&lt;id&gt; and the _sound bundle cached at the stored version. For
	/// any tale other than single_tale_id, every _packN bundle must be cached too. A true result is
	/// remembered; a false one is worked out again next call.
	/// </summary>
	public bool CheckForCachedData()
	{
		if (IamKidoz) {
			return true;
		}
		if(iHaveCachedMyStuff){
			Debug.Log ("I HAVE FUCKING CACHED EVERYTHING BRO");
			return true;
		}
		
		int tale_has_responce_data = FTUtilites.getCookieInt ("tale_has_responce_data_"+taleId);
		
		bool hasData = (tale_has_responce_data != 0);
		
		if(!hasData) return false;
		
		// Base path shared by the _sound and _packN bundle names appended below.
		string assetBundlePath = AppMaster.Config.cdnPathBundles + "appAssets/bundles/" + AppMaster.Config.bundlePrefix + "_" + AppMaster.Config.platform_for_bundles + "_tale_" + AppMaster.Config.instanceId + "_" + taleId.ToString();
		int bundle_version = FTUtilites.getCookieInt ("tale_bundle_version_" + taleId);
		
		bool AreMainBundlesCached = false;
		if(Caching.IsVersionCached(assetBundlePath+"_sound.Bundle", bundle_version)){
			AreMainBundlesCached = true;
		}
		
		if(!AreMainBundlesCached) return false;
		
		
		if(taleId != AppMaster.Config.single_tale_id){
			
			int bundlesCount = FTUtilites.getCookieInt ("tale_bundles_count_" + taleId);
			
			// When the count or the version cookie is zero, both come from the saved raw response
			// instead. For example, 25 slides at 10 slides per bundle gives CeilToInt(2.5) = 3
			// packs, and the version comes from bundle_created.
			if(bundlesCount == 0 || bundle_version == 0)
			{
				string tale_raw_responce_data = FTUtilites.getCookieString ("tale_raw_responce_data_"+taleId);
				JSONNode tale_responce_data =JSON.Parse(tale_raw_responce_data);
				bundlesCount = Mathf.CeilToInt(tale_responce_data["tale_data"].Count / (float)AppMaster.Config.TaleBundlesSlidesPerBundle);
				bundle_version = tale_responce_data["bundle_created"].AsInt;
			}
			
			//check additonal bundles if they are cachded
			for(int i = 1; i<=bundlesCount; i++)
			{		
				if(Caching.IsVersionCached(assetBundlePath+"_pack"+i+".Bundle", bundle_version)){
					
				}
				else
				{
					return false;
				}
			}
		}
		
		
		iHaveCachedMyStuff = true;
		
		return true;
	}

	public void LoadStuff()
	{
		if (IamKidoz) {
			return;
		}
		// Runs once per button, or again after a network failure, and never while a download is in
		// progress.
		if((iHaveLoadedMyStuff && !IDidNotLoadMyStuffBecauseOfTheInternet) || CurrentlyLoadingStuff) return;
		
		// A load that failed for lack of network already counted in talesLoaded, so the count is
		// taken back when its retry starts to keep it from being counted twice.
		if(IDidNotLoadMyStuffBecauseOfTheInternet)
			AppMaster.talesLoaded--;
		
		// Takes the shared loading flag so that queued buttons keep polling in PrepareToLoadStuff.
		AppMaster.TaleButtonLoading = true;
		
		bool LoadTaleTitle = false;
		
		// All three Try calls run even after one fails, so any shared asset that exists is
		// applied. One missing asset is enough to download the title bundle.
		if(!TrySettingLoadedImage())
		{
			LoadTaleTitle = true;
		}
		
		if(!TrySettingLipsync())
		{
			LoadTaleTitle = true;	
		}
		
		if(!TrySettingSound())
		{
			LoadTaleTitle = true;
		}
		
		if(LoadTaleTitle)
		{
			DownloadTaleTitleAndCache();
		}
		else
		{
			// Everything came from Config, so the load finishes here: the flag is released and the
			// tale is counted without a download.
			AppMaster.TaleButtonLoading = false;
			AppMaster.talesLoaded++;
			iHaveLoadedMyStuff = true;
		}
	}
	
	private void DownloadTaleTitleAndCache()
	{
		if (IamKidoz) {
			return;
		}
		CurrentlyLoadingStuff = true;
		
		// Title bundle path: same base as the tale bundles, with _title_ in place of _tale_.
		BundleUrl = AppMaster.Config.cdnPathBundles + "appAssets/bundles/" + AppMaster.Config.bundlePrefix + "_" + AppMaster.Config.platform_for_bundles + "_title_" + AppMaster.Config.instanceId + "_" + taleId + ".Bundle";

		AppMaster.FTBundle.Download(BundleUrl, bundleVersion, "DownloadTaleTitleBundle",(AssetBundle bundle)=>{
			// The download can finish after the button has been destroyed, so the coroutine only
			// starts when the button still exists.
			if(this != null)
				StartCoroutine(LoadDataFromBundle(bundle));
		}, new Dictionary<string, System.Action>(){
			{"OnError",()=>{
				// A failed download still counts the tale as loaded and releases the shared flag,
				// so the buttons waiting behind it can go on; the flag set here marks it for a
				// retry.
				IDidNotLoadMyStuffBecauseOfTheInternet = true;
				SetTaleLoadedAndAddToLoaderPercentage();
			}}
		});
	}
	
	/// <summary>
	/// Loads only the assets still missing, one after another and asynchronously, then stores each
	/// one in the shared Config dictionaries for other buttons.
	/// </summary>
	IEnumerator LoadDataFromBundle(AssetBundle bundle) {
		
		AssetBundleRequest request;
		
		if(!imageIsSet){
			request = bundle.LoadAssetAsync("tale_thumb_" + taleId, typeof(Texture2D));
			yield return request; // wait for load, then continue below

			Texture2D newTexture = request.asset as Texture2D;

			// Checks the shared dictionary again after the async wait; if an entry appeared in the
			// meantime, that entry is used and the new texture is dropped.
			if(!TrySettingLoadedImage())
			{
				// The sprite covers a 283×283 pixel rect from the texture's lower-left corner,
				// with a centred pivot and 100 pixels per unit.
				Sprite newThumbSprite = Sprite.Create (newTexture, new Rect (0, 0, 283, 283), new Vector2 (0.5f, 0.5f), 100);
				
				SetThumbImage(newThumbSprite);
				
				// The guard keeps the first sprite stored for a tale if one was added in the
				// meantime.
				if(!AppMaster.Config.talesThumbs.ContainsKey(taleId.ToString()))
				{
					AppMaster.Config.talesThumbs.Add(taleId.ToString(), newThumbSprite);
				}
			}
		}
		
		if(mySound == null){
			request = bundle.LoadAssetAsync("tale_title_" + taleId, typeof(AudioClip));
			yield return request; // wait for load, then continue below
			
			AudioClip titleSound = request.asset as AudioClip;
			
			mySound = titleSound;
			
			if(!AppMaster.Config.taleTitleSounds.ContainsKey(taleId.ToString()))
			{
				AppMaster.Config.taleTitleSounds.Add(taleId.ToString(), titleSound);
			}
		}
		
		if(lipsync == null){
			request = bundle.LoadAssetAsync("tale_meta_" + taleId, typeof(TextAsset));
			yield return request; // wait for load, then continue below

			TextAsset taleMeta = request.asset as TextAsset;
			
			JSONNode taleMetaData = JSON.Parse(taleMeta.text);
			lipsync = taleMetaData;
			
			if(!AppMaster.Config.talesLipsync.ContainsKey(taleId.ToString()))
			{
				AppMaster.Config.talesLipsync.Add(taleId.ToString(), taleMetaData);
			}
		}
		// Counting the tale clears CurrentlyLoadingStuff and the shared flag; the bundle at
		// BundleUrl is disposed only after all three assets are read.
		SetTaleLoadedAndAddToLoaderPercentage();
		
		IDidNotLoadMyStuffBecauseOfTheInternet = false;

		AppMaster.FTBundle.Dispose (BundleUrl, true);
	}
	
	/// <summary>
	/// Marks the load done and releases the shared flag. While talesLoaded is at most
	/// tales_per_page, each tale adds an equal share of TalesLoadedTotalPercent to the loading bar.
	/// For example, 8 tales to preload and 40 percent in total give 5 per tale. The tale count is
	/// the active page's count when preload_single_tale_page is set, otherwise every tale in
	/// tales_data.
	/// </summary>
	private void SetTaleLoadedAndAddToLoaderPercentage()
	{
		if (IamKidoz) {
			return;
		}
		AppMaster.talesLoaded++;
		
		iHaveLoadedMyStuff = true;
		
		CurrentlyLoadingStuff = false;
		
		AppMaster.TaleButtonLoading = false;
		
		if(AppMaster.talesLoaded <= AppMaster.Config.tales_per_page)
		{
			if(AppMaster.Config.loader != null)
			{
				int TalesCountToPreloadFrist = AppMaster.Config.preload_single_tale_page ? AppMaster.Config.active_page_tales_count : AppMaster.Config.tales_data.Count;
				
				float newLoaderPercent = (1f / TalesCountToPreloadFrist) * AppMaster.Config.TalesLoadedTotalPercent;
				
				Debug.Log("Button Here ");
				Debug.Log(newLoaderPercent);
				
				AppMaster.Config.loader.addPercentToLoadingBar(newLoaderPercent);
			}
		}
	}
	
	/// <summary>
	/// Only removes the indicators; it never shows them again. That is left to
	/// CheckForPaymentStatus.
	/// </summary>
	public void CheckForVip () {
		if (IamKidoz) {
			return;
		}
		if(AppMaster.Config.AppVipType != 0 && AppMaster.Config.IsVip)
		{
			RemoveLocks();
		}
	}
	
	public void RemoveLocks ()
	{
		if (IamKidoz) {
			return;
		}
		Timer.SetActive(false);
		Lock.SetActive(false);
	}
}
