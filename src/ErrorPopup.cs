/*
 * Shows either an error popup or a no-internet popup, chosen by AppMaster.ErrorPopup, with the
 * matching sound, image and localized texts. On OK it maps AppMaster.ErrorPopupAction to a
 * follow-up step, which runs when the popup closes. For retryable loads it restarts config init.
 * Other steps leave the tale player, close the games screen, or take the character house back to
 * the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ErrorPopup : MonoBehaviour {
	
	public GameObject NoInternetImage;
	public GameObject ErrorImage;
	public GameObject Title;
	public GameObject Subtitle;
	public GameObject ButtonOK;
	
	void Start() {
		
		// The prefix picks the text keys; for example "error" gives error_popup_title.
		string Prefix = string.Empty;
		
		if (AppMaster.ErrorPopup) {
			AppMaster.Parrot.PlaySound("errorPopup");
			Prefix = "error";
			
			NoInternetImage.SetActive(false);
			ErrorImage.SetActive(true);
		} else {
			AppMaster.Parrot.PlaySound("noInternet");
			Prefix = "no_internet";
			
			NoInternetImage.SetActive(true);
			ErrorImage.SetActive(false);
		}
		
		Title.GetComponent<Text>().text = AppMaster.Config.Text(Prefix + "_popup_title");
		Subtitle.GetComponent<Text>().text = AppMaster.Config.Text(Prefix + "_popup_subtitle");
		ButtonOK.GetComponent<Text>().text = AppMaster.Config.Text(Prefix + "_popup_button_ok");
		
		//на фейлър при зареждане на тайла, да пауза тайла в случай че не излезе веднага от него
		if (AppMaster.ErrorPopupAction == "DownloadTaleSecondaryBundle") {
			GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
			if (ScriptController != null && ScriptController.GetComponent<Controller_talePlayer>() != null) {
				ScriptController.GetComponent<Controller_talePlayer>().pauseUnpause(true);
			}
		}
	}
	
	public void ButtonClicked() {
		
		
		List<string> GoBackActions = new List<string>() {"tale", "DownloadTaleFirstBundle", "DownloadTaleSoundBundle", "DownloadTaleSecondaryBundle"};
		List<string> RetryActions = new List<string>() {"init", "DownloadAppBundle", "DownloadSingleTaleBundle"};
		
		// The action lists and names do not overlap, so at most one branch assigns OnAction; any
		// other action passes null to ClosePopup.
		System.Action OnAction = null;
		
		// The delegates capture this local copy, so they use the action as it was when the button
		// was pressed.
		string act = AppMaster.ErrorPopupAction;
		
		if (RetryActions.Contains(act)) {
			OnAction = delegate {
				AppMaster.Config.Init(true);
			};
		}
		
		if (GoBackActions.Contains(act)) {
			OnAction = delegate {
				GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
				if (ScriptController != null && ScriptController.GetComponent<Controller_talePlayer>() != null) {

					// Audio is not resumed after a secondary-bundle failure, which matches the
					// pause that Start applies in that case.
					bool ResumeAudio = true;
					if (act == "DownloadTaleSecondaryBundle") {
						ResumeAudio = false;
					}

					// In single-tale mode the player returns to the single-tale screen; otherwise
					// it returns to tale selection.
					if (AppMaster.Config.is_single_tale) {
						ScriptController.GetComponent<Controller_talePlayer>().goBackToSingleTaleScreen(false, ResumeAudio);
					} else {
						ScriptController.GetComponent<Controller_talePlayer>().goBackToTaleSelectionScreen(ResumeAudio);
					}
				}
			};
		}
		
		if (AppMaster.ErrorPopupAction == "DownloadTaleBundleForGames") {
			OnAction = delegate {
				GameObject Wrapper = GameObject.Find("GamesWrapper");
				
				if (Wrapper != null && Wrapper.GetComponent<GamesController>() != null) {
					Wrapper.GetComponent<GamesController>().CloseAll(true);
				}
			};
		}
		
		if (AppMaster.ErrorPopupAction == "get_next_tale") {
			OnAction = delegate {
				GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
				if (ScriptController != null && ScriptController.GetComponent<Controller_characterHouse>() != null) {
					ScriptController.GetComponent<Controller_characterHouse>().BackToMainMenu(true);
				}
			};
		}
		
		AppMaster.Instance.ClosePopup(OnAction);
	}
}
