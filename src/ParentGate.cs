/*
 * A parental gate: the user must swipe with a given number of fingers from one named side to the
 * opposite side. ResetGate picks a new start side and finger count and writes the instructions.
 * The drag handlers track each finger's movement along the swipe axis. Once the average movement
 * passes SwipePercentage of a fixed popup size, they call SwipeComplete, which closes the popup
 * and opens the parents menu as AppMaster.ParentsGateAfterAction asks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ParentGate : MonoBehaviour {
	
	public int MinFingers = 2;
	public int MaxFingers = 3;
	
	public int SwipePercentage = 30;
	
	public GameObject Title;
	public GameObject Subtitle;
	public GameObject SwipeText;
	public GameObject ContinueButton;
	
	/// <summary>
	/// Order matters: indices 0 and 2 are vertical, 1 and 3 horizontal, and each side's opposite is
	/// two steps away.
	/// </summary>
	private List<string> Directions = new List<string>() {"top", "right", "bottom", "left"};
	
	private int PreviousStartDirection = 0;
	
	private int StartDirection = 0;
	private int EndDirection = 0;
	
	private int FingersCount = 0;
	
	private bool SwipeStarted = false;
	
	private Vector2 IzmislenRazmerNaPopupa = new Vector2(280, 220);
	
	private List<float> DragDeltas = new List<float>();
	
	void Start() {
		Title.GetComponent<Text>().text = AppMaster.Config.Text("parents_popup_title");
		Subtitle.GetComponent<Text>().text = AppMaster.Config.Text("parents_popup_text_main");
		
		ResetGate();
		
		if (AppMaster.Config.platform == "web") {
			ContinueButton.SetActive(true);
		}

		if (!AppMaster.ParentsMenuSoundPlayed) {
			AppMaster.ParentsMenuSoundPlayed = true;
			AppMaster.Parrot.PlaySound("parentsButton");
		}
		
		FTUtilites.LogAnalyticsEvent("ParentsGateOpen");
	}
	
	public void ResetGate() {
		PreviousStartDirection = StartDirection;
		
		// Rerolls until the side differs from the last one; on the first call both are 0, so the
		// first start side is never top.
		while (PreviousStartDirection == StartDirection) {
			StartDirection = Random.Range(0, Directions.Count);
		}
		
		// Picks the opposite side: start 1 (right) gives 3 (left), start 3 gives 1, and start 0
		// gives 2.
		EndDirection = (StartDirection - 2) < 0 ? StartDirection + 2 : StartDirection - 2;

		// Random.Range with ints excludes its upper bound, hence the +1, so the defaults give 2 or
		// 3 fingers; phones always use MinFingers.
		FingersCount = Random.Range(MinFingers, MaxFingers + 1);
		if (!AppMaster.Config.isTablet) {
			FingersCount = MinFingers;
		}
		
		string DirectionA = AppMaster.Config.Text("parents_popup_swipe_directions_" + Directions[StartDirection]);
		string DirectionB = AppMaster.Config.Text("parents_popup_swipe_directions_" + Directions[EndDirection]);
		
		List<string> Formats = new List<string>() {DirectionA,  DirectionB, FingersCount.ToString()};
		
		SwipeText.GetComponent<Text>().text = AppMaster.Config.Text("parents_popup_swipe_instructions", Formats);
	}
	
	public void OnDragStart() {
		
		DragDeltas = new List<float>();
		
		// A swipe begins only with exactly the required number of touches, and each touch gets a
		// delta slot starting at zero.
		if ((Input.touchCount) == FingersCount) {
			SwipeStarted = true;
			
			for (int i = 0; i < Input.touchCount; i++) {
				DragDeltas.Add(0f);
			}
		} else {
			SwipeStarted = false;
		}
	}
	
	public void OnDragEnd() {
		
		if ((Input.touchCount - 1) != FingersCount) {
			SwipeStarted = false;
			DragDeltas = new List<float>();
		}
		
		// When touchCount is 1, the gate resets with a new start side and finger count.
		if ((Input.touchCount - 1) == 0) {
			ResetGate();
		}
	}
	
	public void OnDrag() {
		
		if (SwipeStarted) {
			
			int i = 0;
			foreach (Touch touch in Input.touches) {
				// A finger that joins after the start has no slot and is not counted.
				if (i >= DragDeltas.Count) {
					break;
				}
				if (StartDirection == 0 || StartDirection == 2) {
					DragDeltas[i] += touch.deltaPosition.y;
				} else {
					DragDeltas[i] += touch.deltaPosition.x;
				}
				i++;
			}
			
			float deltasSum = 0;
			
			foreach (float touchDelta in DragDeltas) {
				deltasSum += touchDelta;
			}
			
			float deltasAverage = deltasSum / DragDeltas.Count;
			
			// Defaults give a threshold of 66 for vertical swipes (30% of 220) and 84 for
			// horizontal ones (30% of 280).
			float SwipePercentageTotal = (StartDirection == 0 || StartDirection == 2) ? IzmislenRazmerNaPopupa.y : IzmislenRazmerNaPopupa.x;
			
			SwipePercentageTotal = (SwipePercentageTotal * SwipePercentage) / 100;
			
			// Top and right starts move toward negative y or x, so their average is negated. For
			// example, top to bottom with deltas -40 and -30 averages -35, which becomes 35 and is
			// still below 66.
			deltasAverage = StartDirection <= 1 ? deltasAverage * -1 : deltasAverage;
			
			if (deltasAverage >= SwipePercentageTotal) {
				// Cleared first so that later drag events cannot complete the gate again.
				SwipeStarted = false;
				SwipeComplete();
			}
			return;
		}
	}
	
	public void SwipeComplete() {

		FTUtilites.LogAnalyticsEvent("ParentsGateComplete");
		
		System.Action OnEnd = delegate {
			// Any other action value closes the popup without opening the menu.
			if (AppMaster.ParentsGateAfterAction == "OpenMenu" || AppMaster.ParentsGateAfterAction == string.Empty) {
				GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_parentsMenu>().ShowMenu();
			}
			
			if (AppMaster.ParentsGateAfterAction == "Feedback") {
				GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_parentsMenu>().ShowMenu("Feedback");
			}
		};
		
		AppMaster.Instance.ClosePopup(OnEnd);
	}
}
