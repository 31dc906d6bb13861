/*
 * Shows a tale thumbnail, opens and closes an animated overlay, rebuilds one page of tale buttons
 * and alternates random cached thumbnails between two images. The rebuild and the random picker
 * both take the page window from taleListPage, counted from 1, and tales_per_page. They read
 * sprites from talesThumbs, keyed by tale id as text.
 */
using UnityEngine;

public class NextTaleBehaviour : MonoBehaviour
{

    UnityEngine.UI.Image thumbImage;

	public int nextTaleId;

	public GameObject BigTvShield;
	public GameObject TalesList;
	public GameObject TalesPage;

	public GameObject Image1;
	public GameObject Image2;

	string LastUsedTVImage = string.Empty;
    // Use this for initialization
    void Start()
    {
        // If several children are named TaleThumb, the last one found is kept; if none is,
        // thumbImage stays null and the next line throws.
        foreach (UnityEngine.UI.Image root in gameObject.GetComponentsInChildren<UnityEngine.UI.Image>()) {
            if (root.name == "TaleThumb") {
                thumbImage = root;
            }
        }

        thumbImage.enabled = false;

		Image1Shown ();
		Image2Shown ();
    }
	
	/// <summary>
	/// The id is used as text, so tale 12 looks up key "12"; with nothing cached, false is returned
	/// and the image is left alone.
	/// </summary>
	public bool TrySettingLoadedImage(int taleId) {
		if (AppMaster.Config.talesThumbs.ContainsKey(taleId + "")){
			SetThumbImage(AppMaster.Config.talesThumbs[taleId + ""]);
			return true;
		}
		return false;
	}

    public void SetThumbImage(Sprite newSprite) {
        // The loop only checks that a TaleThumb child exists; the sprite always goes to the image
        // cached in Start.
        foreach (UnityEngine.UI.Image root in gameObject.GetComponentsInChildren<UnityEngine.UI.Image>()) {
            if (root.name == "TaleThumb") {
                thumbImage.sprite = newSprite;
                thumbImage.enabled = true;
            }
        }
    }

	public void Click(){
		// Activated first so its Animator runs. Resetting the opposite trigger clears a pending
		// Disappear so it cannot fire after Appear.
		BigTvShield.SetActive (true);

		BigTvShield.GetComponent<Animator>().ResetTrigger("Disappear");
		BigTvShield.GetComponent<Animator>().SetTrigger("Appear");
	}

	public void HideBigTv(){
		TalesList.SetActive (false);
		
		BigTvShield.GetComponent<Animator>().ResetTrigger("Appear");
		BigTvShield.GetComponent<Animator>().SetTrigger("Disappear");
	}

	public void BigTvAppeared(){
		TalesList.SetActive (true);

		// Destroy takes effect at the end of the frame, so the old buttons are still children
		// while the new ones are added.
		foreach (Transform child in TalesPage.transform) {
			Destroy(child.gameObject);
		}

		// Page 2 with 6 tales per page gives firstInPage 6 and lastInPage 12, so tales at indexes
		// 6 to 11 get buttons.
		int firstInPage = (AppMaster.Config.taleListPage-1) * AppMaster.Config.tales_per_page;
		int lastInPage = firstInPage+AppMaster.Config.tales_per_page;
		int i = 0;

		AppMaster.talesLoaded = 0;

		foreach(SimpleJSON.JSONNode tale in AppMaster.Config.tales_data.Childs){
			if (i >= firstInPage && i < lastInPage) {
				GameObject newTaleButton = (GameObject) GameObject.Instantiate(AppMaster.TaleBtn,
				                                                               Vector3.zero,
				                                                               Quaternion.identity);

				newTaleButton.GetComponent<TaleButtonBehaviour>().bundleVersion = tale["bundle_created"].AsInt;
				newTaleButton.GetComponent<TaleButtonBehaviour>().taleId = tale["id"].AsInt;
				newTaleButton.GetComponent<TaleButtonBehaviour>().taleName = (string) tale["title"];
				newTaleButton.GetComponent<TaleButtonBehaviour>().IsFirstPageTale = false;
				
				newTaleButton.transform.SetParent(TalesPage.transform);

				AppMaster.continue_loading_tales = true;

				newTaleButton.GetComponent<TaleButtonBehaviour>().LoadStuff();
			}
			i += 1;
		}
	}

	public void Image1Shown()
	{
		// Showing one image refills the other, so the one out of view gets a new thumbnail; Start
		// calls both to fill each.
		Image2.GetComponent<UnityEngine.UI.Image>().sprite = GetRandomLoadedImage();
		Image2.GetComponent<UnityEngine.UI.Image>().enabled = true;
	}

	public void Image2Shown()
	{
		Image1.GetComponent<UnityEngine.UI.Image>().sprite = GetRandomLoadedImage();
		Image1.GetComponent<UnityEngine.UI.Image>().enabled = true;
	}

	private Sprite GetRandomLoadedImage(){
		int firstInPage = (AppMaster.Config.taleListPage-1) * AppMaster.Config.tales_per_page;
		int lastInPage = firstInPage+AppMaster.Config.tales_per_page;
		int i = 0;

		System.Collections.Generic.List<string> candidates = new System.Collections.Generic.List<string>();

		foreach(SimpleJSON.JSONNode tale in AppMaster.Config.tales_data.Childs){
			if (i >= firstInPage && i < lastInPage) {
				if (AppMaster.Config.talesThumbs.ContainsKey(tale["id"].Value))
					candidates.Add(tale["id"].Value);
			}
			i += 1;
		}

		if (candidates.Count > 0){
			// The int overload of Random.Range excludes its upper bound, so every index can come
			// back. With candidates "3" and "7" and LastUsedTVImage "3", it re-rolls until "7". A
			// single candidate may repeat, and no candidates gives null.
			string res = candidates[Random.Range(0, candidates.Count)];
			if (candidates.Count > 1){
				while (res == LastUsedTVImage){
					res = candidates[Random.Range(0, candidates.Count)];
				}
			}
			LastUsedTVImage = res;
			return AppMaster.Config.talesThumbs[res];
		}
		return null;
	}
}
