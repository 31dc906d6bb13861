/*
 * Runs the coming-soon popup. It sets the notification toggle from the stored setting, fetches the
 * latest-tales list once and keeps it in AppMaster.Config.ComingSoonData for later openings, then
 * builds one image slide and one bullet per tale. CurrentlyShownImage selects the slide whose
 * date, title and subtitle are shown. InitRotation waits CarouselTimeoutSeconds and calls
 * ImagesRotation, which advances the index with wrap-around and starts InitRotation again, so the
 * carousel keeps cycling while there are two or more tales. Images and Bullets share indices, so
 * the nth bullet marks the nth slide.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ComingSoonPopupBehaviour : MonoBehaviour {
	
	public GameObject Title;
	public GameObject Subtitle;
	public GameObject Toggle;
	public GameObject ComingOnText;
	
	public GameObject ToggleGO;
	
	public GameObject ImagesContainer;
	public GameObject BulletsContainer;
	public GameObject ImagePrefab;
	public GameObject BulletPrefab;
	
	public GameObject ComingOnDate;
	public GameObject TaleTitle;
	public GameObject TaleSubtitle;
	
	public float CarouselTimeoutSeconds = 1f;
	
	/// <summary>
	/// Starts at 0, so the first tale is the one shown when the carousel is built.
	/// </summary>
	private int CurrentlyShownImage;
	
	private List<GameObject> Images = new List<GameObject>();
	private List<GameObject> Bullets = new List<GameObject>();
	
	/// <summary>
	/// When true, the subtitle text object is hidden for tales that have no subtitle.
	/// </summary>
	public bool HideSubtitleContainer = true;
	
	void Start() {
		
		// Only iOS shows the explanatory subtitle and the notification toggle.
		if (AppMaster.Config.platform == "ios") {
			Subtitle.SetActive(true);
			ToggleGO.SetActive(true);
		} else {
			Subtitle.SetActive(false);
			ToggleGO.SetActive(false);
		}
		
		// For an iOS user whose stored setting is -1, a push_popup_star request is sent with no
		// response handler.
		if (AppMaster.Config.receive_notifications == -1 && AppMaster.Config.platform == "ios") {
			var pushPopupParams = new System.Collections.Hashtable();
			pushPopupParams["push_popup_star"] = 1;
			AppMaster.FTAjax.Get(null, pushPopupParams, "push_popup", false, null, string.Empty);
		}
		
		ToggleGO.GetComponent<Toggle>().isOn = (AppMaster.Config.receive_notifications == 1);
		
		// The tale list is requested only when nothing is cached; CompleteInit then stores the
		// carousel_data part and builds the carousel from it.
		if (AppMaster.Config.ComingSoonData == null) {
			AppMaster.FTAjax.Get(CompleteInit, null, "get_latest_tales", false, null, string.Empty);
		} else {
			InitCarousel(AppMaster.Config.ComingSoonData);
		}
		
		Title.GetComponent<Text>().text = AppMaster.Config.Text("popup_coming_soon_title");
		Subtitle.GetComponent<Text>().text = AppMaster.Config.Text("popup_coming_soon_text");
		Toggle.GetComponent<Text>().text = AppMaster.Config.Text("popup_coming_soon_notify");
		ComingOnText.GetComponent<Text>().text = AppMaster.Config.Text("popup_coming_soon_coming_on");
	}
	
	public void CheckboxPressed(bool isOn) {
		
		// A press that matches the stored value sends nothing. The stored setting changes only in
		// the success callback, so until the server answers, later presses are compared against
		// the old value.
		bool currentlyOn = AppMaster.Config.receive_notifications == 1;
		
		if (isOn == currentlyOn) {
			return;
		}
		
		int receive = isOn ? 1 : 0;
		var notificationsParams = new System.Collections.Hashtable();
		notificationsParams["receive_notifications"] = receive;
		AppMaster.FTAjax.Get(delegate(SimpleJSON.JSONNode data) {
			AppMaster.Config.receive_notifications = receive;
		}, notificationsParams, "set_user_receive_notifications", false, null, string.Empty);
	}
	
	public void CompleteInit(SimpleJSON.JSONNode data) {
		AppMaster.Config.ComingSoonData = data["carousel_data"];
		InitCarousel(AppMaster.Config.ComingSoonData);
	}
	
	private void InitCarousel(SimpleJSON.JSONNode data) {
		
		// Reads the shared config data rather than the argument; with no tales nothing is built
		// and rotation never starts.
		if (AppMaster.Config.ComingSoonData == null || AppMaster.Config.ComingSoonData.Count == 0) {
			return;
		}
		
		int CurrentImageIterator = 0;
		
		foreach(SimpleJSON.JSONNode child in AppMaster.Config.ComingSoonData.Childs) {
			Debug.Log(child["carousel_data"]);
			
			string URL = AppMaster.Config.cdnPath + "appAssets/carouselImages/thumb_" + child["tale_id"].Value + ".jpg";
		
			GameObject NewImage = Instantiate(ImagePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			NewImage.transform.SetParent(ImagesContainer.transform);
			NewImage.transform.localScale = new Vector3(1f,1f,1f);
			NewImage.GetComponent<RectTransform>().localPosition = Vector3.zero;
			
			NewImage.GetComponent<ComingSoonImageBehaviour>().TaleId = child["tale_id"].AsInt;
			NewImage.GetComponent<ComingSoonImageBehaviour>().Url = URL;
			NewImage.GetComponent<ComingSoonImageBehaviour>().ReleaseDate = child["release_date"].Value;
			NewImage.GetComponent<ComingSoonImageBehaviour>().TaleTitle = child["tale_name"].Value;
			// A missing subtitle is stored as an empty string, which ImagesRotation later tests to
			// decide whether to hide the subtitle object.
			NewImage.GetComponent<ComingSoonImageBehaviour>().TaleSubtitle = (child["carousel_data"]["subtitle"] == null ? string.Empty : child["carousel_data"]["subtitle"].Value);
			NewImage.GetComponent<ComingSoonImageBehaviour>().LoadStuff();
			
			Images.Add(NewImage);
			
			GameObject NewBullet = Instantiate(BulletPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			NewBullet.transform.SetParent(BulletsContainer.transform);
			NewBullet.transform.localScale = new Vector3(1f,1f,1f);
			
			Bullets.Add(NewBullet);
			
			// Clearing the opposite trigger before setting one keeps a leftover trigger from
			// firing afterward, for both the slide and its bullet.
			if (CurrentImageIterator == CurrentlyShownImage) {
				ComingOnDate.GetComponent<Text>().text = child["release_date"].Value;
				TaleTitle.GetComponent<Text>().text = child["tale_name"].Value;
				TaleSubtitle.GetComponent<Text>().text = (child["carousel_data"]["subtitle"] == null ? string.Empty : child["carousel_data"]["subtitle"].Value);
				
				if (HideSubtitleContainer && child["carousel_data"]["subtitle"] == null) {
					TaleSubtitle.SetActive(false);
				} else {
					TaleSubtitle.SetActive(true);
				}
				
				NewImage.GetComponent<Animator>().ResetTrigger("Hide");
				NewImage.GetComponent<Animator>().SetTrigger("Show");
				
				NewBullet.GetComponent<Animator>().ResetTrigger("Deactivate");
				NewBullet.GetComponent<Animator>().SetTrigger("Activate");
			} else {
				NewImage.GetComponent<Animator>().ResetTrigger("Show");
				NewImage.GetComponent<Animator>().SetTrigger("Hide");
				
				NewBullet.GetComponent<Animator>().SetTrigger("Deactivate");
				NewBullet.GetComponent<Animator>().ResetTrigger("Activate");
			}
			
			CurrentImageIterator++;
		}
		StartCoroutine("InitRotation");
	}
	
	private void ImagesRotation() {
		
		// With one tale or none, the method returns without restarting InitRotation, so the
		// carousel stops.
		if (AppMaster.Config.ComingSoonData == null || AppMaster.Config.ComingSoonData.Count <= 1) {
			return;
		}

		// Wraps after the last tale: with three tales and index 2, 3 > 2, so the index goes back
		// to 0.
		if (CurrentlyShownImage + 1 > AppMaster.Config.ComingSoonData.Count - 1) {
			CurrentlyShownImage = 0;
		} else {
			CurrentlyShownImage++;
		}
		
		int CurrentImageIterator = 0;
		
		foreach(GameObject Image in Images) {
			
			if (CurrentImageIterator == CurrentlyShownImage) {
				ComingOnDate.GetComponent<Text>().text = Image.GetComponent<ComingSoonImageBehaviour>().ReleaseDate;
				TaleTitle.GetComponent<Text>().text = Image.GetComponent<ComingSoonImageBehaviour>().TaleTitle;
				TaleSubtitle.GetComponent<Text>().text = Image.GetComponent<ComingSoonImageBehaviour>().TaleSubtitle;
				
				if (HideSubtitleContainer && Image.GetComponent<ComingSoonImageBehaviour>().TaleSubtitle == string.Empty) {
					TaleSubtitle.SetActive(false);
				} else {
					TaleSubtitle.SetActive(true);
				}
				
				Image.GetComponent<Animator>().ResetTrigger("Hide");
				Image.GetComponent<Animator>().SetTrigger("Show");
				
				Bullets[CurrentImageIterator].GetComponent<Animator>().ResetTrigger("Deactivate");
				Bullets[CurrentImageIterator].GetComponent<Animator>().SetTrigger("Activate");
				
			} else {
				Image.GetComponent<Animator>().ResetTrigger("Show");
				Image.GetComponent<Animator>().SetTrigger("Hide");
				
				Bullets[CurrentImageIterator].GetComponent<Animator>().SetTrigger("Deactivate");
				Bullets[CurrentImageIterator].GetComponent<Animator>().ResetTrigger("Activate");
			}
			
			CurrentImageIterator++;
		}
		
		// Each step schedules the next one, which keeps the carousel cycling.
		StartCoroutine("InitRotation");
		return;
	}
	
	IEnumerator InitRotation() {
		yield return new WaitForSeconds(CarouselTimeoutSeconds);
		ImagesRotation();
		yield break;
	}
}
