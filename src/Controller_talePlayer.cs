/*
 * Plays a tale as a run of full-screen slides with a sound clip and subtitles, timed by the wall
 * clock. Start builds the base path of the downloadable packs and asks the server for the tale
 * data. TaleDataLoaded then downloads the first slide pack and the sound pack, while Update fills
 * the loading bar until both are in. After the curtain opens, OnCurtainOpen starts the clock and
 * the sound through Roll, then queues the remaining packs one at a time. Each frame Update turns
 * the clock into a slide and draws it. If that slide's pack is missing, it pauses and moves the
 * pack up the queue. It reports progress in tenths and leaves the scene once the end is reached.
 * The static fields taleData, startTime, state and taleObjectsContainer are shared with the static
 * Roll and setSafeZones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class Controller_talePlayer : MonoBehaviour
{
    public GameObject thePrefab;
    public GameObject container;
    public GameObject BottomBar;
    public GameObject slider;
    public GameObject BackButton;
    public GameObject talePlayerCanvas;
    public GameObject PlayButton;
    public GameObject SoundButton;
    public GameObject SubsButton;
    public GameObject SwipeControlsButton;
    public GameObject TaleText;
    public GameObject TaleTextWrapper;
    public GameObject TaleTextPositioner;
    public GameObject Preloader;
    public Sprite spritePlay;
    public Sprite spritePause;
    public Sprite spriteSubsOn;
    public Sprite spriteSubsOff;
    public Sprite spriteMute;
    public Sprite spriteUnmute;
    public Sprite spriteSwipeOn;
    public Sprite spriteSwipeOff;

    public GameObject SubtitlesTooltip;
    public GameObject SubtitlesTTTitle;
    public GameObject SubtitlesTTDescription;
    public GameObject SwipeTooltip;
    public GameObject SwipeTTTitle;
    public GameObject SwipeTTDescription;

    public GameObject PrevSlideButton;
    public GameObject NextSlideButton;

    /// <summary>
    /// Static so that the static helpers deactivateAllTaleObjectsBut, findTaleObject and
    /// setSafeZones can reach the slide container that Start assigns.
    /// </summary>
    public static GameObject taleObjectsContainer;
    public static GameObject BottomBarContainer;

    /// <summary>
    /// Takes the values "none", "loading", "loaded", "play", "pause" and "finished". Update only
    /// renders in "play" and "pause", or when a render is forced.
    /// </summary>
    public static string state = "none";

    /// <summary>
    /// The UTC moment at which tale time zero would have been. Update gets curTaleTime as now minus
    /// this value, so resuming or seeking moves it back by the wanted tale time instead of storing
    /// a running counter.
    /// </summary>
    private static DateTime startTime;
    private bool downloadInProgress = false;
    private bool SoundDownloadInProgress = false;
    private float curTaleTime = 0;
    private bool subsAreOn = true;
    private bool soundOn = true;
    private AudioClip taleSound;
    private SceneLoader loader;
    private JSONArray images;
    private int objectsToLoad;
    private bool soundLoaded;
    private bool firstBundleLoaded;
    private static JSONNode taleData;
    private static bool safeZonesSet = false;
    public bool TaleControlsVisible = false;
    /// <summary>
    /// Maps each tenth of the tale, 1 to 9, to whether it has been reported. With no key 0, the
    /// first tenth is never reported.
    /// </summary>
    private Hashtable Checkpoints = new Hashtable();
    /// <summary>
    /// Starts at -1 so the first progress value differs from it, which starts the stall timer in
    /// Update.
    /// </summary>
    private float CurProgress = -1;
    private bool isPaused = false;
    private bool BundleIsCached = false;
    private bool SoundBundleIsCached = false;
    private JSONNode CurText;
    private AssetBundle theBundle;
    private bool forceRender = false;
    /// <summary>
    /// Unix seconds of the last change in loading progress, or of the last no-internet popup.
    /// </summary>
    private int LastTimeProgressChecked = 0;
    private bool BackgroundMusicIsOff = false;
    private bool PausedByMinimizing = false;
    private float AudioTimeWhenPaused = 0;
    private int TotalBundlesCount = 0;
    private string BundlesBasePath = "";
    private int SecondsNotLoadingBeforeNoInternetPopup = 10;
    /// <summary>
    /// Queue of slide pack ids still to download. Its head is the pack currently being downloaded,
    /// and the next download starts only when one finishes.
    /// </summary>
    private List<int> BundleDownloadOrder = new List<int>();
    private bool WaitingForSecondaryBundle = false;
    private int WaitingForBundleId = 0;
    /// <summary>
    /// Key 0 holds the sound pack and keys 1 and up hold slide packs. Update checks a pack's
    /// presence here before drawing its slides.
    /// </summary>
    private Dictionary<int, AssetBundleInfo> AssetBundles = new Dictionary<int, AssetBundleInfo>();
    /// <summary>
    /// When true, slides come from Resources and only the sound pack is downloaded.
    /// </summary>
    private bool PlayingTheSingleTale = false;
    private float DragStartPosition = 0f;
    /// <summary>
    /// A swipe must travel this percentage of the screen width to count.
    /// </summary>
    private float DragTresholdPercent = 25f;
    private bool DragStarted = false;
    private string FirstBundleUrl = "";
    private string SecondaryBundleUrl = "";
    private string AudioBundleUrl = "";
    private float WWWProgress = 0f;
    private float SoundWWWProgress = 0f;
    private bool CurrentlySwipingSlides = false;
    private bool ForceResume = false;
    private bool SwipeControlsVisible = false;
    private bool SwipeToNextSlide = false;
    private bool SwipeToPrevSlide = false;
    private bool SwipeControlsOn = true;
    private bool StartedUpdatingCamera;

    private void Start()
    {
                // The pack file names are this path plus "_pack1.Bundle", "_packN.Bundle" or
                // "_sound.Bundle".
                BundlesBasePath = AppMaster.Config.cdnPathBundles + 
                                  "appAssets/bundles/" + 
                                  AppMaster.Config.bundlePrefix + "_" + 
                                  AppMaster.Config.platform_for_bundles + "_tale_" + 
                                  AppMaster.Config.instanceId + "_" + 
                                  AppMaster.Config.tale_to_play;

        PlayingTheSingleTale = (AppMaster.Config.single_tale_id == AppMaster.Config.tale_to_play);

        Dictionary<string, string> eventParams = new Dictionary<string, string>() {
            { "TaleId", AppMaster.Config.tale_to_play.ToString() },
            { "TotalTalesPlayed", AppMaster.Config.total_tale_plays.ToString() }
        };
        FTUtilites.LogAnalyticsEvent("TalePlay", eventParams);

        taleObjectsContainer = container;
        BottomBarContainer = BottomBar;

        // The canvas is always 2048 units wide, and its height keeps the screen's aspect ratio.
        // For example, a 1024x768 screen gives a ratio of 2 and a height of 1536.
        float ratio = 2048f / FTUtilites.screenW;
        talePlayerCanvas.GetComponent<RectTransform>().sizeDelta = new Vector2(2048, FTUtilites.screenH * ratio);

        // Update shows the canvas once both the first pack and the sound have loaded.
        talePlayerCanvas.SetActive(false);

        // checkpoints
        for (int i = 1; i <= 9; i++)
        {
            Checkpoints.Add(i, false);
        }
                
        // Zeroes the horizontal offsets so that the bottom bar stretches across its parent.
        var taleObjectMax = BottomBar.GetComponent<RectTransform>().offsetMax;
        taleObjectMax.x = 0;
        var taleObjectMin = BottomBar.GetComponent<RectTransform>().offsetMin;
        taleObjectMin.x = 0;
        
        BottomBar.GetComponent<RectTransform>().offsetMax = taleObjectMax;
        BottomBar.GetComponent<RectTransform>().offsetMin = taleObjectMin;

        // Makes Update follow the download progress. safeZonesSet is static, so it is reset here
        // for the new tale.
        state = "loading";
        soundLoaded = false;
        firstBundleLoaded = false;
        safeZonesSet = false;
        FTUtilites.setupCamera(false);
        StartedUpdatingCamera = true;
        GameObject tmpLoad = GameObject.Find("SceneLoader");
        loader = tmpLoad.GetComponent<SceneLoader>();
        loader.enableLoadingBar();

        Hashtable data = new Hashtable();
        data["id"] = AppMaster.Config.tale_to_play;
        // check if we use credits and play locked tale
        if (AppMaster.Config.AppVipType == 2 && 
            AppMaster.CheckTaleIsLocked(AppMaster.Config.tale_to_play) && 
            AppMaster.Config.UserCurrency != 0) { 
            data["unlock"] = 1;
        }
        AppMaster.FTAjax.Get(TaleDataLoaded, data, "tale", true);

        if (AppMaster.Config != null && !AppMaster.Config.isTablet) {
            BackButton.GetComponent<RectTransform>().transform.localScale = AppMaster.Config.NonTabletButtonsLocalScale;
        }
        // In video-record mode the bar and back button go to the same hidden positions
        // HideTaleControls uses. ShowTaleControls does nothing in this mode, so they stay hidden.
        if (AppMaster.Config._videorecord)
        {
            var _position = BackButton.GetComponent<RectTransform>().anchoredPosition;
            var newPosition = new Vector3(_position.x, -240, 0);
            BottomBar.GetComponent<RectTransform>().anchoredPosition = newPosition;

            _position = BackButton.GetComponent<RectTransform>().anchoredPosition;
            newPosition = new Vector3(_position.x, 220, 0);
            BackButton.GetComponent<RectTransform>().anchoredPosition = newPosition;

            loader.GetComponent<SceneLoader>().background.GetComponent<Animator>().speed = 999;
        }
    }

    private void Update()
    {
        // Once StartedUpdatingCamera is set, the camera is set up again on every frame.
        if (StartedUpdatingCamera) {
            FTUtilites.setupCamera(false);
        }

        if (state == "loading") {
            // The bar follows both downloads, e.g. half of the first pack and none of the sound
            // give 25%. With no progress for SecondsNotLoadingBeforeNoInternetPopup seconds the
            // no-internet popup is shown.
            float Progress = ((firstBundleLoaded ? 1 : WWWProgress) + (soundLoaded ? 1 : SoundWWWProgress)) / 2f;
            // Any change in progress restarts the stall timer. Because the popup also resets the
            // timestamp, the popup comes back every ten seconds for as long as progress stays
            // still.
            if (Progress != CurProgress) {
                CurProgress = Progress;
                LastTimeProgressChecked = FTUtilites.unixTimestamp();
                loader.updateLoadingBar(Progress * 100);
            } else if (FTUtilites.unixTimestamp() - LastTimeProgressChecked >= SecondsNotLoadingBeforeNoInternetPopup) {
                LastTimeProgressChecked = FTUtilites.unixTimestamp();
                AppMaster.Instance.ShowNoInternetPopup("tale");
            }

            // forceRender makes the lines below draw the first slide while the state is still
            // "loaded", before Roll starts play.
            if (soundLoaded && firstBundleLoaded) {
                state = "loaded";
                forceRender = true;
                talePlayerCanvas.SetActive(true);
                loader.openCurtain();
            }
        }

        // Outside play and pause, only a forced render gets past this point.
        if (state != "play" && state != "pause" && !forceRender) return;

        float Duration = taleData["meta_data"]["duration"].AsFloat;
        if (state == "play") {
            // Time comes from the wall clock, not from the audio position. That is why pausing and
            // seeking must both move startTime.
            curTaleTime = (float)(DateTime.Now.ToUniversalTime() - startTime).TotalSeconds;

            // Background music is faded out only once per tale.
            if (!BackgroundMusicIsOff) {
                BackgroundMusicIsOff = true;
                AppMaster.Instance.FadeOutAndStop();
            }
        }

        // JumpSlides has moved the slider, so the tale and its sound seek to it.
        if (ForceResume) {
            ForceResume = false;
            forceRender = true;
            curTaleTime = slider.GetComponent<Slider>().value * Duration;
            startTime = DateTime.Now.ToUniversalTime().AddSeconds(-curTaleTime);
            AppMaster.TaleSound.GetComponent<AudioSource>().time = curTaleTime;
        }

        // WaitingForSecondaryBundle keeps this block running while paused, so the pack's arrival
        // is noticed on the first frame it is present.
        if (state == "play" || forceRender || WaitingForSecondaryBundle) {
            forceRender = false;
            slider.GetComponent<Slider>().value = curTaleTime / Duration;

            // The current slide is the last one whose start is at or before curTaleTime.
            int CurSlide = 0;
            foreach (JSONNode ThisSlide in taleData["tale_data"].Childs) {
                // With starts 0, 5 and 12 and curTaleTime 6, the loop stops at the third slide
                // with CurSlide 2, so the second slide is shown. The CurSlide > 0 guard always
                // selects the first slide, even if its start is later.
                if (ThisSlide["start"].AsFloat > curTaleTime && CurSlide > 0) break;
                CurSlide++;
            }
            JSONNode Slide = taleData["tale_data"][CurSlide - 1];
            // The background file name up to its first dot is used both as the asset name inside
            // the pack and as the slide GameObject's name.
            string SlideName = ((string)Slide["background"]).Split('.')[0];
            // With 4 slides per pack, slide 5 is in pack 2.
            int PackId = Mathf.FloorToInt((CurSlide - 1) / (float)AppMaster.Config.TaleBundlesSlidesPerBundle) + 1;

            if (!PlayingTheSingleTale && !AssetBundles.ContainsKey(PackId)) {
                if (!WaitingForSecondaryBundle || WaitingForBundleId != PackId) {
                    // Pausing must come before WaitingForSecondaryBundle is set, because
                    // pauseUnpause returns early while that flag is true. The inner test stops the
                    // pack from being pushed again on every frame.
                    PauseIfUnpaused();
                    WaitingForSecondaryBundle = true;
                    PushBundleIdForward(PackId);
                }
            } else {
                if (WaitingForSecondaryBundle) {
                    // The flag is cleared before UnpauseIfPaused for the same reason: while it is
                    // true, pauseUnpause does nothing.
                    WaitingForSecondaryBundle = false;
                    SetPreloaderActive(false);
                    UnpauseIfPaused();
                }

                // The slide is made when it is not in the container, also when the delayed removal
                // of an earlier jump has taken it away.
                if (findTaleAnimation(taleObjectsContainer, SlideName) == null) {
                    if (!PlayingTheSingleTale) {
                        // GetTexture reads theBundle, so it is pointed at the current slide's pack
                        // first.
                        theBundle = AssetBundles[PackId].bundle;
                    }
                    Texture2D SlideTexture = GetTexture(SlideName);
                    GameObject NewSlide = Instantiate(thePrefab) as GameObject;
                    NewSlide.name = SlideName;
                    NewSlide.transform.SetParent(taleObjectsContainer.transform, false);
                    NewSlide.GetComponent<Image>().sprite = Sprite.Create(SlideTexture, new Rect(0, 0, SlideTexture.width, SlideTexture.height), new Vector2(0.5f, 0.5f));

                    // A jumped-to slide slides in from the side of the swipe over the previous
                    // one, which is removed when it is covered.
                    if (SwipeToNextSlide || SwipeToPrevSlide) {
                        var dict = new Dictionary<string, GOTransform>();
                        dict.Add("move", new GOTransform(new Vector3(SwipeToNextSlide ? 2048 : -2048, 0), Vector3.zero));
                        FTUtilites.ChangeGOPosition(NewSlide, dict, 0.5f);
                        StartCoroutine(DeactivateAllTaleObjectsLaterBut(SlideName, 0.5f));
                        SwipeToNextSlide = false;
                        SwipeToPrevSlide = false;
                    } else {
                        // Without a swipe, every other slide is destroyed at once.
                        deactivateAllTaleObjectsBut(SlideName);
                    }
                }
                // Subtitles change only when the slide's pack is present, so while a pack is
                // awaited the previous text stays.
                CurText = Slide["text"];
            }
        }

        // The subtitles are hidden when switched off, or when the slide gave no text.
        TaleTextWrapper.SetActive(subsAreOn && CurText != null);
        TaleText.GetComponent<Text>().text = CurText;

        if (state != "play") return;

        // Each tenth reached is reported once. At nine tenths the tale counts as played.
        int Checkpoint = Mathf.FloorToInt(curTaleTime / Duration * 10);
        if (Checkpoints.ContainsKey(Checkpoint) && !(bool)Checkpoints[Checkpoint]) {
            Checkpoints[Checkpoint] = true;
            Hashtable data = new Hashtable();
            data["id"] = AppMaster.Config.tale_to_play;
            data["progress"] = Checkpoint * 10;
            AppMaster.FTAjax.Get(null, data, "tale");

            if (Checkpoint == 9) {
                AppMaster.Config.TimesTalesPlayedTo90Percent++;
                AppMaster.Config.LastTaleFinishedAt = FTUtilites.unixTimestamp();
                FTUtilites.setCookie("LastTaleFinishedAt", AppMaster.Config.LastTaleFinishedAt);
            }
        }

        // The answer to the last report ends the tale, or FinishTaleIfOffline does when offline.
        if (curTaleTime >= Duration) {
            // Setting "finished" stops further reports, because from the next frame Update returns
            // early.
            state = "finished";
            Hashtable data = new Hashtable();
            data["id"] = AppMaster.Config.tale_to_play;
            data["progress"] = 100;
            AppMaster.FTAjax.Get(TaleFinished, data, "tale");
            FinishTaleIfOffline();
        }
    }

    public void backButtonPressed()
    {
        // A single tale goes back to its own screen without the finish flags. Otherwise the player
        // returns to the main menu.
        if (AppMaster.Config.is_single_tale)
        {

            goBackToSingleTaleScreen(false);
        } else {
            
            goBackToTaleSelectionScreen();
        }
    }

    public void goBackToSingleTaleScreen(bool isFinish, bool FromErrorPopup = false)
    {
        // Downloads are stopped and packs released before leaving the scene.
        StopAllDownloadsAndUnloadBundles();

        // Finishing sends the player to the main menu and clears the single-tale mode. Leaving
        // early goes back to the single-tale scene.
        if (isFinish)
        {
            if (!AppMaster.Config.UseNewSingleTaleLanding) {
                FTUtilites.setCookie("singleTaleOver", 1);
            }
            AppMaster.Config.is_single_tale = false;
            AppMaster.Config.comes_from_single = true;
        }

        AppMaster.TaleSound.GetComponent<AudioSource>().Stop();
        // The volume is set back to 1 because soundOnOff may have set this shared AudioSource to
        // 0.
        AppMaster.TaleSound.GetComponent<AudioSource>().volume = 1;
        var tmpLoad = GameObject.Find("SceneLoader");
        AppMaster.LevelToLoad = isFinish ? "mainMenu" : "singleTale";

        if (FromErrorPopup)
        {
            // don't visually close the curtain, it was already closed
            tmpLoad.GetComponent<SceneLoader>().Closed();
        } else {
            tmpLoad.GetComponent<SceneLoader>().closeCurtain();
        }
    }

    public void goBackToTaleSelectionScreen(bool FromErrorPopup = false)
    {
        StopAllDownloadsAndUnloadBundles();

        AppMaster.TaleSound.GetComponent<AudioSource>().Stop();
        AppMaster.TaleSound.GetComponent<AudioSource>().volume = 1;
        var tmpLoad = GameObject.Find("SceneLoader");
        AppMaster.LevelToLoad = "mainMenu";
        AppMaster.SingleTaleGamesData = null;

        if (FromErrorPopup)
        {
            // don't visually close the curtain, it was already closed
            tmpLoad.GetComponent<SceneLoader>().Closed();
        } else {
            tmpLoad.GetComponent<SceneLoader>().closeCurtain();
        }
    }

    public void goBackToCharacterHouse()
    {
        StopAllDownloadsAndUnloadBundles();
        
        AppMaster.TaleSound.GetComponent<AudioSource>().Stop();
        AppMaster.TaleSound.GetComponent<AudioSource>().volume = 1;
        var tmpLoad = GameObject.Find("SceneLoader");
        bool recycleCluster;
        if (AppMaster.Config.platform == "ios" && !AppMaster.Config.isTablet)
        {
            recycleCluster = AppMaster.Config.ram < 600;
        }
        else
        {
            recycleCluster = false;
        }
        AppMaster.LevelToLoad = "characterHouse";
        // Marks for the next scene that the player is coming back from a tale.
        AppMaster.returningFromTalePlayer = true;
        tmpLoad.GetComponent<SceneLoader>().closeCurtain();
    }

    public void TaleDataLoaded(JSONNode data)
    {
        // Uses the same test as the request in Start to charge one unit and record the tale as
        // bought.
        if (AppMaster.Config.AppVipType == 2 && 
            AppMaster.CheckTaleIsLocked(AppMaster.Config.tale_to_play) &&
            AppMaster.Config.UserCurrency != 0)
        {
            AppMaster.Config.UserCurrency--;
            AppMaster.Config.UserPurchasedTales.Add(AppMaster.Config.tale_to_play);
        }

        taleData = data;
        AppMaster.GamesData = data;
        // Slides are split into packs of TaleBundlesSlidesPerBundle. For example, 10 slides at 4
        // per pack give 3 packs.
        TotalBundlesCount = Mathf.CeilToInt((float) taleData["tale_data"].Count / (float) AppMaster.Config.TaleBundlesSlidesPerBundle);

        // In single-tale mode the slides are local, so the first pack counts as loaded and only
        // the sound is downloaded. In both modes bundle_created is passed to the download as the
        // version.
        if (PlayingTheSingleTale) {
            BundleIsCached = true;
            firstBundleLoaded = true;
            AudioBundleUrl = BundlesBasePath + "_sound.Bundle";
            LoadTaleSound(taleData["bundle_created"].AsInt);
        } else {
            FirstBundleUrl = BundlesBasePath + "_pack1.Bundle";
            LoadFirstBundle(taleData["bundle_created"].AsInt);
            AudioBundleUrl = BundlesBasePath + "_sound.Bundle";
            LoadTaleSound(taleData["bundle_created"].AsInt);
        }

        var funnelData = new Hashtable();
        funnelData["step"] = "tale_played";
        AppMaster.FTAjax.Get(null, funnelData, "funnel");
    }

    public void PauseIfUnpaused()
    {
        if (!isPaused) {
            // Passes false so that an automatic pause or resume does not bring up the controls.
            pauseUnpause(false);
        }
    }

    public void UnpauseIfPaused()
    {
        if (isPaused) {
            pauseUnpause(false);
        }
    }

    public void pauseUnpause(bool ShowControls = true)
    {
        if (ShowControls) {
            // Any press shows the controls and restarts their five-second hide timer.
            ShowTaleControls(5);
        }

        // if player tries to hit pause while waiting for another bundle, don't do anything
        if (WaitingForSecondaryBundle) {
            return;
        }

        // Hiding the swipe buttons here means each pause or resume closes them.
        if (SwipeControlsVisible) {
            SetSwipeButtonsVisible(false);
        }

        float PlayMultiplier;
        if (isPaused)
        {
            isPaused = false;
            state = "play";
            AppMaster.TaleSound.GetComponent<AudioSource>().Play();
            PlayButton.GetComponent<Image>().sprite = spritePause;
            PlayMultiplier = 1;
            // Moves startTime back by the paused tale time, so the clock carries on from it. For
            // example, pausing at 30 seconds gives startTime equal to now minus 30. Pausing leaves
            // startTime alone because Update reads the clock only in play.
            startTime = DateTime.Now.ToUniversalTime().AddSeconds(-curTaleTime);
        }
        else
        {
            isPaused = true;
            state = "pause";
            AppMaster.TaleSound.GetComponent<AudioSource>().Pause();
            PlayButton.GetComponent<Image>().sprite = spritePlay;
            PlayMultiplier = 0;
        }

        // Speed 0 freezes the slide animations and 1 resumes them. The loop variable here hides
        // the static state field only inside the loop.
        var animations = taleObjectsContainer.GetComponentsInChildren<Animation>();
        foreach (Animation anim in animations)
        {
            foreach (AnimationState state in anim)
            {
                state.speed = PlayMultiplier;
            }
        }

        SwipeTooltip.GetComponent<PlayerTooltip>().Hide();
        SubtitlesTooltip.GetComponent<PlayerTooltip>().Hide();
    }

    public void subsOnOff()
    {
        ShowTaleControls(5);

        // if player tries to hit subs while waiting for another bundle, don't do anything
        if (WaitingForSecondaryBundle) {
            return;
        }

        string Action = string.Empty;
        if (subsAreOn)
        {
            subsAreOn = false;
            SubsButton.GetComponent<Image>().sprite = spriteSubsOff;
            Action = "player_tip_subtitles_off";
        }
        else
        {
            subsAreOn = true;
            SubsButton.GetComponent<Image>().sprite = spriteSubsOn;
            Action = "player_tip_subtitles_on";
        }

        // The tooltip shows only the new on or off title. The description that SetSceneTexts
        // filled in is cleared and hidden.
        SubtitlesTTDescription.GetComponent<Text>().text = string.Empty;
        SubtitlesTTDescription.SetActive(false);
        SubtitlesTTTitle.GetComponent<Text>().text = AppMaster.Config.Text(Action);
        SubtitlesTooltip.GetComponent<PlayerTooltip>().Show(2.5f);

        SwipeTooltip.GetComponent<PlayerTooltip>().Hide();
    }

    public void soundOnOff()
    {
        ShowTaleControls(5);

        // if player tries to hit sound while waiting for another bundle, don't do anything
        if (WaitingForSecondaryBundle) {
            return;
        }

        if (soundOn)
        {
            soundOn = false;
            SoundButton.GetComponent<Image>().sprite = spriteMute;
            // Muting sets the shared AudioSource volume. Every exit path sets it back to 1.
            AppMaster.TaleSound.GetComponent<AudioSource>().volume = 0;
        }
        else
        {
            soundOn = true;
            SoundButton.GetComponent<Image>().sprite = spriteUnmute;
            AppMaster.TaleSound.GetComponent<AudioSource>().volume = 1;
        }

        SwipeTooltip.GetComponent<PlayerTooltip>().Hide();
        SubtitlesTooltip.GetComponent<PlayerTooltip>().Hide();
    }

    public void SwipeOnOff()
    {
        ShowTaleControls(5);
        
        // if player tries to hit swipe ctrls while waiting for another bundle, don't do anything
        if (WaitingForSecondaryBundle) {
            return;
        }

        string Action = string.Empty;
        if (SwipeControlsOn)
        {
            // Turning swipe controls off also hides the prev and next buttons and resumes a paused
            // tale.
            SwipeControlsOn = false;            
            SwipeControlsButton.GetComponent<Image>().sprite = spriteSwipeOff;

            SetSwipeButtonsVisible(false);
            Action = "player_tip_swipe_off";
                        
            if (isPaused) pauseUnpause(false);

        }
        else
        {
            SwipeControlsOn = true;
            SwipeControlsButton.GetComponent<Image>().sprite = spriteSwipeOn;

            Action = "player_tip_swipe_on";
        }
        
        SwipeTTDescription.GetComponent<Text>().text = string.Empty;
        SwipeTTDescription.SetActive(false);
        SwipeTTTitle.GetComponent<Text>().text = AppMaster.Config.Text(Action);
        SwipeTooltip.GetComponent<PlayerTooltip>().Show(2.5f);

        SubtitlesTooltip.GetComponent<PlayerTooltip>().Hide();
    }

    private void LoadFirstBundle(int version)
    {
        // The delegate stored under "BundleIsCached" sets BundleIsCached when FTBundle invokes it.
        Dictionary<string, Action> actions = new Dictionary<string, Action>(){
                {"BundleIsCached", delegate{ this.BundleIsCached = true; return; } }
        };

        // The first pack is filed under key 1. firstBundleLoaded is set in the same callback, and
        // Update waits for it to open the curtain.
        Action<AssetBundle> bundleLoaded = (AssetBundle bundle) => {
            downloadInProgress = false;

            AssetBundleInfo bInfo = new AssetBundleInfo();
            bInfo.bundle = bundle;
            bInfo.bundleUrl = FirstBundleUrl;
            AssetBundles.Add(1, bInfo);
            firstBundleLoaded = true;
            AppMaster.FTBundle.Dispose(FirstBundleUrl, false);
        };

        downloadInProgress = true;
        AppMaster.FTBundle.Download(FirstBundleUrl, version, "DownloadTaleFirstBundle", bundleLoaded, actions, OnFirstBundleDownloadUpdate);
    }
    
    private void OnFirstBundleDownloadUpdate(float Progress)
    {
        // Read by Update as the first half of the loading bar.
        WWWProgress = Progress;
    }

    private void LoadTaleSound(int version)
    {
        Dictionary<string, Action> actions = new Dictionary<string, Action>(){
                {"BundleIsCached", delegate{ this.SoundBundleIsCached = true; return; } }
        };

        Action<AssetBundle> bundleLoaded = delegate(AssetBundle bundle)
        {
            // Loading the clip from the pack is asynchronous, so it runs in a coroutine.
            StartCoroutine("LoadTaleSoundData", bundle);
        };

        SoundDownloadInProgress = true;
        AppMaster.FTBundle.Download(AudioBundleUrl, version, "DownloadTaleSoundBundle", bundleLoaded, actions, OnAudioBundleDownloadUpdate);
    }
    
    private void OnAudioBundleDownloadUpdate(float Progress)
    {
        SoundWWWProgress = Progress;
    }

    private IEnumerator LoadTaleSoundData(AssetBundle bundle)
    {
        // The sound pack is filed under key 0, which the partial unload skips.
        SoundDownloadInProgress = false;
        AssetBundleInfo bundleInfo = new AssetBundleInfo();
        bundleInfo.bundle = bundle;
        bundleInfo.bundleUrl = AudioBundleUrl;
        AssetBundles.Add(0, bundleInfo);
        var request = bundle.LoadAssetAsync("taleSound", typeof(AudioClip));
        yield return request;

        taleSound = request.asset as AudioClip;
        AppMaster.TaleSound.GetComponent<AudioSource>().clip = taleSound;
        AppMaster.TaleSound.GetComponent<AudioSource>().time = 0;
        // soundLoaded is set only after the clip is assigned and rewound, so Update cannot open
        // the curtain before the sound is ready.
        soundLoaded = true;
        AppMaster.FTBundle.Dispose(AudioBundleUrl);
    }

    public void DownloadRestOfTheBundles()
    {
        if (PlayingTheSingleTale) {
            return;
        }

        // For example, with 3 packs the queue becomes 2 then 3. Pack 1 is already loaded by this
        // time.
        for (int Pack = 2; Pack <= TotalBundlesCount; Pack++) {
            BundleDownloadOrder.Add(Pack);
        }

        if (BundleDownloadOrder.Count > 0) DownloadSecondaryBundle();
    }

    void DownloadSecondaryBundle()
    {
        int PackId = BundleDownloadOrder[0];
        int version = taleData["bundle_created"].AsInt;
        // SecondaryBundleUrl is overwritten for each download. This works because only one
        // download is in flight at a time.
        SecondaryBundleUrl = BundlesBasePath + "_pack" + PackId + ".Bundle";

        // PackId is captured here, so the pack is filed under the id it was requested for, even if
        // the queue is reordered while it downloads.
        Action<AssetBundle> bundleLoaded = delegate(AssetBundle bundle)
        {
            LoadSecondaryBundleData(bundle, PackId);
        };

        downloadInProgress = true;
        AppMaster.FTBundle.Download(SecondaryBundleUrl, version, "DownloadTaleSecondaryBundle", bundleLoaded);
    }

    void LoadSecondaryBundleData(AssetBundle bundle, int PackId)
    {
        downloadInProgress = false;
        AssetBundleInfo bInfo = new AssetBundleInfo();
        bInfo.bundle = bundle;
        bInfo.bundleUrl = SecondaryBundleUrl;
        AssetBundles.Add(PackId, bInfo);

        // The finished id is removed wherever it sits in the queue. The new head is then
        // downloaded, which keeps the chain going until the queue is empty.
        List<int> BundleDownloadOrderTemp = new List<int>();
        foreach (int BundleId in BundleDownloadOrder) {
            if (BundleId != PackId) {
                BundleDownloadOrderTemp.Add(BundleId);
            }
        }

        BundleDownloadOrder = BundleDownloadOrderTemp;
        
        AppMaster.FTBundle.Dispose(SecondaryBundleUrl, false);

        if (BundleDownloadOrder.Count > 0) DownloadSecondaryBundle();
    }

    public void TaleFinished(JSONNode data)
    {
        // Also reached with null data from FinishTaleIfOffline, and data is not read here.
        AppMaster.Config.total_tale_plays++;
        FTUtilites.setCookie("total_tale_plays", AppMaster.Config.total_tale_plays);

        AppMaster.Config.SaveUserProgress();

        // A single tale goes to the main menu with the finish flags. Otherwise the player goes to
        // the character house.
        if (AppMaster.Config.is_single_tale)
        {
            goBackToSingleTaleScreen(true);
        } else {
            goBackToCharacterHouse();
        }
    }

    void PushBundleIdForward(int BundleId)
    {
        SetPreloaderActive(true);
        
        string type = "Seek";

        // The head of the queue stays first because it is already downloading, and the wanted pack
        // goes straight after it. For example, with queue 2, 3, 4 and pack 4 wanted, the result is
        // 2, 4, 3. If the wanted pack is the head, it stays there and the event type becomes
        // "SlowNet" rather than "Seek".
        List<int> BundleDownloadOrderTemp = new List<int>();
        int i = 0;
        foreach (int ListBundleId in BundleDownloadOrder) {
            if (ListBundleId != BundleId) {
                BundleDownloadOrderTemp.Add(ListBundleId);
            }

            if (i == 0) {
                if (ListBundleId == BundleId) {
                    type = "SlowNet";
                }

                BundleDownloadOrderTemp.Add(BundleId);
            }

            i++;
        }

        BundleDownloadOrder = BundleDownloadOrderTemp;
        WaitingForBundleId = BundleId;

        Dictionary<string, string> eventParams = new Dictionary<string, string>() {
            { "type", type }
        };
        FTUtilites.LogAnalyticsEvent("TaleLoaderShow", eventParams);
    }

    private Texture2D GetTexture(string TextureName)
    {
        if (PlayingTheSingleTale) {
            // Single-tale slides are sprites in Resources. Pack slides are textures in theBundle.
            return Resources.Load<Sprite>(TextureName).texture;
        } else {
            return theBundle.LoadAsset(TextureName, typeof(Texture2D)) as Texture2D;
        }
    }

    private static void deactivateAllTaleObjectsBut(string butWhat)
    {
        // Destroys every slide in the container except the one named.
        foreach (Transform child in taleObjectsContainer.transform) {
            if (child.gameObject.name != butWhat) {
                Destroy(child.gameObject);
            }
        }
    }

    private IEnumerator DeactivateAllTaleObjectsLaterBut(string butWhat, float HowMuchLater)
    {
        // The wait matches the 0.5-second slide-in, so the old slide stays visible under the new
        // one until it is covered.
        yield return new WaitForSeconds(HowMuchLater);
        deactivateAllTaleObjectsBut(butWhat);
    }

    private static GameObject findTaleAnimation(GameObject parent, string name)
    {
        // Both finders search only the direct children of the container.
        foreach (Transform child in parent.transform) {
            if (child.gameObject.name == name) {
                return child.gameObject;
            }
        }
        return null;
    }

    private static GameObject findTaleObject(string name)
    {
        foreach (Transform child in taleObjectsContainer.transform) {
            if (child.gameObject.name == name) {
                return child.gameObject;
            }
        }
        return null;
    }

    public static void Roll()
    {
        // Safe zones are placed once per tale, on the first Roll, and only for objects already in
        // the container at that moment.
        if (!safeZonesSet) setSafeZones();
        startTime = DateTime.Now.ToUniversalTime();
        state = "play";
        AppMaster.TaleSound.GetComponent<AudioSource>().Play();
    }

    public static void setSafeZones()
    {
        safeZonesSet = true;
        // Each x is shifted by the rounded centre offset and then divided by 2048 /
        // -defaultSize.x, which flips its sign and rescales it. For example, x 1100 with offset
        // 100.4 gives 1000, and with defaultSize.x 1024 that becomes -500.
        float centerAnimOffsetX = (float)taleData["client_data"]["mobile"]["centerAnimOffsetX"].AsDouble;
        var animationsPositions = taleData["client_data"]["mobile"]["animationsPositions"];
        IEnumerator<string> enumerator = animationsPositions.GetKeys();
        while (enumerator.MoveNext()) {
            GameObject curAnimObj = findTaleObject(enumerator.Current);
            if (curAnimObj != null) {
                float curX = (float)animationsPositions[enumerator.Current]["x"].AsDouble;
                float newCurX = curX - Mathf.Round(centerAnimOffsetX);
                Vector2 newPosition = new Vector2(newCurX / (2048f / - FTUtilites.defaultSize.x), curAnimObj.transform.localPosition.y);
                RectTransform componentRectTransform = curAnimObj.transform.GetComponent<RectTransform>();
                // The horizontal offsets are zeroed before the local position is set, as Start
                // does for the bottom bar.
                var widthOffsetMax = componentRectTransform.offsetMax;
                widthOffsetMax.x = 0;
                var widthOffsetMin = componentRectTransform.offsetMin;
                widthOffsetMin.x = 0;
                componentRectTransform.offsetMax = widthOffsetMax;
                componentRectTransform.offsetMin = widthOffsetMin;
                curAnimObj.transform.localPosition = newPosition;
            }
        }

        // The safe zones under broken_assets are moved the same way as the animations above.
        var safeZones = taleData["client_data"]["mobile"]["broken_assets"];
        if (safeZones != null) {
            IEnumerator<JSONNode> safeZonesEnumerator = safeZones["safeZones"].GetEnumerator();
            while (safeZonesEnumerator.MoveNext()) {
                JSONNode safeZone = safeZonesEnumerator.Current;
                GameObject curSafeZoneGo = findTaleObject(safeZone["name"]);
                if (curSafeZoneGo != null) {
                    float curX = (float)safeZone["x"].AsDouble;
                    float newCurX = curX - Mathf.Round(centerAnimOffsetX);
                    Vector2 newPosition = new Vector2(newCurX / (2048f / - FTUtilites.defaultSize.x), curSafeZoneGo.transform.localPosition.y);
                    var widthOffsetMax = curSafeZoneGo.GetComponent<RectTransform>().offsetMax;
                    widthOffsetMax.x = 0;
                    var widthOffsetMin = curSafeZoneGo.GetComponent<RectTransform>().offsetMin;
                    widthOffsetMin.x = 0;
                    
                    curSafeZoneGo.GetComponent<RectTransform>().offsetMax = widthOffsetMax;
                    curSafeZoneGo.GetComponent<RectTransform>().offsetMin = widthOffsetMin;
                    curSafeZoneGo.transform.localPosition = newPosition;
                }
            }
        }
    }

    public void ShowTaleControls(float HideDelay = 0f)
    {
        // This branch runs only while the controls are hidden, no drag is in progress and the app
        // is not in video-record mode. The first time, both tooltips are shown and the cookie is
        // set so they never show again.
        if (!TaleControlsVisible && !AppMaster.Config._videorecord) {
            if (DragStarted) return;

            TaleControlsVisible = true;

            if (!AppMaster.Config.TalePlayerTooltipsShown) {
                SwipeTooltip.GetComponent<PlayerTooltip>().Show(0);
                SubtitlesTooltip.GetComponent<PlayerTooltip>().Show(0);

                FTUtilites.setCookie("TutorialPlayback", 1);
                AppMaster.Config.TalePlayerTooltipsShown = true;
            }

            var _position = BottomBar.GetComponent<RectTransform>().anchoredPosition;
            // The bar slides up to y 0 and the back button to y -20 over half a second.
            // HideTaleControls reverses this.
            GOTransform bottomBarMove = new GOTransform(
                new Vector3(_position.x, _position.y), 
                new Vector4(_position.x, 0, 0));

            var dict = new Dictionary<string, GOTransform>();
            dict.Add("move", bottomBarMove);
            FTUtilites.ChangeGOPosition(BottomBar, dict, 0.5f);

            _position = BackButton.GetComponent<RectTransform>().anchoredPosition;
            GOTransform backButtonMove = new GOTransform(
                new Vector3(_position.x, _position.y),
                new Vector4(_position.x, -20, 0));

            dict = new Dictionary<string, GOTransform>();
            dict.Add("move", backButtonMove);
            FTUtilites.ChangeGOPosition(BackButton, dict, 0.5f);

            // The first show always hides after five seconds, whatever HideDelay is.
            StartCoroutine("HideControlsAfterSec", 5f);
        } else {
            // When the controls are already visible, the hide timer restarts with HideDelay. With
            // the default of 0 they hide almost at once, so a second tap toggles them off.
            StopCoroutine("HideControlsAfterSec");
            StartCoroutine("HideControlsAfterSec", HideDelay);
        }
    }

    public void HideTaleControls()
    {
        if (TaleControlsVisible)
        {
            // Stops a pending timer, so a later show is not cut short.
            StopCoroutine("HideControlsAfterSec");
            TaleControlsVisible = false;

            var _position = BottomBar.GetComponent<RectTransform>().anchoredPosition;
            GOTransform bottomBarMove = new GOTransform(
                new Vector3(_position.x, _position.y),
                new Vector4(_position.x, -240, 0));

            var dict = new Dictionary<string, GOTransform>();
            dict.Add("move", bottomBarMove);
            FTUtilites.ChangeGOPosition(BottomBar, dict, 0.5f);

            _position = BackButton.GetComponent<RectTransform>().anchoredPosition;
            GOTransform backButtonMove = new GOTransform(
                new Vector3(_position.x, _position.y),
                new Vector4(_position.x, 220, 0));

            dict = new Dictionary<string, GOTransform>();
            dict.Add("move", backButtonMove);
            FTUtilites.ChangeGOPosition(BackButton, dict, 0.5f);

            SwipeTooltip.GetComponent<PlayerTooltip>().Hide();
            SubtitlesTooltip.GetComponent<PlayerTooltip>().Hide();
        }
    }

    private IEnumerator HideControlsAfterSec(float HowMuchSec = 5)
    {
        yield return new WaitForSeconds(HowMuchSec);
        HideTaleControls();
    }

    public void OnCurtainOpen()
    {
        // Roll starts the clock and sound, then the remaining packs are queued behind the first.
        Roll();
        DownloadRestOfTheBundles();
    }

    public void SetSceneTexts()
    {
        SubtitlesTTTitle.GetComponent<Text>().text = AppMaster.Config.Text("player_tip_subtitles_title");
        SubtitlesTTDescription.GetComponent<Text>().text = AppMaster.Config.Text("player_tip_subtitles_text");
        SwipeTTTitle.GetComponent<Text>().text = AppMaster.Config.Text("player_tip_swipe_title");
        SwipeTTDescription.GetComponent<Text>().text = AppMaster.Config.Text("player_tip_swipe_text");
    }

    /// <summary>
    /// Only a tale that was playing is paused on minimizing. On return, only a tale paused this way
    /// is resumed, with the audio position saved at the pause put back.
    /// </summary>
    public void OnApplicationPause(bool Pause)
    {
        if (Pause) {
            if (state == "play") {
                PausedByMinimizing = true;
                pauseUnpause(true);
                AudioTimeWhenPaused = AppMaster.TaleSound.GetComponent<AudioSource>().GetComponent<AudioSource>().time;
            }
        } else {
            if (state == "pause" && PausedByMinimizing) {
                PausedByMinimizing = false;
                AppMaster.TaleSound.GetComponent<AudioSource>().GetComponent<AudioSource>().time = AudioTimeWhenPaused;
                AudioTimeWhenPaused = 0;
                pauseUnpause(true);
            }
        }
    }

    public void StopAllDownloadsAndUnloadFirstPartOfTheBundles()
    {
        // only in case of abilitiy to manage bundle downloads
        if (AssetBundles.Count - 1 < 2) return;

        AppMaster.FTBundle.StopAllCoroutines();
        // This also stops this component's coroutines, such as the hide timer and sound loading.
        StopAllCoroutines();

        int i = 0;
        List<int> PackIds = new List<int>();
        foreach (int PackId in AssetBundles.Keys) {
            if (PackId == 0) continue;

            PackIds.Add(PackId);
            i++;

            if (i >= Mathf.RoundToInt(AssetBundles.Count / 2)) break;
        }

        foreach (int PackId in PackIds) {
            AppMaster.FTBundle.Dispose(AssetBundles[PackId].bundleUrl, true);
            AssetBundles.Remove(PackId);
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    public void StopAllDownloadsAndUnloadBundles()
    {
        // FTBundle's coroutines are stopped first, so no download can finish into a dictionary
        // that is being cleared.
        AppMaster.FTBundle.StopAllCoroutines();
        StopAllCoroutines();

        foreach (AssetBundleInfo BundleInfo in AssetBundles.Values) {
            AppMaster.FTBundle.Dispose(BundleInfo.bundleUrl, true);
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();
        AssetBundles = new Dictionary<int, AssetBundleInfo>();
    }

    private void SetPreloaderActive(bool Active)
    {
        // Only hiding is logged here. Showing is logged in PushBundleIdForward.
        if (!Active) {
            FTUtilites.LogAnalyticsEvent("TaleLoaderHide");
        }
        Preloader.SetActive(Active);
    }

    public void OnDragStart()
    {
        DragStarted = true;
        // Only the x position is kept, because only horizontal swipes are handled.
        DragStartPosition = Input.mousePosition.x;
    } 

    public void OnDragEnd()
    {
        if (!DragStarted) return;
        DragStarted = false;

        float Distance = Mathf.Abs(DragStartPosition - Input.mousePosition.x);
        // For example, on a screen 1080 pixels wide a swipe must travel at least 270 pixels.
        // Moving left goes forward, and moving right goes back.
        if (Distance >= FTUtilites.screenW * DragTresholdPercent / 100) {
            if (DragStartPosition > Input.mousePosition.x) {
                // With the swipe buttons shown, a left swipe passes 0 and a right swipe passes -2,
                // instead of 1 and -1. On slide 3 that restarts slide 3 or jumps to slide 1.
                JumpSlides(SwipeControlsVisible ? 0 : 1);
            } else {
                JumpSlides(SwipeControlsVisible ? -2 : -1);
            }

            if (SwipeControlsVisible) {
                SetSwipeButtonsVisible(false);
            }
        }

        DragStartPosition = 0f;
    }

    public void JumpSlides(int SlidesCount)
    {
        ForceResume = true;

        // Counts slides the same way Update does, giving the 1-based index of the slide now
        // showing.
        int CurSlide = 0;
        foreach (JSONNode ThisSlide in taleData["tale_data"].Childs) {
            CurSlide++;
            if (ThisSlide["start"].AsFloat > curTaleTime) {
                CurSlide--;
                break;
            }
        }

        // The target is clamped to the first and last slide. For example, a jump of 1 from the
        // last slide restarts the last slide.
        int TargetSlide = CurSlide + SlidesCount;
        if (TargetSlide > taleData["tale_data"].Count) TargetSlide = taleData["tale_data"].Count;
        if (TargetSlide < 1) TargetSlide = 1;

        if (TargetSlide > taleData["tale_data"].Count || TargetSlide <= 0) return;

        if (SlidesCount >= 0) {
            // A count of 0 also counts as forward, so the slide enters from the right.
            SwipeToNextSlide = true;
        } else {
            SwipeToPrevSlide = true;
        }

        int i = 0;
        float TargetTime = 0f;
        foreach (JSONNode ThisSlide in taleData["tale_data"].Childs) {
            i++;
            if (i == TargetSlide) {
                // Adding 0.1 seconds puts the time after the target slide's start, so Update's
                // search selects that slide.
                TargetTime = ThisSlide["start"].AsFloat + 0.1f;
                break;
            }
        }

        float NewSliderPos = TargetTime / taleData["meta_data"]["duration"].AsFloat;
        // Only the slider moves here. ForceResume makes the next Update read it, reset the clock
        // and seek the sound.
        slider.GetComponent<Slider>().value = NewSliderPos;
        
        if (isPaused) {
            // While a pack is awaited this resume has no effect, because pauseUnpause returns
            // early.
            pauseUnpause(false);
        }
    }

    public void JumpSlidesViaButtons(int SlidesCount)
    {
        CurrentlySwipingSlides = true;

        JumpSlides(SlidesCount);

        SetSwipeButtonsVisible(false);
    }

    public void SetSwipeButtonsVisible(bool Visible)
    {
        SwipeControlsVisible = Visible;

        var dict = new Dictionary<string, GOTransform>();
        var _position = PrevSlideButton.GetComponent<RectTransform>().anchoredPosition;
        var newPosition = _position;
        // When hidden, the prev button rests at x -200 and the next button at x 200, and both
        // slide to 0 when shown.
        newPosition.x = Visible ? 0 : -200;
        GOTransform PosChange = new GOTransform(
            new Vector4(_position.x, _position.y), 
            new Vector4(newPosition.x, newPosition.y));
        dict.Add("move", PosChange);
        FTUtilites.ChangeGOPosition(PrevSlideButton, dict, 0.5f);

        dict = new Dictionary<string, GOTransform>();
        _position = NextSlideButton.GetComponent<RectTransform>().anchoredPosition;
        newPosition = _position;
        newPosition.x = Visible ? 0 : 200;
        PosChange = new GOTransform(
            new Vector4(_position.x, _position.y), 
            new Vector4(newPosition.x, newPosition.y));
        dict.Add("move", PosChange);
        FTUtilites.ChangeGOPosition(NextSlideButton, dict, 0.5f);
    }

    /// <summary>
    /// The URL is kept with the pack so that FTBundle.Dispose can be called for it when unloading.
    /// </summary>
    private class AssetBundleInfo
    {
        public string bundleUrl;
        public AssetBundle bundle;
    }

    private void FinishTaleIfOffline()
    {
        // Offline, the progress request's callback is not relied on, so the tale is finished
        // directly.
        if (AppMaster.OfflineMode)
        {
            TaleFinished(null);
        }
    }
}
