/*
 * Sets up the single-tale start screen. Start lays out the background, title and buttons from the
 * screen's aspect ratio, and it returns early unless the app is a single tale. Init can add the
 * games prefab and, unless single_tale_screen_ready is already set, downloads the title bundle
 * while feeding the last 20% of the loading bar. LoadDataFromBundle stores the title sound and
 * meta JSON in Config dictionaries keyed by tale id, and MenuAfterLoadingActions reads those
 * entries, so they must exist first. Update places the title image once SingleTaleTitleData
 * arrives, and PlayTheTale switches to the player scene through the curtain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;

public class Controller_singleTale : MonoBehaviour {
	public GameObject MainMenuCanvas,
					  SingleTaleControls,
					  SingleTalePlay,
					  SingleTaleGamePuzzle,
					  SingleTaleGameMix,
					  SingleTaleTitle,
					  GamesPrefab
					  ;

	public int taleBundleVersion;

	public AudioClip titleSound;
    bool downloadInProgress;
    bool titleDownloadInProgress;
    /// <summary>
    /// This holds the loading-bar percentage this class has already given; each update passes on
    /// only the difference.
    /// </summary>
    float totalProgress;
    WWW www;
    WWW www2;
    /// <summary>
    /// The tablet offsets are set here; the phone offsets below have no initializer and start at 0.
    /// </summary>
    float titleTopOffsetTablet = -70f;
    float playBottomOffsetTablet = -150f;
    float titleTopOffsetPhone;
    float playBottomOffsetPhone;
    /// <summary>
    /// This is the percentage of the extra screen height given to the loader background, with the
    /// rest going to content.
    /// </summary>
    float loaderImageSafeZone = 50f;
    private string BundleUrl;
    private bool StartedUpdatingCamera;
    private bool TitleLoaded;

    /// <summary>
    /// The bundle URL joins the CDN path, prefix, platform, instance id and tale id. Download gets
    /// the bundle version, a Start hook, a completion callback and OnDownloadUpdate for progress.
    /// </summary>
    private void DownloadTaleTitleAndCache(){
        BundleUrl = AppMaster.Config.cdnPathBundles + "appAssets/bundles/" + AppMaster.Config.bundlePrefix + "_" + AppMaster.Config.platform_for_bundles + "_title_" + AppMaster.Config.instanceId + "_" + AppMaster.Config.single_tale_id + ".Bundle";
        var optional_actions = new Dictionary<string, Action>() {
            {"Start", () => {
                // Start jumps the bar to 80% of TalesLoadedTotalPercent; for example, with a total
                // of 50 and totalProgress at 10, it adds 30.
                float end_point = 0.8f * AppMaster.Config.TalesLoadedTotalPercent;
                float addingValue = end_point - totalProgress;
                AppMaster.Config.loader.addPercentToLoadingBar(addingValue);
                totalProgress = end_point;
                titleDownloadInProgress = true;
            }}
        };
        Action<AssetBundle> callback = (AssetBundle bundle) => {
           StartCoroutine("LoadDataFromBundle", bundle);
        };
        AppMaster.FTBundle.Download(BundleUrl, AppMaster.Config.single_tale_bundle_version, "DownloadSingleTaleBundle", callback, optional_actions, OnDownloadUpdate);
    }

    public void OnDownloadUpdate(float Progress){
        if(titleDownloadInProgress){
            // Progress from 0 to 1 fills the last 20%; with a total of 50 and Progress at 0.5, the
            // bar reaches 40 + 5 = 45.
            float end_point = Progress * 0.2f * AppMaster.Config.TalesLoadedTotalPercent + 0.8f * AppMaster.Config.TalesLoadedTotalPercent;
            float value = end_point - totalProgress;
            AppMaster.Config.loader.addPercentToLoadingBar(value);
            totalProgress = end_point;
        }
    }

    IEnumerator LoadDataFromBundle(AssetBundle bundle){
        // Clearing the flag first stops OnDownloadUpdate from moving the bar once loading has
        // started.
        titleDownloadInProgress = false;

        AssetBundleRequest request = bundle.LoadAssetAsync("tale_title_" + AppMaster.Config.single_tale_id, typeof(AudioClip));
        yield return request;
        titleSound = request.asset as AudioClip;
        // Entries are keyed by the tale id as a string, and an existing entry is kept rather than
        // replaced.
        if(!AppMaster.Config.taleTitleSounds.ContainsKey(AppMaster.Config.single_tale_id.ToString())){
            AppMaster.Config.taleTitleSounds.Add(AppMaster.Config.single_tale_id.ToString(), titleSound);
        }
        
        request = bundle.LoadAssetAsync("tale_meta_" + AppMaster.Config.single_tale_id, typeof(TextAsset));
        yield return request;
        TextAsset taleMeta = request.asset as TextAsset;
        // The meta file is parsed and stored whole; MenuAfterLoadingActions later reads its
        // "lipsync" node.
        JSONNode taleMetaData = JSON.Parse(taleMeta.text);
        if(!AppMaster.Config.talesLipsync.ContainsKey(AppMaster.Config.single_tale_id.ToString())){
            AppMaster.Config.talesLipsync.Add(AppMaster.Config.single_tale_id.ToString(), taleMetaData);
        }
        
        // The bundle is released only after both assets are loaded, and the ready flag is set last
        // so Init skips the download next time.
        AppMaster.FTBundle.Dispose(BundleUrl);
        AppMaster.Config.single_tale_screen_ready = true;
    }

    public void Init(){
        if(AppMaster.Config.GamesEnabled){
            // The games prefab is created here, and the Mix and Puzzle buttons are wired to its
            // StartMixAndMatch and StartPuzzle.
            GameObject GO_GamesPrefab = Instantiate(GamesPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            GO_GamesPrefab.GetComponent<GamesController>().IAmInCharacterHouse = false;
            GO_GamesPrefab.name = "GamesWrapper";
            GO_GamesPrefab.GetComponent<GamesController>().Init();

            SingleTaleGameMix.GetComponent<Button>().onClick.AddListener(GO_GamesPrefab.GetComponent<GamesController>().StartMixAndMatch);
            SingleTaleGamePuzzle.GetComponent<Button>().onClick.AddListener(GO_GamesPrefab.GetComponent<GamesController>().StartPuzzle);
        }
        if(!AppMaster.Config.single_tale_screen_ready){
            DownloadTaleTitleAndCache();
        }
	}

    void Update(){
        // Once Start has run, the camera setup is repeated every frame.
        if(StartedUpdatingCamera){
            FTUtilites.setupCamera();
        }
        // TitleLoaded is set before the load so this block runs once, on the first frame
        // SingleTaleTitleData is non-null.
        if(!TitleLoaded && AppMaster.Config.SingleTaleTitleData != null){
            TitleLoaded = true;
            string imgUrl = AppMaster.Config.cdnPath + AppMaster.Config.SingleTaleTitleData["folder"].Value + "/title_" + AppMaster.Config.instanceId + ".png";
            float Width = AppMaster.Config.SingleTaleTitleData["size"]["w"].AsFloat;
            float Height = AppMaster.Config.SingleTaleTitleData["size"]["h"].AsFloat;
            // A width or height of 0 means there is no usable size, so the title object is
            // destroyed instead of loaded.
            if(Width != 0 && Height != 0){
                AppMaster.FTAjax.LoadImage(SingleTaleTitle, new Vector2(Width,Height), imgUrl);
                SingleTaleTitle.GetComponent<RectTransform>().sizeDelta = new Vector2(Width, Height);
            }else{
                Destroy(SingleTaleTitle);
            }
        }
    }

    public void MenuAfterLoadingActions(){
        AppMaster.FTAjax.Get(null, null, "app_loaded");
        // This looks up entries that LoadDataFromBundle adds, so it depends on the title bundle
        // having loaded.
        AppMaster.Parrot.sayTaleTitle(AppMaster.Config.talesLipsync[AppMaster.Config.single_tale_id.ToString()]["lipsync"], AppMaster.Config.taleTitleSounds[AppMaster.Config.single_tale_id.ToString()]);
    }

    public void PlayTheTale(){
        AppMaster.Config.tale_to_play = AppMaster.Config.single_tale_id;

        GameObject SceneLoader = GameObject.Find("SceneLoader");
        // The target scene is set before closeCurtain, which is expected to act on
        // AppMaster.LevelToLoad.
        AppMaster.LevelToLoad = "talePlayer";
        SceneLoader.GetComponent<global::SceneLoader>().closeCurtain();
    }

    public void sayTutorial()
    {
    	// With games enabled, the voice line pops all three buttons; without games, only the play
    	// button pops.
    	if(AppMaster.Config.GamesEnabled){
	        List<Action> actions = new List<Action> {
	            () => { SingleTalePlay.GetComponent<Animator>().SetTrigger("PopIt");},
	            () => { SingleTaleGamePuzzle.GetComponent<Animator>().SetTrigger("PopIt");},
	            () => { SingleTaleGameMix.GetComponent<Animator>().SetTrigger("PopIt");}
	        };
	        AppMaster.Parrot.PlaySound("singleTaleAppLoaded", actions);
	    }else{
            List<Action> actions = new List<Action> {
                () => { SingleTalePlay.GetComponent<Animator>().SetTrigger("PopIt");}
            };
            AppMaster.Parrot.PlaySound("singleTaleAppLoadedNoGames", actions);
        }
    }
	// Use this for initialization
	void Start () {
        FTUtilites.setupCamera();
        StartedUpdatingCamera = true;

		// Config is initialised after the first camera setup, and layout is done only for
		// single-tale apps.
		AppMaster.Config.Init();
        if(!AppMaster.Config.is_single_tale){
            return;
        }

		float k = 2048 / FTUtilites.screenW;
        MainMenuCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(2048,FTUtilites.screenH * k);
        
        // d is the canvas height at 2048 width: a 2048x1536 screen gives 1536 and ExtraTop 0,
        // while 1920x1080 gives d 1152, ExtraTop 384 and ExtraBottom 192.
        float d = (2048f * FTUtilites.screenH) / FTUtilites.screenW;
        float ExtraTop = 1536 - d;
        float ExtraBottom = ExtraTop == 0 ? 0 : ExtraTop / 2;
        float t = ExtraTop * (loaderImageSafeZone/100f);
        GameObject MainMenuBgr = GameObject.Find("MainMenuBgr");
        MainMenuBgr.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("loaderImage");
        MainMenuBgr.GetComponent<Transform>().localScale = new Vector3(1,1);
        // With t = ExtraTop * 0.5, the 1920x1080 case gives t 192 and y (192 - 192) / 100 = 0.
        MainMenuBgr.GetComponent<Transform>().localPosition = new Vector3(0, ((t - ExtraBottom) / 100f));

        float playBottomOffset,titleTopOffset;
        // ExtraHeight is d above 1152; on 2048x1536 it is 384, split into LoaderBottom 192 and
        // ExtraContent 192.
        float ExtraHeight = ((d == 1152f) ? 0 : d - 1152);
        float LoaderBottom = ExtraHeight * loaderImageSafeZone/100f;
        float ExtraContent = ExtraHeight * (1 - (loaderImageSafeZone/100f));
        // A width/height ratio up to 1.4 uses the tablet offsets: 2048x1536 (1.33) gives
        // playBottomOffset 192 - 150 = 42 and titleTopOffset -192 + 70 = -122.
        if((FTUtilites.screenW / FTUtilites.screenH) <= 1.4f){
            playBottomOffset = ExtraContent + playBottomOffsetTablet;
            titleTopOffset = -LoaderBottom - titleTopOffsetTablet;
        }else{
            playBottomOffset = ExtraContent + playBottomOffsetPhone;
            titleTopOffset = -LoaderBottom - titleTopOffsetPhone;
        }
        
        SingleTaleControls.SetActive(true);
        
        SingleTaleTitle.GetComponent<RectTransform>().anchoredPosition = new Vector3(0,titleTopOffset);

        // The height is read before the game buttons are shrunk below, so placement uses the
        // unscaled height.
        float ControllerHeight = SingleTaleGameMix.GetComponent<RectTransform>().sizeDelta.y;

        // Both game buttons are scaled in width and height by this factor, to about 72%.
        float gameButtonScale = 0.7236068f;
        SingleTalePlay.GetComponent<Image>().sprite = Resources.Load<Sprite>("play-btn");
        SingleTalePlay.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, playBottomOffset + (ControllerHeight / 2));
        if(AppMaster.Config.GamesEnabled){
            SingleTaleGamePuzzle.GetComponent<Image>().sprite = Resources.Load<Sprite>("puzzle-btn");
            SingleTaleGameMix.GetComponent<Image>().sprite = Resources.Load<Sprite>("mix-btn");
            SingleTaleGameMix.GetComponent<RectTransform>().anchoredPosition = new Vector3(-400f, playBottomOffset+(ControllerHeight / 2));
            SingleTaleGamePuzzle.GetComponent<RectTransform>().anchoredPosition = new Vector3(400f, playBottomOffset+(ControllerHeight / 2));
            SingleTaleGameMix.GetComponent<RectTransform>().sizeDelta = new Vector3(SingleTaleGameMix.GetComponent<RectTransform>().sizeDelta.x * gameButtonScale,SingleTaleGameMix.GetComponent<RectTransform>().sizeDelta.y * gameButtonScale);
            SingleTaleGamePuzzle.GetComponent<RectTransform>().sizeDelta = new Vector3(SingleTaleGamePuzzle.GetComponent<RectTransform>().sizeDelta.x * gameButtonScale,SingleTaleGamePuzzle.GetComponent<RectTransform>().sizeDelta.y * gameButtonScale);
        }else{
            SingleTaleGameMix.SetActive(false);
            SingleTaleGamePuzzle.SetActive(false);
        }
    }

    public void OnCurtainOpen(){
        AppMaster.Config.tale_to_play = AppMaster.Config.single_tale_id;
        FTUtilites.LogAnalyticsEvent("SingleTaleMenu");
        AppMaster.Config.AppBundleHasBeenLoadedAtLeastOnce = true;
        // The flag is also stored in a cookie so it persists beyond this Config instance.
        FTUtilites.setCookie("AppBundleHasBeenLoadedAtLeastOnce", 1);
    }
}
