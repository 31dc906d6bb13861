/*
 * Drives the parents menu, made of a top bar (MenuTop) and a page Container that both slide
 * vertically. The bar moves between CanvasHeight and CanvasHeight minus MenuHeight, and the
 * container moves between CanvasHeight and ContainerBottomOffset. ShowMenu and HideMenu move the
 * bar and store the open state in the "parents_menu_open" cookie. ShowContainerByName picks a page
 * from a button name and swaps which inner container the ScrollRect scrolls; for feedback it waits
 * for a server reply, which ReceiveParentsMenuData handles. MenuIsOpen and ContainerIsOpen record
 * the target state so FixPositions can place both without animation, and FixPositions must run
 * (Start calls it) before any show or hide because it alone sets CanvasHeight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using SimpleJSON;

public class Controller_parentsMenu : MonoBehaviour {
	public GameObject	Container,
						MenuTop,
						ButtonsWrapper,
						CloseBtn,
						ParentsMenu,
						ScrollRect,
						FeedbackContainer,
						AboutUsContainer,
						PrivacyContainer
						;

	/// <summary>
	/// MenuHeight is how far the top bar slides down when it opens, in canvas units.
	/// </summary>
	private float MenuHeight = 171f,
				  MenuShadowSize = 40f,
				  CanvasHeight
				  ;

	/// <summary>
	/// The value is negative so an open container sits 50 units below the canvas bottom;
	/// FixPositions adds the same 50 to its height so it still reaches the top.
	/// </summary>
	private float ContainerBottomOffset = -50f;
	
	/// <summary>
	/// This is true while a page is requested or shown; ReceiveParentsMenuData reads it to drop a
	/// feedback reply that arrives late.
	/// </summary>
	public bool ContainerVisible;
	/// <summary>
	/// This flag guards SetMenuTexts, which overwrites the same labels it reads its keys from.
	/// </summary>
	private bool MenuTextsAreSet;
	private JSONNode FeedbackMessages;
	private bool MenuIsOpen;
	private bool ContainerIsOpen;
	// Use this for initialization
	void Start () {
		FixPositions();
		if(AppMaster.Config != null && !AppMaster.Config.isTablet){
			ButtonsWrapper.GetComponent<RectTransform>().localScale = AppMaster.Config.NonTabletButtonsLocalScale;
			CloseBtn.GetComponent<RectTransform>().localScale = AppMaster.Config.NonTabletButtonsLocalScale;
		}
	}

	public void FixPositions(){
		// The canvas is treated as 2048 units wide, so its height follows the screen's aspect
		// ratio.
		CanvasHeight = FTUtilites.screenH * (2048 / FTUtilites.screenW);

		// Positions come from the state flags, not the running tween, so a re-layout during an
		// animation jumps straight to the end state.
		float MenuTop_Y = MenuIsOpen ? CanvasHeight - MenuHeight : CanvasHeight;
		float Container_Y = ContainerIsOpen ? ContainerBottomOffset : CanvasHeight;

		Container.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,Container_Y);
		// The height is CanvasHeight + 50, so the container spans from the -50 offset up to the
		// canvas top.
		Container.GetComponent<RectTransform>().sizeDelta = new Vector2(Container.GetComponent<RectTransform>().sizeDelta.x, CanvasHeight - ContainerBottomOffset);

		MenuTop.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,MenuTop_Y);
	}

	// Update is called once per frame
	void Update () {
		
	}

	public void ShowFeedbackMenu(){
		// When a custom feedback button is configured, the in-app page is skipped and its URL is
		// opened instead.
		if(!AppMaster.Config.CustomFeedbackButtonVisible){
			FTUtilites.LogAnalyticsEvent("FeedbackButtonPressed");
			// Opening the feedback page counts as reading the unseen messages, so both flags are
			// cleared and the main-menu feedback button is hidden.
			if(AppMaster.Config.UserHasUnseenMessages){
				AppMaster.Config.ShowFeedbackButton = false;
				AppMaster.Config.UserHasUnseenMessages = false;
				GetComponentInParent<Controller_mainMenu>().FeedbackButton.SetActive(false);
			}
			ShowMenu("Feedback");
		}else{
			Application.OpenURL(AppMaster.Config.CustomFeedbackButtonUrl);
		}
	}

	public void ShowMenu(string ShowTab = ""){
		ParentsMenu.SetActive(true);
		// The ComingSoon button is removed when the config hides it; Unity runs Destroy at the end
		// of the frame, so removing a child inside this loop does not disturb the enumeration.
		if(!AppMaster.Config.ComingSoonButtonIsVisible){
			foreach (Transform childTransform in ButtonsWrapper.transform){
				if(childTransform.name == "ComingSoon"){
					Destroy(childTransform.gameObject);
				}
			}
		}
		if(AppMaster.Config.ShowPlusOneButton){
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>().HidePlusOneButton();
		}
		
		ParentsMenu.SetActive(true);
		if(!MenuTextsAreSet){
			SetMenuTexts();
			MenuTextsAreSet = true;
		}
		FTUtilites.setCookie("parents_menu_open", 1);
		MenuIsOpen = true;
		// Any leftover Pressed, Highlighted or Disabled trigger is cleared so each button starts
		// from Normal when the menu opens.
		foreach (Transform tf in ButtonsWrapper.transform){
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Pressed");
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Highlighted");
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Disabled");
			tf.gameObject.GetComponent<Animator>().SetTrigger("Normal");
		}

		// The tween starts from wherever the bar is now, so a reopen during a close animation
		// continues from that point.
		Vector2 posA = MenuTop.GetComponent<RectTransform>().anchoredPosition;
		Vector3 PosA = new Vector3(posA.x,posA.y);
		Vector3 PosB = new Vector3(posA.x,CanvasHeight - MenuHeight);
		GOTransform pos = new GOTransform(PosA,PosB);


		Dictionary<string,GOTransform> POS = new Dictionary<string,GOTransform>();
		POS.Add("move", pos);
		FTUtilites.ChangeGOPosition(MenuTop, POS, 0.3f,true);
		// An optional tab name opens that page straight away; for example, ShowFeedbackMenu passes
		// "Feedback".
		if(!string.IsNullOrEmpty(ShowTab)){
			ShowContainerByName(ShowTab);
		}
	}

	public void HideMenu(){
		if(AppMaster.Config.ShowPlusOneButton){
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>().ShowPlusOneButton();
		}
		FTUtilites.setCookie("parents_menu_open", 0);
		MenuIsOpen = false;

		Vector2 posA = MenuTop.GetComponent<RectTransform>().anchoredPosition;
		Vector3 PosA = new Vector3(posA.x,posA.y);
		Vector3 PosB = new Vector3(posA.x,CanvasHeight);
		GOTransform pos = new GOTransform(PosA,PosB);

		Dictionary<string,GOTransform> POS = new Dictionary<string,GOTransform>();
		POS.Add("move", pos);
		FTUtilites.ChangeGOPosition(MenuTop, POS, 0.3f,true);

		// Closing the menu also slides the page away, but ParentsMenu is deactivated only after
		// the 0.3 s tween has finished.
		HideContainer();
		Invoke("SetParentsMenuInactive",0.3f);
	}

	private void SetParentsMenuInactive(){
		// A reopen within the 0.3 s keeps the menu shown.
		if(!MenuIsOpen){
			ParentsMenu.SetActive(false);
		}
	}

	public void ShowContainer(GameObject btn){
		ShowContainerByName(btn.name);
	}
	
	/// <summary>
	/// Button names also serve as page keys, and the same names go into the analytics event.
	/// </summary>
	public void ShowContainerByName(string ButtonName){
		ContainerVisible = true;
		// Every button is reset to Normal, then the one whose name matches is switched to Pressed,
		// so the chosen tab shows as pressed.
		foreach (Transform tf in ButtonsWrapper.transform){
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Pressed");
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Highlighted");
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Disabled");
			tf.gameObject.GetComponent<Animator>().SetTrigger("Normal");
			if(tf.name == ButtonName){
				tf.gameObject.GetComponent<Animator>().ResetTrigger("Normal");
				tf.gameObject.GetComponent<Animator>().ResetTrigger("Highlighted");
				tf.gameObject.GetComponent<Animator>().ResetTrigger("Disabled");
				tf.gameObject.GetComponent<Animator>().SetTrigger("Pressed");
			}
		}
		FTUtilites.LogAnalyticsEvent("ParentsGatePage_" + ButtonName);
		// "ComingSoon" opens no page: the container closes, which sets ContainerVisible back to
		// false, and a popup is shown instead.
		if(ButtonName == "ComingSoon"){
			HideContainer();
			AppMaster.WebViewShouldBeVisible = false;
			AppMaster.Instance.ShowPopup("ComingSoonPopup");
		}else{
			Vector2 posA = Container.GetComponent<RectTransform>().anchoredPosition;
			Vector3 PosA = new Vector3(posA.x,posA.y);
			Vector3 PosB = new Vector3(posA.x,ContainerBottomOffset);
			GOTransform pos = new GOTransform(PosA,PosB);

			Dictionary<string,GOTransform> POS = new Dictionary<string,GOTransform>();
			POS.Add("move", pos);
			FTUtilites.ChangeGOPosition(Container, POS, 0.3f,true);

			ContainerIsOpen = true;

			// For these four names all three inner pages are hidden first, so "Blog" ends with
			// none shown; any other name slides the container in but leaves the inner pages as
			// they were.
			if(ButtonName == "Blog" || ButtonName == "Feedback" || ButtonName == "AboutUs" || ButtonName == "PrivacyPolicy"){
				FeedbackContainer.SetActive(false);
				AboutUsContainer.SetActive(false);
				PrivacyContainer.SetActive(false);
				
				if(ButtonName == "Feedback"){
					// Feedback content arrives asynchronously, so the feedback page is shown in
					// ReceiveParentsMenuData and not here.
					Hashtable post = new Hashtable();
					AppMaster.FTAjax.Get(ReceiveParentsMenuData, post, "get_parents_menu_feedback");
				}

				if(ButtonName == "PrivacyPolicy"){
					// The ScrollRect is pointed at the chosen page, and the page is moved back to
					// position (0,0) before it is shown.
					ScrollRect.GetComponent<ScrollRect>().content = PrivacyContainer.GetComponent<RectTransform>();
					PrivacyContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
					PrivacyContainer.SetActive(true);
				}

				if(ButtonName == "AboutUs"){
					ScrollRect.GetComponent<ScrollRect>().content = AboutUsContainer.GetComponent<RectTransform>();
					AboutUsContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
					AboutUsContainer.SetActive(true);
				}
			}
		}
	}

	void ReceiveParentsMenuData(JSONNode data){
		// Another page chosen, or the container closed, before the answer came: it is not shown.
		if(!ContainerVisible || AboutUsContainer.activeSelf || PrivacyContainer.activeSelf){
			return;
		}
		FeedbackMessages = data["feedback_messages"];
		// The same content swap as the other pages; FeedbackBehaviour gets the messages before its
		// Init is called.
		ScrollRect.GetComponent<ScrollRect>().content = FeedbackContainer.GetComponent<RectTransform>();
		FeedbackContainer.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,0);
		FeedbackContainer.SetActive(true);
		FeedbackContainer.GetComponent<FeedbackBehaviour>().FeedbackMessages = FeedbackMessages;
		FeedbackContainer.GetComponent<FeedbackBehaviour>().Init();
	}

	public void HideContainer(){
		ContainerVisible = false;
		// Closing a page also clears WebViewShouldBeVisible.
		AppMaster.WebViewShouldBeVisible = false;

		Vector2 posA = Container.GetComponent<RectTransform>().anchoredPosition;
		Vector3 PosA = new Vector3(posA.x,posA.y);
		// The container goes to CanvasHeight, the same closed position FixPositions uses when
		// ContainerIsOpen is false.
		Vector3 PosB = new Vector3(posA.x,CanvasHeight);
		GOTransform pos = new GOTransform(PosA,PosB);

		Dictionary<string,GOTransform> POS = new Dictionary<string,GOTransform>();
		POS.Add("move", pos);
		FTUtilites.ChangeGOPosition(Container, POS, 0.3f,true);
		ContainerIsOpen = false;
	}

	/// <summary>
	/// Every button is returned to its Normal trigger, the same reset ShowMenu does, and no other
	/// state changes.
	/// </summary>
	public void DisableButtons(){
		foreach (Transform tf in ButtonsWrapper.transform){
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Pressed");
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Highlighted");
			tf.gameObject.GetComponent<Animator>().ResetTrigger("Disabled");
			tf.gameObject.GetComponent<Animator>().SetTrigger("Normal");
		}
	}

	/// <summary>
	/// The trimmed text of each label is a key, so "AboutUs" becomes
	/// Config.Text("parents_AboutUs"); a second run would look up "parents_" plus the translated
	/// text. The prefix is empty and adds nothing.
	/// </summary>
	public void SetMenuTexts(){
		foreach (Transform tf in ButtonsWrapper.transform){
			string prefix = string.Empty;
			string langstring = tf.gameObject.GetComponentInChildren<Text>().text.Trim();
			tf.gameObject.GetComponentInChildren<Text>().text = prefix + AppMaster.Config.Text("parents_" + langstring);
		}
		CloseBtn.GetComponentInChildren<Text>().text = AppMaster.Config.Text("parents_close");
	}

	/// <summary>
	/// The URL is built as WebSiteAddress plus a path for the name, and an unknown name adds no
	/// path. Then come the query fields lg (userId), tm (the timestamp), k, fp ("0" on tablets, "1"
	/// otherwise) and app_id.
	/// </summary>
	string GetParentMenuUrlByButtonName(string ButtonName){
		string url = AppMaster.Config.WebSiteAddress;
		switch(ButtonName){
			case "Blog":
				url +="blog";
			break;
			case "Feedback":
				url +="feedback";
			break;
			case "AboutUs":
				url +="about";
			break;
			case "PrivacyPolicy":
				url +="privacy";
			break;
		}
		int now = FTUtilites.unixTimestamp();
		url = url + "/?lg=" + AppMaster.Config.userId;
		url = url + "&tm=" + now;
		// k is the MD5 of userId, "unity" and the same now used for tm, so both fields come from
		// one timestamp read.
		url = url + "&k=" + FTUtilites.MD5(AppMaster.Config.userId + "unity" + now);
		url = url + "&fp=" + (AppMaster.Config.isTablet ? "0" : "1");
		url = url + "&app_id=" + AppMaster.Config.single_tale_id;
		return url;
	}
}
