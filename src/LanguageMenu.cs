/*
 * Builds the language menu from LanguagesConfig and animates it open or shut. Init fills every
 * button with its instance, title and icon. The running instance reuses CurrentButton. Every other
 * instance gets a new button, stacked downward and parked off to the left, and is tracked in
 * MyButtons. ShowHideMenu flips MenuOpen and the shield. It slides CurrentButton's Expander, then
 * starts one coroutine per tracked button, each 0.05 seconds later than the last, to slide that
 * button in or out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using SimpleJSON;

public class LanguageMenu : MonoBehaviour {

	public GameObject ButtonPrefab;
	public GameObject LanguageShield;
	public GameObject ActiveIcon;
	public GameObject CurrentButton;

	/// <summary>
	/// Holds only the buttons of other instances. CurrentButton is never added.
	/// </summary>
	private List<GameObject> MyButtons = new List<GameObject>();
	private bool MenuOpen = false;

	public void Init() {
		// Each other-instance button moves 110 lower before it is placed, so the first lands at y
		// -154 and the second at -264.
		float delta_y = -44;
		foreach (JSONNode item in AppMaster.Config.LanguagesConfig.Childs) {			
			GameObject g = null ;
			// The running instance keeps the existing CurrentButton. It is not moved and not
			// tracked in MyButtons.
			if (item ["instance"].AsInt == AppMaster.Config.instanceId) {						
				g = CurrentButton;
			} else {
				g = Instantiate (ButtonPrefab, Vector3.zero, 
					Quaternion.identity) as GameObject;
			}
			g.GetComponent<LanguageButton> ().InstanceId = item ["instance"].AsInt;
			g.GetComponent<LanguageButton> ().Label = item ["title"].Value;
			g.GetComponent<LanguageButton> ().Sprite = item ["icon"].Value;

			g.transform.SetParent (transform);
			g.GetComponent<RectTransform> ().localScale = new Vector3 (1, 1, 0);
		
			if (item ["instance"].AsInt != AppMaster.Config.instanceId) {
				delta_y = delta_y - 110;
				// x -400 is the hidden position, matching what the coroutine uses when hiding.
				g.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-400, delta_y);				
				g.GetComponent<LanguageButton> ().Expander.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, 3.8f);
				MyButtons.Add (g);
			}

			// Runs last so the button reads the InstanceId, Label and Sprite set above.
			g.GetComponent<LanguageButton> ().Init ();
		}
	}

	public void ShowHideMenu () {
		if (MenuOpen) {
			LanguageShield.SetActive (false);			
			MenuOpen = false;

			// Closing slides the Expander to x -340 over 0.5 seconds. Buttons then hide one by
			// one, the first after 0.05 seconds and the third after 0.15.
			GameObject ExpandedGO = CurrentButton.GetComponent<LanguageButton> ().Expander;

			Dictionary<string, GOTransform> changes = new Dictionary<string, GOTransform>();
			Vector2 OldPosition = ExpandedGO.GetComponent<RectTransform> ().anchoredPosition;
			Vector2 NewPosition = OldPosition;
			NewPosition.x = -340;

			GOTransform move = new GOTransform(OldPosition, NewPosition);
			changes.Add("move",  move);

			FTUtilites.ChangeGOPosition (ExpandedGO, changes, 0.5f);
			float ShowTimeHereAfter = 0f;	
			foreach (GameObject g in MyButtons) {
				ShowTimeHereAfter = ShowTimeHereAfter + 0.05f;
				StartCoroutine (ShowHideButtonAfterSomeTime (g, false, ShowTimeHereAfter));
			}

		} else {
			LanguageShield.SetActive (true);
			MenuOpen = true;

			// Opening slides the Expander to x 0 and shows the buttons with the same stagger.
			GameObject ExpandedGO = CurrentButton.GetComponent<LanguageButton> ().Expander;

			Dictionary<string, GOTransform> changes = new Dictionary<string, GOTransform>();
			Vector2 OldPosition = ExpandedGO.GetComponent<RectTransform> ().anchoredPosition;
			Vector2 NewPosition = OldPosition;
			NewPosition.x = 0;

			GOTransform move = new GOTransform(OldPosition, NewPosition);
			changes.Add("move",  move);

			FTUtilites.ChangeGOPosition (ExpandedGO, changes, 0.5f);
			float ShowTimeHereAfter = 0f;	
			foreach (GameObject g in MyButtons) {
				ShowTimeHereAfter = ShowTimeHereAfter + 0.05f;
				StartCoroutine (ShowHideButtonAfterSomeTime (g, true, ShowTimeHereAfter));				
			}
		}
	}

	/// <summary>
	/// Waits AfterTime, then slides the button to x 28 when shown or -400 when hidden, keeping its
	/// y, over 0.5 seconds.
	/// </summary>
	IEnumerator ShowHideButtonAfterSomeTime(GameObject btn, bool Show, float AfterTime)
	{
		yield return new WaitForSeconds(AfterTime);

		// Here we actually changing things
		Dictionary<string, GOTransform> changes = new Dictionary<string, GOTransform>();
		Vector2 OldPosition = btn.GetComponent<RectTransform> ().anchoredPosition;
		Vector2 NewPosition = OldPosition;
		NewPosition.x = Show ? 28 : -400;
		GOTransform move = new GOTransform(OldPosition, NewPosition);
		changes.Add("move",  move);
		FTUtilites.ChangeGOPosition (btn, changes, 0.5f);

	}
}
