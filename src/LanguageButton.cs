/*
 * One entry of the language menu. Init shows its label and looks up its icon, and a click toggles
 * the menu. For a different instance, the click also stores that id as a cookie, resets the config
 * and closes the scene curtain.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class LanguageButton : MonoBehaviour {

	public GameObject Text;
	public GameObject Icon;
	public string Sprite;
	public string Label;
	public int InstanceId;

	public GameObject Expander;

	public void Init() {
		Text.GetComponent<Text> ().text = Label;
		// Sprite is a key into LanguageIcons, so LanguageMenu must set it before calling Init.
		Icon.GetComponent<Image> ().GetComponent<Image> ().sprite = AppMaster.Config.LanguageIcons [Sprite];
	}

	public void ClickMe() {		
		Debug.Log (InstanceId);
		GameObject.Find ("LanguageWrapper").GetComponent<LanguageMenu> ().ShowHideMenu ();

		if (InstanceId != AppMaster.Config.instanceId) {
			FTUtilites.setCookie ("forced_instance_id", InstanceId);
			AppMaster.Config.ResetBeforeInit ();
			GameObject.Find ("SceneLoader").GetComponent<SceneLoader> ().closeCurtain (null);
		} 
	}

}
