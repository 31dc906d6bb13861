/*
 * Shows the rate-us popup and reports to the server through rate_us_popup requests. On display it
 * sends popup_shown with group_id 1, then sends rates, reminders or no_thanks depending on the
 * button pressed. Each choice also logs an analytics event and closes the popup, and only Rate
 * opens the app store.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Rating : MonoBehaviour {
	
	public GameObject Title;
	public GameObject Subtitle;
	public GameObject Subtitle2;
	
	public GameObject ButtonRate;
	public GameObject ButtonLater;
	public GameObject ButtonNo;
	
	void Start() {
		
		var ratingParams = new System.Collections.Hashtable();
		ratingParams["popup_shown"] = 1;
		ratingParams["group_id"] = 1;

		// No callback is given, so the texts are set whatever the request's result.
		AppMaster.FTAjax.Get(null, ratingParams, "rate_us_popup", false, null, string.Empty);
		
		Title.GetComponent<Text>().text = AppMaster.Config.Text("rating_popup_title");
		Subtitle.GetComponent<Text>().text = AppMaster.Config.Text("rating_popup_text_1");
		Subtitle2.GetComponent<Text>().text = AppMaster.Config.Text("rating_popup_text_2");
		
		ButtonRate.GetComponent<Text>().text = AppMaster.Config.Text("rating_popup_yes");
		ButtonLater.GetComponent<Text>().text = AppMaster.Config.Text("rating_popup_maybe");
		ButtonNo.GetComponent<Text>().text = AppMaster.Config.Text("rating_popup_no");
		
		FTUtilites.LogAnalyticsEvent("RatingPopup");
	}
	
	public void Rate() {
		var ratingParams = new System.Collections.Hashtable();
		ratingParams["rates"] = 1;

		AppMaster.FTAjax.Get(null, ratingParams, "rate_us_popup", false, null, string.Empty);
		
		FTUtilites.LogAnalyticsEvent("RatingPopupYes");
		
		AppMaster.Instance.navigateToAppStore();
		AppMaster.Instance.ClosePopupSimple();
	}
	
	public void MaybeLater() {
		var ratingParams = new System.Collections.Hashtable();
		ratingParams["reminders"] = 1;
		// Later also sends the current total_tale_plays count from config.
		ratingParams["total_tale_plays"] = AppMaster.Config.total_tale_plays;

		AppMaster.FTAjax.Get(null, ratingParams, "rate_us_popup", false, null, string.Empty);
		
		FTUtilites.LogAnalyticsEvent("RatingPopupLater");
		
		AppMaster.Instance.ClosePopupSimple();
	}
	
	public void NoThanks() {
		var ratingParams = new System.Collections.Hashtable();
		ratingParams["no_thanks"] = 1;

		AppMaster.FTAjax.Get(null, ratingParams, "rate_us_popup", false, null, string.Empty);
		
		FTUtilites.LogAnalyticsEvent("RatingPopupNo");
		
		AppMaster.Instance.ClosePopupSimple();
	}
}
