/*
 * Scrolls a horizontal list of tale pages one page width at a time, wrapping from the last page to
 * the first and back. Each child transform is a page of TaleButtonBehaviour buttons, and page
 * numbers are 1-based child indices. Scrolls come from ScrollLeft, ScrollRight or OnDrag.
 * ScrollList activates the pages in range, queues loading for the target page, saves the page to a
 * cookie and to Config, and starts a tween. SwipeEnded, whose name is passed to the tween helper,
 * hides off-screen buttons and undoes wrap reordering. CurrentlySwiping blocks new scrolls until
 * then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TalesListBehaviour : MonoBehaviour {

	//============================//
	// Behavior for Tales Lists.
	//============================//
	
	private bool CurrentlySwiping = false;
	/// <summary>
	/// Target of ReturnCorrection, recorded as the start position of each scroll.
	/// </summary>
	private float ReturnPositionX;
	private float ReturnCorrectionDuration;
	
	private bool SwipeStarted;
	private float DragDelta = 0;
	private Vector3 DragStartMousePosition = new Vector3();
	private bool SwipeSucceeded;
	/// <summary>
	/// Horizontal drag distance, in screen units, at which a drag becomes a scroll.
	/// </summary>
	private float TresHold = 20;
	
	/// <summary>
	/// Mark a wrap scroll (first page to last, or last to first) until ReturnToNormalState clears
	/// them.
	/// </summary>
	private bool LeftSide = false;
	private bool RightSide = false;
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void SetSelectedTalePage(int SelectedPage)
	{
		// Page numbers are 1-based, matching the child indices used by the loops below.
		FTUtilites.SetTalePageActive(SelectedPage);

		FTUtilites.setCookie("taleListPage", SelectedPage);

		if(AppMaster.Config != null)
			AppMaster.Config.taleListPage = SelectedPage;
		
	}
	
	public void ScrollLeft()
	{
		ScrollList(-1);
	}
	
	public void ScrollRight()
	{
		ScrollList(1);
	}
	
	public void ScrollList(int direction)
	{
		// Scrolls are ignored while one is still animating.
		if(CurrentlySwiping) return;

		AppMaster.Parrot.ResetIdlingTimeout();

		SaturateTaleButtons();

		int SelectedPage = AppMaster.Config.taleListPage;
		int tales_pages_count = AppMaster.Config.tales_pages_count;
		
		LeftSide = false;
		RightSide = false;
		
		//Do Loop Back Around when Swiping
		if(direction == -1 && SelectedPage == 1)
		{
			LeftSide = true;
		}
		
		if(direction == 1 && SelectedPage == tales_pages_count)
		{
			RightSide = true;
		}
		
		
		Vector3 TempPosition = GetComponent<RectTransform>().localPosition;
		if(LeftSide)
		{
			SetLastPageAsFirst();
			Vector3 newTempPosition = TempPosition;
			newTempPosition.x = TempPosition.x - AppMaster.Config.tales_page_width;
			GetComponent<RectTransform>().localPosition = newTempPosition;
			TempPosition = newTempPosition;
			SelectedPage = AppMaster.Config.tales_pages_count + 1;
		}
		
		if(RightSide)
		{
			SetFirstPageAsLast();
			Vector3 newTempPosition = TempPosition;
			newTempPosition.x = TempPosition.x + AppMaster.Config.tales_page_width;
			GetComponent<RectTransform>().localPosition = newTempPosition;
			TempPosition = newTempPosition;
			SelectedPage = 0;
		}
			
		// Content moves opposite to the direction: scrolling right (1) shifts it left by one page
		// width.
		float destinationPositionX = AppMaster.Config.tales_page_width * -direction;

		// Activates every page between the current and target indices; on a wrap with 5 pages this
		// spans 1 to 5.
		SetAllButtonsInRangeActive(AppMaster.Config.taleListPage, (SelectedPage + direction));

		SetSelectedTalePage(SelectedPage + direction);
		
		int Index = 1;
		// Index of the target among the children. After a left wrap the moved last page sits at
		// index 1, and after a right wrap the moved first page sits at the last index.
		int PageToPreloadFirst = SelectedPage + direction;
        if (LeftSide) {
            PageToPreloadFirst = 1;
        }
        if (RightSide) {
            PageToPreloadFirst = AppMaster.Config.tales_pages_count;
        }

		foreach (Transform tales_page in gameObject.transform)
		{
			if(Index == PageToPreloadFirst)
			{
				foreach (Transform tale in tales_page)
				{
					// Each button queues itself on the shared loading flag, so the target page's
					// buttons load ahead of the others that are still waiting.
					tale.gameObject.GetComponent<TaleButtonBehaviour>().PrepareToLoadStuff();
				}

				break;
			}
			Index++;
		}
		
		float destinationPosition = TempPosition.x + destinationPositionX;
		ReturnPositionX = TempPosition.x;

		float TransitionDuration = 0.5f;
		CurrentlySwiping = true;

		Vector3 newPosition = new Vector3(destinationPosition, TempPosition.y, TempPosition.z);

		GOTransform posTween = new GOTransform(TempPosition, newPosition);

		Dictionary<string, GOTransform> tweens = new Dictionary<string, GOTransform>();
		
		tweens.Add("move", posTween);

		FTUtilites.ChangeGOPosition(gameObject, tweens, TransitionDuration, false, "SwipeEnded");
	}
	
	/// <summary>
	/// The 0.05 s delay lets the tween finish before reordering; CurrentlySwiping is cleared at the
	/// same time.
	/// </summary>
	public void SwipeEnded()
	{
		if(LeftSide || RightSide)
		{
			Invoke("ReturnToNormalState",0.05f);
		}
		
		Invoke("SetAllButtonsButTheCurrentInactive",0.05f);
		Invoke("SetSwipingFinished",0.05f);
	}
	
	/// <summary>
	/// Undoes the wrap reordering and jumps to the matching end position of the centred container.
	/// With 5 pages of width 1000, (4 × 1000) / 2 = 2000, so a left wrap (now on page 5) ends at
	/// -2000 and a right wrap (page 1) at 2000.
	/// </summary>
	private void ReturnToNormalState()
	{
		float newSwipeX = 0;
		float newPositionX = ((AppMaster.Config.tales_pages_count - 1)*AppMaster.Config.tales_page_width)/2f;
		if(LeftSide)
		{
			SetFirstPageAsLast();
			newSwipeX = -newPositionX;
		}
		
		if(RightSide)
		{
			SetLastPageAsFirst();
			newSwipeX = newPositionX;
		}
		
		Vector2 TempPositionXY = transform.GetComponent<RectTransform>().anchoredPosition;
		
		TempPositionXY.x = newSwipeX;
		
		transform.GetComponent<RectTransform>().anchoredPosition = TempPositionXY;
		
		LeftSide = false;
		RightSide = false;
	}
	
	/// <summary>
	/// Moves the child at position tales_pages_count to the front.
	/// </summary>
	private void SetLastPageAsFirst()
	{
		int Index = 0;
		foreach (Transform tales_page in gameObject.transform)
		{
			Index++;
			if(Index == AppMaster.Config.tales_pages_count)
			{
				tales_page.transform.SetAsFirstSibling();
			}
		}
	}
	
	/// <summary>
	/// Moves the first child to the end.
	/// </summary>
	private void SetFirstPageAsLast()
	{
		foreach (Transform tales_page in gameObject.transform)
		{
			tales_page.transform.SetAsLastSibling();
			break;
		}
	}
	
	/// <summary>
	/// Does nothing when LoadAllTaleButtons is set; otherwise it hides the buttons on every page
	/// except taleListPage, apart from those still loading.
	/// </summary>
	private void SetAllButtonsButTheCurrentInactive()
	{
		if (AppMaster.Config.LoadAllTaleButtons)
            return;

        int Index = 0;
		foreach (Transform tales_page in transform)
		{
			Index++;
			if(Index != AppMaster.Config.taleListPage)
			{
				foreach (Transform tale in tales_page)
				{
					tale.GetComponent<TaleButtonBehaviour>().TrySettingInactiveIfIsNotLoading();
				}
			}
		}
	}
	
	/// <summary>
	/// Indices are inclusive and either order is accepted. Each button in range is also refreshed:
	/// thumbnail, VIP locks and network state.
	/// </summary>
	private void SetAllButtonsInRangeActive(int RangeFrom, int RangeTo)
	{
		if(RangeFrom > RangeTo) //Swap The Variables
		{
			int buffer = RangeFrom;
			RangeFrom = RangeTo;
			RangeTo = buffer;
		}
		
		int Index = 0;
		foreach (Transform tales_page in transform)
		{
			Index++;
			if(Index >= RangeFrom && Index <= RangeTo)
			{
				foreach (Transform tale in tales_page)
				{
					tale.gameObject.SetActive(true);
					tale.GetComponent<TaleButtonBehaviour>().TrySettingLoadedImage();
					tale.GetComponent<TaleButtonBehaviour>().CheckForVip();
					tale.GetComponent<TaleButtonBehaviour>().InternetStatusChanged();
				}
			}
			if(Index > RangeTo) break;
		}
	}
	
	/// <summary>
	/// Collapses any enlarged button before the page moves.
	/// </summary>
	private void SaturateTaleButtons()
	{
		GameObject[] TaleButtons = GameObject.FindGameObjectsWithTag("TaleButton");
		foreach(GameObject TaleButton in TaleButtons)
		{
			TaleButton.GetComponent<TaleButtonBehaviour>().ForceCollapse();
		}
	}
	
	private void SetSwipingFinished()
	{
		CurrentlySwiping = false;
	}
	
	/// <summary>
	/// Tweens back to the scroll's start position and unlocks scrolling when the tween time is up.
	/// </summary>
	private void ReturnCorrection()
	{
		Vector3 TempPosition = GetComponent<RectTransform>().localPosition;
		Vector3 newPosition = new Vector3(ReturnPositionX, TempPosition.y, TempPosition.z);
		
		GOTransform posTween = new GOTransform(TempPosition, newPosition);

		Dictionary<string, GOTransform> tweens = new Dictionary<string, GOTransform>();
		
		tweens.Add("move", posTween);
		
		FTUtilites.ChangeGOPosition(gameObject, tweens, ReturnCorrectionDuration, false, "");
		
		Invoke("SetSwipingFinished",ReturnCorrectionDuration);
	}
	
	//==================================
	//=== Handles horizontal Swiping ===
	//==================================
	
	private void DragStart()
     {
		 SwipeSucceeded = false;
         SwipeStarted = true;
         DragDelta = 0f;

         // The start position is only needed for the mouse; touch input adds up per-frame deltas
         // instead.
         if (Input.touchCount == 0)
         {
			DragStartMousePosition = Input.mousePosition;
         }
     }

	 /// <summary>
	 /// Each call restarts a 0.2 s timeout, and a pause longer than that ends the gesture.
	 /// SwipeSucceeded limits each gesture to one scroll.
	 /// </summary>
	 public void OnDrag()
     {
		if (!SwipeStarted) DragStart();
		
		StopCoroutine("DragEndTimeout");				 
		StartCoroutine("DragEndTimeout");
		
		if(SwipeStarted && !SwipeSucceeded)
		{
			if(Input.touchCount != 0) 
			{
				DragDelta += Input.GetTouch(0).deltaPosition.x;
			}
			else
			{
				DragDelta = Input.mousePosition.x - DragStartMousePosition.x;
			}
			
			//Swipe Succeeded
			if(Mathf.Abs(DragDelta) >= TresHold)
			{
				SwipeSucceeded = true;
				
				// Dragging right (positive delta) shows the previous page.
				if(DragDelta > 0)
				{
					ScrollLeft();
				}
				else
				{
					ScrollRight();
				}
			}
		}
     }
	 
	 private IEnumerator DragEndTimeout()
	 {
		 yield return new WaitForSeconds(0.2f);
		DragEnd();
	 }

	 /// <summary>
	 /// Resets the gesture so the next OnDrag starts a new one.
	 /// </summary>
	 private void DragEnd()
     {
		 SwipeStarted = false;
         DragDelta = 0f;
		 DragStartMousePosition = new Vector3();
     }
}
