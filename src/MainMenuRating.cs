/*
 * Shows the main-menu rating popup and reports each step to the server as an m_rating request with
 * a type of displayed, yes or no. Rate also opens the app store before closing, and both buttons
 * close through ClosePopupSimple.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MainMenuRating : MonoBehaviour {
	
	public GameObject Title;
	public GameObject Subtitle;
	
	public GameObject ButtonRate;
	public GameObject ButtonNo;
	
	void Start() {
		
		// The flag is cleared as soon as the popup appears, whichever button is pressed later.
		AppMaster.Config.ShowMenuRatingPopup = false;
		
		// Phones use the configured smaller scale; tablets keep the prefab size.
		if (!AppMaster.Config.isTablet) {
			gameObject.GetComponent<RectTransform>().localScale = AppMaster.Config.RatingNotifPopupPhoneScale;
		}
		
		var ratingParams = new System.Collections.Hashtable();
		ratingParams["type"] = "displayed";

		AppMaster.FTAjax.Get(null, ratingParams, "m_rating", false, null, string.Empty);
		
		Title.GetComponent<Text>().text = AppMaster.Config.Text("m_rating_popup_title");
		Subtitle.GetComponent<Text>().text = AppMaster.Config.Text("m_rating_popup_text");
		
		ButtonRate.GetComponent<Text>().text = AppMaster.Config.Text("m_rating_popup_yes");
		ButtonNo.GetComponent<Text>().text = AppMaster.Config.Text("m_rating_popup_no");
	}
	
	public void Rate() {
		var ratingParams = new System.Collections.Hashtable();
		ratingParams["type"] = "yes";

		AppMaster.FTAjax.Get(null, ratingParams, "m_rating", false, null, string.Empty);
		
		AppMaster.Instance.navigateToAppStore();
		AppMaster.Instance.ClosePopupSimple();
	}
	
	public void NoThanks() {
		var ratingParams = new System.Collections.Hashtable();
		ratingParams["type"] = "no";

		AppMaster.FTAjax.Get(null, ratingParams, "m_rating", false, null, string.Empty);
		
		AppMaster.Instance.ClosePopupSimple();
	}
}
