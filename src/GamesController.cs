/*
 * Runs the games popup shown for a tale, with a mix-and-match game and a puzzle game. GetGamesData
 * picks the game data from one of three sources, caches it, and sets TaleData and UsingTaleId.
 * LoadTaleBundles and GetTexture read those values, so GetGamesData must run first.
 * LoadTaleBundles starts downloads of the tale's slide asset bundles, which are split into
 * numbered packs. Update polls until every pack has arrived and then runs the stored callback.
 * Game buttons follow a two-tap pattern: the first tap expands the button and plays its title, and
 * a second tap while it is expanded opens the game prefab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SimpleJSON;

public class GamesController : MonoBehaviour {
        public Dictionary<string, Sprite> LoadedImagesSprites = new Dictionary<string, Sprite>();
        
        public GameObject GamesShield;
        
        public GameObject GamesBoard;
        public GameObject PopupContainer;
        public GameObject PopupMask;
        public GameObject MixAndMatchPrefab;
        public GameObject PuzzlePrefab;
        
        public float MyHeight;
        public float MyWidth;
        
        public bool PuzzleHasBeenPlayed;
        public GameObject PuzzleButton;
        public GameObject MixAndMatchButton;
        
        /// <summary>
        /// True while the matching button is expanded; a tap in that state opens the game instead
        /// of expanding again.
        /// </summary>
        bool PuzzleExpanded;
        bool MixAndMatchExpanded;
        
        float SecondsBeforeButtonCollapse = 5;
        
        /// <summary>
        /// Makes the "tap again" hint play only once for this controller, whichever game button
        /// triggers it.
        /// </summary>
        bool SaidTapAgain;
        
        public bool IAmInCharacterHouse;
        
        public Dictionary<string, Texture2D> GamesImages = new Dictionary<string, Texture2D>();

        public GameObject Loader;

        /// <summary>
        /// True when the data came from AppMaster.GamesData rather than the single-tale or
        /// character-house sources.
        /// </summary>
        bool WorkingWithTalePlayerData;
        
        JSONNode GameData;
        JSONNode TaleData;
        
        /// <summary>
        /// Loaded bundles and their URLs, keyed by pack number starting at 1.
        /// </summary>
        Dictionary<int, AssetBundle> AssetBundles = new Dictionary<int, AssetBundle>();
        Dictionary<int, string> AssetBundlesUrls = new Dictionary<int, string>();

        GameObject CurrentlyOpenPopup;
        bool downloadInProgress;

        Action DownloadCallback;
        
        /// <summary>
        /// Pack count expected by the current download; Update compares the loaded count against
        /// it.
        /// </summary>
        int TotalBundlesCount;
        int UsingTaleId;

        /// <summary>
        /// Resolution the popup was last sized for; SetPopupSize redoes the layout only when
        /// FTUtilites.screenW or screenH differs from it.
        /// </summary>
        Vector2 PopupResSetFor = Vector2.zero;
		
		// Unity functions:
        
        void Update()
        {
                // Completion is detected by polling the loaded count each frame instead of inside
                // each download handler. The callback is cleared after it runs so it fires once.
                if(downloadInProgress && AssetBundles.Count == TotalBundlesCount)
                {
                        downloadInProgress = false;
                        DownloadCallback();
                        DownloadCallback = null;
                }
                
                SetPopupSize();
        }
        
        // Public functions:
        
        public void Init()
        {
                SetPopupSize();
                HidePopupMask();
        }
        
        /// <summary>
        /// Mirrors the canvas sizing in FTUtilites.setupCamera. In the character house the height
        /// is fixed at 1536 and the width is scaled; otherwise the width is fixed at 2048 and the
        /// height is scaled.
        /// </summary>
        void SetPopupSize()
        {
                if(PopupResSetFor.x != FTUtilites.screenW || PopupResSetFor.y != FTUtilites.screenH)
                {
                        if(IAmInCharacterHouse == true)
                        {
                                MyWidth = FTUtilites.screenW / FTUtilites.screenH * 1536;
                                MyHeight = 1536;
				
                                this.gameObject.transform.SetParent(GameObject.FindGameObjectWithTag("SceneCanvas").transform);
				
                                // SetParent keeps the world transform by default, which can change
                                // the local scale, so the scale is reset to 1 after reparenting.
                                this.gameObject.transform.localScale = new Vector3(1, 1, 1);
                                this.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                        }
                        else
                        {
                                MyWidth = 2048;
                                MyHeight = FTUtilites.screenH / FTUtilites.screenW * 2048;

                                this.gameObject.transform.SetParent(GameObject.Find("SingleTaleControls").transform);
				
                                this.gameObject.transform.localScale = new Vector3(1, 1, 1);
                                this.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
                        }
			
                        this.GetComponent<RectTransform>().sizeDelta = new Vector2(MyWidth, MyHeight);
			
                        PopupResSetFor.x = FTUtilites.screenW;
                        PopupResSetFor.y = FTUtilites.screenH;
                }
        }

        public void SetLoaderActive(bool IsActive)
        {
                Loader.SetActive(IsActive);
        }

        public bool GetWorkingWithTalePlayerData()
        {
                return WorkingWithTalePlayerData;
        }
        
        /// <summary>
        /// Returns cached data once loaded. Otherwise the source is chosen in order: a non-empty
        /// AppMaster.GamesData, then the single-tale data, then the character house's next tale.
        /// Slide data comes from "tale_data_for_games" when present, else from "tale_data".
        /// </summary>
        public JSONNode GetGamesData()
        {
                if(GameData != null)
                        return GameData;

                if(AppMaster.GamesData != null && AppMaster.GamesData.Count > 0) 
                {
                        WorkingWithTalePlayerData = true;
                        GameData = AppMaster.GamesData;
                }
                else
                {
                        WorkingWithTalePlayerData = false;
                        
                        if(AppMaster.SingleTaleGamesData != null)
                        {
                                //SingleTale gamesData
                                GameData = AppMaster.SingleTaleGamesData;
                        }
                        else
                        {
                                GameData = GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().NextTaleData;
                        }
                }
                                
                TaleData = GameData["tale_data_for_games"] != null ? GameData["tale_data_for_games"] : GameData["tale_data"];
                UsingTaleId = GameData["game_data"]["tale_id"].AsInt;	
                
                return GameData;
        }
        
        /// <summary>
        /// Asks for ceil(slides / slides per bundle) packs; 25 slides at 10 per bundle gives packs
        /// 1 to 3. The callback runs at once when every pack is already loaded, including zero
        /// slides, or in single-tale mode. Otherwise only the missing packs are requested and
        /// Update runs the callback.
        /// </summary>
        public void LoadTaleBundles(int TaleId, Action Callback)
        {
                TotalBundlesCount = Mathf.CeilToInt(TaleData.Count / (float)AppMaster.Config.TaleBundlesSlidesPerBundle);
                
                if(TotalBundlesCount == AssetBundles.Count)
                {
                        Callback();
                        return;
                }
		
                if(AppMaster.Config.is_single_tale == true)
                {
                        Callback();
                        return;
                }
		
                DownloadCallback = Callback;
                downloadInProgress = true;
		
                for(int i = 1; i <= TotalBundlesCount; i++)
                {
			
                        if(AssetBundles.ContainsKey(i) == false)
                        {
                                DownloadBundle(i, TaleId);
                        }
                }
        }
        
        private void DownloadBundle(int PackId, int TaleId)
        {
                // The bundle_created value from the game data is passed to the downloader together
                // with the URL.
                int BundleCreatedDateSeconds = GameData["bundle_created"].AsInt;

		string BundleUrl = AppMaster.Config.cdnPathBundles + "appAssets/bundles/" + AppMaster.Config.bundlePrefix+ "_"+AppMaster.Config.platform_for_bundles+"_tale_" + AppMaster.Config.instanceId + "_" + TaleId + "_pack" + PackId + ".Bundle";

                // Records the loaded pack and its URL; Update counts these entries to detect
                // completion. Dictionary.Add throws if the same pack number is stored twice.
                Action<AssetBundle> HandleLoad = delegate(AssetBundle BundleInstance) {

                        AssetBundles.Add(PackId, BundleInstance);
                        AssetBundlesUrls.Add(PackId, BundleUrl);
			
			AppMaster.FTBundle.Dispose(BundleUrl, false);
                };
		
		AppMaster.FTBundle.Download(BundleUrl, BundleCreatedDateSeconds, "DownloadTaleBundleForGames", HandleLoad, null, null, true, true);				
        }
        
        /// <summary>
        /// Disposes every loaded pack through its stored URL, then frees unused assets and runs
        /// garbage collection. The dictionaries are replaced so the next LoadTaleBundles downloads
        /// everything again.
        /// </summary>
        public void UnloadBundles()
        {
                foreach(int PackId in AssetBundles.Keys)
                {
			AppMaster.FTBundle.Dispose(AssetBundlesUrls[PackId], true);
                }
		
                Resources.UnloadUnusedAssets();
                GC.Collect();
		
                AssetBundles = new Dictionary<int, AssetBundle>();
                AssetBundlesUrls = new Dictionary<int, string>();
        }

        /// <summary>
        /// For tale bundles, counts slides up to the one whose background name, without extension,
        /// equals TextureName, and maps that position to a pack. With 10 slides per bundle, slide
        /// 13 gives floor(12 / 10) + 1 = 2. With no match the counter ends at the last slide, so
        /// the last pack is searched. For the single tale the texture comes from a Sprite in
        /// Resources.
        /// </summary>
        public Texture2D GetTexture(string TextureName)
        {
                if(UsingTaleId != AppMaster.Config.single_tale_id)
                {
                        int counter = 0;
                        foreach(JSONNode TaleSlide in TaleData.Childs) 
                        {
                                counter++;

                                string slideName = (string)TaleSlide["background"];
                                int dotPos = slideName.IndexOf(".");
                                if(dotPos != -1) {
                                        slideName = slideName.Substring(0, slideName.IndexOf("."));
                                }

                                if(slideName == TextureName) {                        
                                        break;
                                }
                        }

                        int packId = Mathf.FloorToInt((counter - 1) / (float)AppMaster.Config.TaleBundlesSlidesPerBundle) + 1;
                        return AssetBundles[packId].LoadAsset(TextureName, typeof(Texture2D)) as Texture2D;
                }
                else
                {
                        return Resources.Load<Sprite>(TextureName).texture;
                }
        }
		
	public void ShowGames()
	{
		// The "look at all the games" line plays only once, guarded by a flag on AppMaster.
		if(AppMaster.SaidLookAtAllTheGames == false)
		{
			AppMaster.SaidLookAtAllTheGames = true;
			AppMaster.Parrot.PlaySound("gamePopup");
		}
		
		this.gameObject.SetActive(true);
		
		ShowGamesBoard();
	}
	
	public void HideGames()
	{
		// Bundles are released whenever the games view is hidden, so the next opening reloads
		// them.
		UnloadBundles();		
		this.gameObject.SetActive(false);
	}
	
	public void ShowGamesBoard()
	{
        AppMaster.GamesBoardVisible = true;
		GamesBoard.SetActive(true);
	}
	
	public void HideGamesBoard()
	{
		AppMaster.GamesBoardVisible = false;
		GamesBoard.SetActive(false);
	}
	
	public void ShowPopupMask()
	{
		PopupMask.SetActive(true);
	}
	
	public void HidePopupMask()
	{
		PopupMask.SetActive(false);
	}
	
	/// <summary>
	/// Marking the button as expanded makes StartMixAndMatch skip the expand step and open the game
	/// directly.
	/// </summary>
	public void ForceStartMixAndMatch()
	{
		MixAndMatchExpanded = true;
		HideGamesBoard();
		this.gameObject.SetActive(true);
		StartMixAndMatch();
	}
	
	/// <summary>
	/// Same as ForceStartMixAndMatch but for the puzzle.
	/// </summary>
	public void ForceStartPuzzle()
	{
		PuzzleExpanded = true;
		HideGamesBoard();
		this.gameObject.SetActive(true);
		StartPuzzle();
	}
	
	public void StartMixAndMatch()
	{
		if(GetGamesData() == null)
			return;

		// First tap: expand this button, restart the auto-collapse timer and collapse the other
		// button. Then play the title, and after it the "tap again" hint the first time only.
		if(MixAndMatchExpanded == false && AppMaster.Config.is_single_tale != true)
		{
                        // StopCoroutine by name affects only coroutines started by name, which is
                        // why StartCoroutine also uses the string form.
                        StopCoroutine("CollapseMixAndMatch");
		
                        MixAndMatchButton.GetComponent<Animator>().ResetTrigger("Collapse");
                        MixAndMatchButton.GetComponent<Animator>().SetTrigger("Expand");
			
                        MixAndMatchExpanded = true;
                        StartCoroutine("CollapseMixAndMatch");
			
                        ForceCollapsePuzzle();
			
                        AppMaster.Parrot.PlaySound("mixAndMatchTitle", null, 0, delegate() {
                                if(SaidTapAgain == false)
                                {
                                        SaidTapAgain = true;
                                        AppMaster.Parrot.PlaySound("gamesTapAgain", null, 0.35f);
                                }
                        });
		}
		else
		{
			// In single-tale mode the button never expands, so each tap opens the game and this
			// path also shows the controller and hides the board.
			if(AppMaster.Config.is_single_tale == true)
			{
				this.gameObject.SetActive(true);
				HideGamesBoard();
			}
			
			AppMaster.Parrot.StopLine();
			SendAStartGameRequest();
			
			AppMaster.GameIsActive = true;
                        AppMaster.Instance.FadeBackgroundAudio(false, true);
			
			// The prefab is created under PopupContainer and its scale reset to 1. CloseGame
			// destroys it through CurrentlyOpenPopup.
			CurrentlyOpenPopup = (GameObject)Instantiate(MixAndMatchPrefab, Vector3.zero, Quaternion.identity);
			CurrentlyOpenPopup.name = "MixAndMatchContainer";
			CurrentlyOpenPopup.transform.SetParent(PopupContainer.transform);
			CurrentlyOpenPopup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			
			ShowPopupMask();
			
			if(AppMaster.Config.is_single_tale != true)
			{
				ForceCollapseMixAndMatch();
			}
		}
	}
	
	private void ForceCollapseMixAndMatch()
	{
                StopCoroutine("CollapseMixAndMatch");
		
                MixAndMatchButton.GetComponent<Animator>().ResetTrigger("Expand");
                MixAndMatchButton.GetComponent<Animator>().SetTrigger("Collapse");
		
                MixAndMatchExpanded = false;
	}
	
	/// <summary>
	/// Collapses the button if no second tap comes within SecondsBeforeButtonCollapse seconds.
	/// </summary>
	private IEnumerator CollapseMixAndMatch()
	{
		yield return new WaitForSeconds(SecondsBeforeButtonCollapse);
		ForceCollapseMixAndMatch();
	}
	
	
	public void StartPuzzle()
	{
		if(GetGamesData() == null)
			return;
		
		// Same two-tap flow as StartMixAndMatch, with the roles of the two buttons swapped.
		if(PuzzleExpanded == false && AppMaster.Config.is_single_tale != true)
		{
			StopCoroutine("CollapsePuzzle");
			
			PuzzleButton.GetComponent<Animator>().ResetTrigger("Collapse");
			PuzzleButton.GetComponent<Animator>().SetTrigger("Expand");
			
			PuzzleExpanded = true;
			StartCoroutine("CollapsePuzzle");
			
			ForceCollapseMixAndMatch();
			
			AppMaster.Parrot.PlaySound("puzzleTitle", null, 0, delegate() {
				if(SaidTapAgain == false)
				{
					SaidTapAgain = true;
					AppMaster.Parrot.PlaySound("gamesTapAgain", null, 0.35f);
				}
			});
		}
		else
		{
			if(AppMaster.Config.is_single_tale == true)
			{
				this.gameObject.SetActive(true);
				HideGamesBoard();
			}
			
			AppMaster.Parrot.StopLine();
			SendAStartGameRequest();
			
			AppMaster.GameIsActive = true;
                        AppMaster.Instance.FadeBackgroundAudio(false, true);
			
			CurrentlyOpenPopup = (GameObject)Instantiate(PuzzlePrefab, Vector3.zero, Quaternion.identity);
			CurrentlyOpenPopup.name = "PuzzleContainer";
			CurrentlyOpenPopup.transform.SetParent(PopupContainer.transform);
			CurrentlyOpenPopup.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			
			ShowPopupMask();
			
			if(AppMaster.Config.is_single_tale != true)
			{
				ForceCollapsePuzzle();
			}
		}
	}

	private void ForceCollapsePuzzle()
	{
		StopCoroutine("CollapsePuzzle");

		PuzzleButton.GetComponent<Animator>().ResetTrigger("Expand");
		PuzzleButton.GetComponent<Animator>().SetTrigger("Collapse");
		
		PuzzleExpanded = false;
	}
	
	private IEnumerator CollapsePuzzle()
	{
		yield return new WaitForSeconds(SecondsBeforeButtonCollapse);
		ForceCollapsePuzzle();
	}
	
	/// <summary>
	/// Does nothing when no game is open. Otherwise it restores the game-active flag and background
	/// audio and destroys the popup. Outside the character house it also hides the whole
	/// controller.
	/// </summary>
	public void CloseGame()
	{
		if(CurrentlyOpenPopup == null)
			return;
		
		AppMaster.Parrot.StopLine();
		
		AppMaster.GameIsActive = false;
                AppMaster.Instance.FadeBackgroundAudio(true, true);
		
		Destroy(CurrentlyOpenPopup);
		CurrentlyOpenPopup = null;
		
		HidePopupMask();
		
		if(IAmInCharacterHouse == false)
		{
			this.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Without ForceClose, an open game blocks closing and the call returns. With ForceClose, the
	/// game is closed first and then the games view is hidden and marked as not visible.
	/// </summary>
	public void CloseAll(bool ForceClose = false)
	{
		if(CurrentlyOpenPopup != null && ForceClose == false)
			return;
		
		if(ForceClose == true)
		{
			CloseGame();
		}
		
		if(CurrentlyOpenPopup)
		{
			CloseGame();
			return;
		}

		HideGames();
		AppMaster.GamesBoardVisible = false;
	}
	
	/// <summary>
	/// Reports a game launch to the "game_launched" endpoint without handling the response.
	/// </summary>
	private void SendAStartGameRequest()
	{
		AppMaster.FTAjax.Get(null, null, "game_launched", false);
	}
}
