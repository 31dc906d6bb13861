/*
 * Shows and hides a tooltip by sliding it up 20 units over 0.33 s while firing the Appear or
 * Disappear animator trigger, with an optional auto-hide timer. IAmVisible keeps a repeated Show
 * from restarting the slide. Each Show replaces any pending auto-hide.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PlayerTooltip : MonoBehaviour {

	bool IAmVisible = false;
	public void Show(float HideAfter = 0f) {
		bool shouldIShow = true;
		if ( IAmVisible ) {
			shouldIShow = false;
		}
		IAmVisible = true;

		// Show slides from y 230 to 250 and Hide from 250 to 270, keeping x.
		if ( shouldIShow ) {
			Vector3 insertAt = this.GetComponent<RectTransform> ().anchoredPosition;
			insertAt.y = 230;
			this.GetComponent<RectTransform> ().anchoredPosition = insertAt;
			base.gameObject.SetActive (true);
			Vector3 targetOfMoving = insertAt;
			targetOfMoving.y = 250;
			this.GetComponent<Animator> ().ResetTrigger ("Disappear");
			this.GetComponent<Animator> ().SetTrigger ("Appear");
			FTUtilites.ChangeGOPosition ( base.gameObject, new Dictionary<string, GOTransform> (){
				{ "move",	new GOTransform ( 
					insertAt, 
					targetOfMoving
				) },
			}, 0.33f ); 
		}

		// Stopped even when already visible, so the latest Show sets the timeout; a HideAfter of 0
		// or less leaves the tooltip shown.
		StopCoroutine ("HideAfter");
		if ( HideAfter > 0 ) {
			base.StartCoroutine ("HideAfter", HideAfter);
		}
	}

	public void Hide() {
		// Hiding a tooltip that is already hidden does nothing.
		if ( !IAmVisible ) {
			return;
		}
		Vector3 insertAt = this.GetComponent<RectTransform> ().anchoredPosition;
		insertAt.y = 250;
		this.GetComponent<RectTransform> ().anchoredPosition = insertAt;
		Vector3 targetOfMoving = insertAt;
		targetOfMoving.y = 270;
		this.GetComponent<Animator> ().ResetTrigger ("Appear");
		this.GetComponent<Animator> ().SetTrigger ("Disappear");
		FTUtilites.ChangeGOPosition ( base.gameObject, new Dictionary<string, GOTransform> (){
			{ "move",	new GOTransform ( 
				insertAt, 
				targetOfMoving
			) },
		}, 0.33f );
		IAmVisible = false;
		// A Show inside these 0.33 s sets the flag again, and then this timeout leaves it shown.
		AppMaster.SetTimeout ( () => {
			if ( !IAmVisible ) {
				base.gameObject.SetActive ( false );
			}
		}, 0.33f );
	}

	private IEnumerator HideAfter (float Timeout) {
		yield return new WaitForSeconds (Timeout);
		this.Hide ();
	}
}
