/*
 * Asks the user whether to receive push notifications. The display and each answer are reported
 * through push_popup requests and analytics events. An answer also sends
 * set_user_receive_notifications and sets the stored setting to 1 or 0 only when that request
 * succeeds. Yes also registers for iOS notifications, and both answers close the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Notifications : MonoBehaviour {
	public GameObject Title;
	public GameObject Subtitle;
	
	public GameObject ButtonYes;
	public GameObject ButtonNo;
	public GameObject MoreText;
	
	void Start() {
		
		// Phones shrink the popup by the same scale the rating popup uses.
		if (!AppMaster.Config.isTablet) {
			gameObject.GetComponent<RectTransform>().localScale = AppMaster.Config.RatingNotifPopupPhoneScale;
		}
		
		var pushPopupParams = new System.Collections.Hashtable();
		pushPopupParams["push_popup"] = 1;
		AppMaster.FTAjax.Get(null, pushPopupParams, "push_popup", false, null, string.Empty);
		
		FTUtilites.LogAnalyticsEvent("NotificationsPopup");
		
		Title.GetComponent<Text>().text = AppMaster.Config.Text("push_popup_title");
		Subtitle.GetComponent<Text>().text = AppMaster.Config.Text("push_popup_text");
		
		ButtonYes.GetComponent<Text>().text = AppMaster.Config.Text("push_popup_yes");
		ButtonNo.GetComponent<Text>().text = AppMaster.Config.Text("push_popup_no");
		
		MoreText.GetComponent<Text>().text = AppMaster.Config.Text("push_popup_more");
	}
	
	public void ClickYes() {
		var pushPopupParams = new System.Collections.Hashtable();
		pushPopupParams["push_popup_yes"] = 1;
		AppMaster.FTAjax.Get(null, pushPopupParams, "push_popup", false, null, string.Empty);

		var notificationsParams = new System.Collections.Hashtable();
		notificationsParams["receive_notifications"] = 1;
		// The two requests are independent; if this one fails, the local setting stays as it was.
		AppMaster.FTAjax.Get(delegate(SimpleJSON.JSONNode data) {
			AppMaster.Config.receive_notifications = 1;
		}, notificationsParams, "set_user_receive_notifications", false, null, string.Empty);
		
		FTUtilites.LogAnalyticsEvent("NotificationsPopupYes");

		// Only Yes registers; No records the choice without registering.
		AppMaster.Instance.RegisterIOSNotifications();

		AppMaster.Instance.ClosePopupSimple();
	}
	
	public void ClickNo() {
		var pushPopupParams = new System.Collections.Hashtable();
		pushPopupParams["push_popup_no"] = 1;
		AppMaster.FTAjax.Get(null, pushPopupParams, "push_popup", false, null, string.Empty);

		var notificationsParams = new System.Collections.Hashtable();
		notificationsParams["receive_notifications"] = 0;
		AppMaster.FTAjax.Get(delegate(SimpleJSON.JSONNode data) {
			AppMaster.Config.receive_notifications = 0;
		}, notificationsParams, "set_user_receive_notifications", false, null, string.Empty);
		
		FTUtilites.LogAnalyticsEvent("NotificationsPopupNo");
		
		AppMaster.Instance.ClosePopupSimple();
	}
}
