/*
 * Sits on the parrot object and relays animator events and clicks to AppMaster.Parrot. Each frame
 * it also handles setup. As soon as the parrot animations are ready, it picks the slow or fast
 * controller exactly once, based on AnimationsEnabled. It also applies the parrot's RectTransform
 * layout.
 */
using UnityEngine;

public class ParrotAnimationBehaviour : MonoBehaviour {

	bool initAnimationReady;

	bool PositionSet;

	void Update() {
		if ( !initAnimationReady && AppMaster.Config.ParrotAnimationsReady ) {
			initAnimationReady = true;
			if ( !AppMaster.Config.AnimationsEnabled ) {
				AppMaster.Parrot.setSlowAnimation ();
			} else {
				AppMaster.Parrot.setFastAnimation ();
			}
		}

		// The layout is applied once whenever the controller is not disappearing, and again after
		// a disappearing animation, since PositionSet resets while it plays. Only mainMenu and
		// characterHouse set a position; other scenes get only the anchors, pivot and an 860 by
		// 860 size.
		if ( AppMaster.ParrotCurrentAnimatorController != "disappearing" ) {
			if ( !PositionSet ) {
				PositionSet = true;
				if ( AppMaster.CurrentLevel == "mainMenu" ) {
					this.GetComponent<RectTransform>().anchoredPosition = new Vector3 (-150, -210);
				} else if ( AppMaster.CurrentLevel == "characterHouse" ) {
					this.GetComponent<RectTransform>().anchoredPosition = new Vector3 (-115, -14, 0);
				}
				this.GetComponent<RectTransform>().anchorMax = new Vector2 (0, 0.5f);
				this.GetComponent<RectTransform>().anchorMin = new Vector2 (0, 0.5f);
				this.GetComponent<RectTransform>().pivot = new Vector2 (0, 0.5f);
				this.GetComponent<RectTransform>().sizeDelta = new Vector2 (860, 860);
			}
		} else {
			PositionSet = false;
		}
	}
		
	public void AnimationEnd() {
		AppMaster.Parrot.AnimationEnd ();
	}

	public void StartAnimation () {
		if ( AppMaster.Parrot != null ) {
			AppMaster.Parrot.StartAnimation ();
		}
	}

	/// <summary>
	/// Runs the idle's callback first, then resets the animator and layer, then restarts the idle
	/// countdown.
	/// </summary>
	public void IdlingEnd () {
		AppMaster.Parrot.PlayAnimationCallback ();
		AppMaster.Parrot.StopIdling ();
		AppMaster.Parrot.ResetIdlingTimeout ();
	}

	public void PlayBlink () {
		// The last argument marks this as ambient, so it plays on the ambient source and avoids
		// the previous variant.
		AppMaster.Parrot.PlaySound ("parrot_blink", null, 0f, null, 0, true);
	}
	public void PlayScratch () {
		AppMaster.Parrot.PlaySound ("parrot_scratching", null, 0f, null, 0, true);
	}
	public void PlayRunning () {
		AppMaster.Parrot.PlaySound ("parrot_running", null, 0f, null, 0, true);
	}
	public void ClickMe () {
		bool clickAllowed = true;
		// In characterHouse, clicks are ignored while that scene's controller reports the parrot
		// is explaining.
		if ( AppMaster.CurrentLevel == "characterHouse" ) {
			if ( GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().ParrotIsExplainingStuff ) {
				clickAllowed = false;
			}
		}
		if ( clickAllowed ) {
			AppMaster.Parrot.ClickParrot ();
		}
	}

	public void SayHi() {
		AppMaster.Parrot.PlaySound ("loadedForFirstTimeHi", null, 0f, null, 0, false);
	}

}
