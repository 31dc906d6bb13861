/*
 * Drives a curtain-style scene transition. closeCurtain either plays the close animation or, when
 * the curtain is already closed, calls Closed at once. Closed stops every legacy Animation and
 * starts loading AppMaster.LevelToLoad asynchronously. openCurtain starts the opening animation,
 * and Opened hands the scene to its controller. While loading, Update grows the enabled loading
 * bar toward percentLoaded, protip texts rotate on a timer, and OpenWhenAt100P lets Update open
 * the curtain by itself once the bar fills. State is shared through AppMaster's static fields,
 * mainly LevelToLoad, CurrentLevel and the lock it acquires and releases.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Linq;

public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// Callback type for openCurtain; it is stored in onOpen, and Opened runs it if it is set.
    /// </summary>
    public delegate void sceneLoadedDelegate();

    public GameObject background;

    /// <summary>
    /// Update animates the width of its RectTransform from its current size up to at most 572
    /// units, with the height fixed at 44.
    /// </summary>
    public GameObject percentBar;
    public GameObject percentBarWrapper;
    public GameObject PopupShield;
    public GameObject protipsContainer;
    public GameObject ProtipsTextContainer;
    public GameObject ProtipsLogoContainer;
    /// <summary>
    /// Seconds between protip changes; ProtipTextTimeout waits this long before picking the next
    /// tip.
    /// </summary>
    public int protipsTimeoutSeconds = 10;
    /// <summary>
    /// Set by enableLoadingBar, and Update animates the bar only while it is true;
    /// disableLoadingBar hides the bar but leaves this flag as it is.
    /// </summary>
    public bool loadingBarEnabled = false;

    public GameObject SceneLoaderCanvas;

    /// <summary>
    /// Progress on a 0 to 100 scale, mapped by Update to bar width; for example, 50 gives 572 * 0.5
    /// = 286.
    /// </summary>
    public float percentLoaded = 0f;

    /// <summary>
    /// Set by openCurtain and run by Opened.
    /// </summary>
    public sceneLoadedDelegate onOpen;

    /// <summary>
    /// Set by closeCurtain and run by Closed before the next level starts loading.
    /// </summary>
    public Action OnClosed;

    /// <summary>
    /// Starts true, so a closeCurtain before any Opened skips the close animation and calls Closed
    /// straight away; Opened clears it and Closed sets it again.
    /// </summary>
    bool isClosed = true;

    /// <summary>
    /// Kept false during a transition and set to true only by Opened.
    /// </summary>
    public bool YouCanBackFromHere = true;

    /// <summary>
    /// Set by openCurtain and not reset in this class, so further openCurtain calls on the same
    /// instance do nothing once opening has started.
    /// </summary>
    bool isOpening = false;

    /// <summary>
    /// Accumulates frame time so that the bar gets a new target at most every 0.25 s.
    /// </summary>
    float TimeSinceLastWidthCheck = 0;

    public Action OpenWhenReadyCallback;

    /// <summary>
    /// When set, Update schedules ExecuteOnBarFullCallback as soon as the target width is full;
    /// Opened clears it after running onOpen.
    /// </summary>
    public bool ShouldOpenWhenAt100Perc = false;

    /// <summary>
    /// Set once a tween toward 99.9 % or more has started, so the full bar is not re-tweened every
    /// quarter second.
    /// </summary>
    private bool StopAnimatingBar = false;

    /// <summary>
    /// Duration of each bar tween, and also the delay before ExecuteOnBarFullCallback, so the
    /// curtain opens only after the last tween ends.
    /// </summary>
    private float WidthAnimationTime = 0.5f;

    public GameObject GateShield;

    public GameObject GatePopup;

    // Use this for initialization
    void Start()
    {
        // The level that was requested becomes the current one once this loader starts.
        AppMaster.CurrentLevel = AppMaster.LevelToLoad;
        AppMaster.CheckAppHasBecomePaid();

        YouCanBackFromHere = false;

        if (background != null)
        {
            background.SetActive(true);
        }

        // The scene's own canvas stays hidden behind the curtain until Opened turns it back on.
        AppMaster.SetSceneCanvasActive(false);

        // The loader canvas renders through the camera on the object named Camera.
        SceneLoaderCanvas.GetComponent<Canvas>().worldCamera = GameObject.Find("Camera").GetComponent<Camera>();
    }

    void Update()
    {
        // If the bar is shorter than its target, a tween of WidthAnimationTime grows it toward 572
        // * percentLoaded / 100; for example, 25 % gives a target of 143 by 44.
        if (loadingBarEnabled == true && StopAnimatingBar == false)
        {
            float BarMaxWidth = 572;
            Vector2 CurrentPos = percentBar.GetComponent<RectTransform>().sizeDelta;
            Vector2 newPos = new Vector2(BarMaxWidth * (this.percentLoaded / 100), 44);

            this.TimeSinceLastWidthCheck += Time.deltaTime;

            if (CurrentPos.x < newPos.x && TimeSinceLastWidthCheck > .25f)
            {
                string endCallbackName = string.Empty;

                if (this.ShouldOpenWhenAt100Perc == true)
                {
                    // Full means the target reaches 572 or percentLoaded passes 99.9; the curtain
                    // then opens WidthAnimationTime later, after the final tween.
                    if ((newPos.x >= BarMaxWidth || this.percentLoaded > 99.9f))
                    {
                        Debug.Log("Time to end this shit");

                        this.Invoke("ExecuteOnBarFullCallback", this.WidthAnimationTime);
                    }
                }

                // Reset only when a tween starts, so a bar already at its target keeps gathering
                // time and gets a new target right away when progress next rises.
                this.TimeSinceLastWidthCheck = 0;

                GOTransform sizeinitial = new GOTransform(CurrentPos, newPos);

                Dictionary<string, GOTransform> goParam = new Dictionary<string, GOTransform>();
                goParam.Add("size", sizeinitial);
                FTUtilites.ChangeGOPosition(this.percentBar,
                                            goParam,
                                            this.WidthAnimationTime,
                                            true,
                                            endCallbackName);

                if (this.percentLoaded >= 99.9)
                {
                    this.StopAnimatingBar = true;
                }
            }
        }

        // This check sits outside the enabled test, so dropping percentLoaded below 99.9 re-arms
        // the animation even while the bar is disabled.
        if (this.percentLoaded < 99.9f)
        {
            this.StopAnimatingBar = false;
        }
    }

    /// <summary>
    /// Reached through Invoke from Update; it opens the curtain with a wrapper, so
    /// OpenWhenReadyCallback, if set, runs when Opened fires onOpen.
    /// </summary>
    public void ExecuteOnBarFullCallback()
    {
        openCurtain(delegate ()
        {
            if (this.OpenWhenReadyCallback != null)
            {
                this.OpenWhenReadyCallback();
            }
        });
    }

    /// <summary>
    /// Finishes an opening. Outside talePlayer it sets AutoReleaseLock and calls
    /// ReleaseLockAfterSomeTime. It runs and clears the open callback, hides the curtain, shows the
    /// scene canvas, restarts background sound, and notifies the scene controller.
    /// </summary>
    public void Opened()
    {
        if (AppMaster.CurrentLevel != "talePlayer")
        {
            AppMaster.AutoReleaseLock = true;
            AppMaster.Instance.ReleaseLockAfterSomeTime();
        }

        YouCanBackFromHere = true;

        // In single-tale builds the main menu is replaced by singleTale, so the controller lookup
        // below and later loads use that level.
        if (AppMaster.LevelToLoad == "mainMenu" && AppMaster.Config.is_single_tale == true)
        {
            AppMaster.LevelToLoad = "singleTale";
        }

        // Invoke callback if registered
        StopCoroutine("ProtipTextTimeout");

        if (onOpen != null)
        {
            onOpen();
            // Clearing both stops Update from opening the curtain again for a callback that has
            // already run.
            OpenWhenReadyCallback = null;
            ShouldOpenWhenAt100Perc = false;
        }

        background.SetActive(false);
        isClosed = false;

        AppMaster.SetSceneCanvasActive(true);

        GameObject SceneController = GameObject.FindGameObjectWithTag("ScriptController");
        // Controllers are found by the name Controller_ plus the level, so mainMenu gives
        // Controller_mainMenu; GetComponent with a string returns null when no such component
        // exists.
        string ControllerTypeName = "Controller_" + AppMaster.LevelToLoad;
        Component ActiveMonoBehaviourInScene = null;
        if (SceneController != null)
        {
            ActiveMonoBehaviourInScene = SceneController.GetComponent(ControllerTypeName);
        }
        if (AppMaster.LevelToLoad != "talePlayer" && AppMaster.Config.is_single_tale == false)
        {
            AppMaster.Instance.PlayBackgroundSound(true, true);
        }

        if (ActiveMonoBehaviourInScene != null)
        {
            // DontRequireReceiver lets a controller without an OnCurtainOpen method ignore the
            // message.
            ActiveMonoBehaviourInScene.SendMessage("OnCurtainOpen", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Runs once the curtain is shut: it takes the AppMaster lock, runs OnClosed, marks the curtain
    /// closed, stops animations, and only then starts the level load.
    /// </summary>
    public void Closed()
    {
        AppMaster.Instance.AcquireLock();
        YouCanBackFromHere = false;

        if (AppMaster.LevelToLoad == "mainMenu" && AppMaster.Config.is_single_tale == true)
        {
            AppMaster.LevelToLoad = "singleTale";
        }
        if (OnClosed != null)
        {
            OnClosed();
        }

        isClosed = true;

        // Stop any possible animation from being active
        // because this cancels levelloading
        Animation anim;
        UnityEngine.Object[] AnimationsInScene = FindObjectsOfType(typeof(Animation));
        for (int i = 0; i < AnimationsInScene.Length; i++)
        {
            anim = (Animation)AnimationsInScene[i];
            anim.Stop();
            // The states are copied into a list before RemoveClip runs on each one, so the
            // removals do not change the sequence being walked.
            foreach (AnimationState animState in anim.Cast<AnimationState>().ToList())
            {
                anim.RemoveClip(animState.clip.name);
            }
        }

        StartCoroutine(DisplayLoadingScreen());
    }

    /// <summary>
    /// Arms the automatic open: the next time Update sees a full bar it opens the curtain, and
    /// Callback runs when Opened fires.
    /// </summary>
    public void OpenWhenAt100P(Action Callback = null)
    {
        this.OpenWhenReadyCallback = Callback;
        this.ShouldOpenWhenAt100Perc = true;
    }

    /// <summary>
    /// Shows the curtain, hides the bar and protips, triggers openIt, stores the callback for
    /// Opened, plays the curtain sound, and asks the scene controller to fill its texts through
    /// SetSceneTexts.
    /// </summary>
    public void openCurtain(sceneLoadedDelegate callback = null)
    {
        if (!isOpening)
        {
            isOpening = true;
            background.SetActive(true);
            disableLoadingBar();
            background.GetComponent<Animator>().SetTrigger("openIt");

            onOpen = callback;

            AppMaster.Parrot.PlaySound("curtain_open", null, 0, null, 0, true);
            if (AppMaster.LevelToLoad != "talePlayer" && AppMaster.Config.is_single_tale == false)
            {
                AppMaster.Instance.PlayBackgroundSound(true, true);
            }

            GameObject SceneController = GameObject.FindGameObjectWithTag("ScriptController");
            string ControllerTypeName = "Controller_" + AppMaster.LevelToLoad;
            Component ActiveMonoBehaviourInScene = null;
            if (SceneController != null)
            {
                ActiveMonoBehaviourInScene = SceneController.GetComponent(ControllerTypeName);
            }

            if (ActiveMonoBehaviourInScene != null)
            {
                ActiveMonoBehaviourInScene.SendMessage("SetSceneTexts", SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Callback becomes OnClosed and runs inside Closed; an open curtain plays closeIt, while a
    /// closed one goes straight to Closed.
    /// </summary>
    public void closeCurtain(Action Callback = null)
    {
        OnClosed = Callback;
        protipsContainer.SetActive(false);
        YouCanBackFromHere = false;
        background.SetActive(true);
        background.GetComponent<Animator>().SetTrigger("setOpened");

        AppMaster.Parrot.StopGracefully();

        // The main menu's plus-one button is hidden only when the tagged controller really is a
        // Controller_mainMenu.
        if (AppMaster.CurrentLevel == "mainMenu")
        {
            if (GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>() != null)
            {
                GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>().HidePlusOneButton();
            }
        }

        if (!isClosed)
        {
            background.GetComponent<Animator>().SetTrigger("closeIt");
            AppMaster.Parrot.PlaySound("curtain_close", null, 0, null, 0, true);
        }
        else
        {
            Closed();
        }
    }

    public void disableLoadingBar()
    {
        percentBarWrapper.SetActive(false);
        protipsContainer.SetActive(false);
    }

    /// <summary>
    /// Takes the AppMaster lock, shows the bar, protips and logo, and starts at 1 %, so the bar
    /// first aims for a width of 5.72; SetProtipText then starts the rotating tips.
    /// </summary>
    public void enableLoadingBar()
    {
        AppMaster.Instance.AcquireLock();
        loadingBarEnabled = true;
        percentBarWrapper.SetActive(true);
        protipsContainer.SetActive(true);
        LoadProtipsLogo();
        percentLoaded = 1.0f;
        SetProtipText();
    }

    private void LoadProtipsLogo()
    {
        // 2 and 3 are the same for this
        int InstanceIdToCheckFor = FTUtilites.getCookieInt("forced_instance_id");
        // A cookie value of 0 counts as unset and falls back to the configured instance id; for
        // example, a cookie of 3 loads ProtipsLogo/logo_2, while 5 loads logo_5.
        InstanceIdToCheckFor = (InstanceIdToCheckFor == 0) ? AppMaster.Config.instanceId : InstanceIdToCheckFor;
        int FilenameInstanceId = (InstanceIdToCheckFor == 2 || InstanceIdToCheckFor == 3) ? 2 : InstanceIdToCheckFor;

        Texture2D spriteTexture = Resources.Load<Sprite>("ProtipsLogo/logo_" + FilenameInstanceId).texture;

        // Wraps the whole texture in a new sprite with a centred pivot.
        this.ProtipsLogoContainer.GetComponent<Image>().sprite = Sprite.Create(spriteTexture, new Rect(0, 0, spriteTexture.width, spriteTexture.height), new Vector2(0.5f, 0.5f));
        this.ProtipsLogoContainer.SetActive(true);
    }

    /// <summary>
    /// Sets progress outright, on the 0 to 100 scale that Update expects.
    /// </summary>
    public void updateLoadingBar(float percent)
    {
        Debug.Log("percent");
        Debug.Log(percent);

        percentLoaded = percent;
    }

    /// <summary>
    /// Adds to the current progress; Update treats any total of 99.9 or more as a full bar.
    /// </summary>
    public void addPercentToLoadingBar(float percent)
    {
        Debug.Log("ADD percent");
        Debug.Log(percent);

        percentLoaded += percent;
    }

    /// <summary>
    /// Yields once per frame until the level load reports done.
    /// </summary>
    IEnumerator DisplayLoadingScreen()
    {
        AsyncOperation async = Application.LoadLevelAsync(AppMaster.LevelToLoad);
        while (!async.isDone)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Shows a tip only once the app bundle has loaded and some tip source exists; otherwise it
    /// retries after 0.25 s through SetProtipTextSimple. While the bar is enabled, each call also
    /// schedules the next tip.
    /// </summary>
    public void SetProtipText()
    {
        // Stop any current protip messages.
        StopCoroutine("ProtipTextTimeout");

        if (AppMaster.Config.AppBundleHasBeenLoadedAtLeastOnce == true
            && (AppMaster.Config.protips != null || AppMaster.Config.RandomProtipText != string.Empty))
        {
            string ProtipText;

            if (AppMaster.Config.protips != null)
            {
                // In the tale player, the tips stored under tale_to_play are used when they exist.
                if (AppMaster.CurrentLevel == "talePlayer"
                    && AppMaster.Config.protips[AppMaster.Config.tale_to_play] != null)
                {
                    // This tale has tailored protips
                    int RandomProtipKey = UnityEngine.Random.Range(0, AppMaster.Config.protips[AppMaster.Config.tale_to_play].Count);

                    // Random.Range with integers excludes its upper bound, so the key stays within
                    // 0 to Count minus 1.
                    ProtipText = AppMaster.Config.protips[AppMaster.Config.tale_to_play][RandomProtipKey];
                }
                else
                {
                    // Randomize protips
                    var protips = new List<string>();

                    // Flattens every tale's tips into a single pool.
                    foreach (SimpleJSON.JSONNode tale in AppMaster.Config.protips.Childs)
                    {
                        foreach (SimpleJSON.JSONNode protip in tale.Childs)
                        {
                            protips.Add(protip.Value);
                        }
                    }

                    // With no tips at all, the random protip text is shown.
                    int RandomProtipKey = UnityEngine.Random.Range(0, protips.Count);
                    // Random.Range(0, 0) returns 0, so an empty pool is handled by the count check
                    // and not by indexing.
                    ProtipText = protips.Count > 0 ? protips[RandomProtipKey] : AppMaster.Config.RandomProtipText;
                }
            }
            else
            {
                ProtipText = AppMaster.Config.RandomProtipText;
            }

            // Coming from single-tale mode replaces any chosen tip with the loading_single_to_main
            // text.
            if (AppMaster.Config.comes_from_single == true)
            {
                ProtipText = AppMaster.Config.Text("loading_single_to_main");
            }

            // The tip goes into the Text on the container's first child.
            protipsContainer.transform.GetChild(0).GetComponent<Text>().text = ProtipText;
        }
        else
        {
            this.Invoke("SetProtipTextSimple", .25f);
        }

        // Set timeout for next protip
        if (loadingBarEnabled == true)
        {
            // Started by name, so the StopCoroutine calls here and in Opened can cancel it.
            StartCoroutine("ProtipTextTimeout");
        }
    }

    void SetProtipTextSimple()
    {
        this.SetProtipText();
    }

    public void ShowWelcomeMessage()
    {
        ProtipsTextContainer.SetActive(true);
        ProtipsTextContainer.GetComponent<Text>().text = AppMaster.Config.WelcomeText;
    }

    /// <summary>
    /// Waits protipsTimeoutSeconds, then SetProtipText shows a new tip and restarts this coroutine,
    /// looping until it is stopped.
    /// </summary>
    IEnumerator ProtipTextTimeout()
    {
        yield return new WaitForSeconds(protipsTimeoutSeconds);
        SetProtipText();
    }

    /// <summary>
    /// Before closing, resumes the tale player when the open popup is SubscriptionPopup and the VIP
    /// type is 3.
    /// </summary>
    public void ClosePopup()
    {
        if (AppMaster.CurrentlyOpenPopupName == "SubscriptionPopup"
            && AppMaster.Config.AppVipType == 3
            && AppMaster.CurrentLevel == "talePlayer")
        {
            if (GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_talePlayer>() != null)
            {
                GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_talePlayer>().UnpauseIfPaused();
            }
        }

        AppMaster.Instance.ClosePopup(null, true);
    }

    /// <summary>
    /// Pauses the tale player while the subscription popup is shown.
    /// </summary>
    public void ShowSubscriptionPopup()
    {
        if (AppMaster.CurrentLevel == "talePlayer")
        {
            if (GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_talePlayer>() != null)
            {
                GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_talePlayer>().PauseIfUnpaused();
            }
        }

        AppMaster.Instance.ShowPopup("SubscriptionPopup");
    }

    public void CloseGate()
    {
        this.GatePopup.SetActive(false);
        this.GateShield.SetActive(false);
    }

    /// <summary>
    /// Raises the shield and hands Callback and the Payment flag to ParentalGate; CloseGate hides
    /// both again.
    /// </summary>
    public void ShowGate(Action Callback, bool Payment)
    {
        this.GateShield.SetActive(true);
        this.GatePopup.GetComponent<ParentalGate>().ShowGate(Callback, Payment);
    }
}
