using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an offline notice while AppMaster.OfflineMode is set, and on each change toggles main menu
/// play buttons and notifies every TaleButton.
/// </summary>
public class WifiButtonBehaviour : MonoBehaviour 
{
	public GameObject Tooltip;
	public GameObject TooltipText;
	private string TooltipConfigText = string.Empty;
	/// <summary>
	/// Last offline state seen by UpdateStatus; starts false, so a first call while offline counts
	/// as a change.
	/// </summary>
	private bool CurrentlyOffline;
	
	public GameObject Arrow;
	public GameObject ArrowLeft;

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start()
	{
		// UpdateStatus may have filled the text already, so the config lookup is skipped then.
		if (TooltipConfigText == string.Empty)
		{
			TooltipConfigText = AppMaster.Config.Text("offline_mode_tooltip");
		}
		
		// Set the Offline Tooltip in-game text from the config
		TooltipText.GetComponent<Text>().text = TooltipConfigText;
		
		if (AppMaster.Config != null && !AppMaster.Config.isTablet)
		{
			// The character house uses 1.4 times the non-tablet scale; other screens use it as is.
			gameObject.GetComponent<RectTransform>().localScale = AppMaster.Config.NonTabletButtonsLocalScale * (AppMaster.LevelToLoad == "characterHouse" ? 1.4f : 1f);
		}
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update() 
	{
		
	}
	
	public void Click()
	{
		// Don't show the internet tooltip once they've manually clicked.
		AppMaster.Config.ShouldShowNoInternetTooltip = false;
	
		// Set the Tooltip active state to its opposite
		Tooltip.SetActive(!Tooltip.activeSelf);
	}
	
	/// <summary>
	/// Order matters: change checks compare against CurrentlyOffline, which is only overwritten at
	/// the end.
	/// </summary>
	public void UpdateStatus()
	{
		if (TooltipConfigText == string.Empty)
		{
			TooltipConfigText = AppMaster.Config.Text("offline_mode_tooltip");

			// Set the Offline Tooltip in-game text from the config
			TooltipText.GetComponent<Text>().text = TooltipConfigText;
		}
	
		// Update the Internet status
		if (AppMaster.OfflineMode)
		{
			// Deactivating this object also hides the tooltip child, but its own active flag is
			// left as it was.
			gameObject.SetActive(true);
		}
		else
		{
			gameObject.SetActive(false);
		}
		
		// If we're currently offline, but weren't before, show Tooltip. Only if we should show it, though.
		if (AppMaster.OfflineMode && !CurrentlyOffline && AppMaster.Config.ShouldShowNoInternetTooltip)
		{
			// Opens the tooltip only on the online-to-offline edge, and only until the user has
			// clicked the button once.
			Tooltip.SetActive(true);
		}

		// Flip the arrows depending on which screen you're on
		if (AppMaster.LevelToLoad == "mainMenu")
		{
			Arrow.SetActive(false);
			ArrowLeft.SetActive(true);
			
			Tooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(172f, -155f);
		}
		else if (AppMaster.LevelToLoad == "characterHouse")
		{
			Arrow.SetActive(true);
			ArrowLeft.SetActive(false);
			
			Tooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -155f);
		}
		
		// Update the status of the play buttons if we're on the main menu
		if (AppMaster.CurrentLevel == "mainMenu")
		{
			// Get the script controller and deactivate the buttons if we have to
			GameObject ScriptController = GameObject.FindGameObjectWithTag("ScriptController");
			
			// If the status just changed, activate or deactivate the play buttons
			if (ScriptController != null && (AppMaster.OfflineMode != CurrentlyOffline))
			{
				if (AppMaster.OfflineMode)
				{
					ScriptController.GetComponent<Controller_mainMenu>().DeactivateButtons();
				}
				else
				{
					ScriptController.GetComponent<Controller_mainMenu>().ActivateButtons();
				}
			}
		}
		
		if ((AppMaster.CurrentLevel == "mainMenu") || (AppMaster.CurrentLevel == "characterHouse"))
		{
			// Only call InternetStatusChanged on all TaleButtons if it's actually a change
			if (AppMaster.OfflineMode != CurrentlyOffline)
			{
				// Runs only on a real change, so repeated calls with the same state do not
				// re-notify the buttons.
				GameObject[] TaleButtons = GameObject.FindGameObjectsWithTag("TaleButton");
				foreach (GameObject Button in TaleButtons)
				{
					Button.GetComponent<TaleButtonBehaviour>().InternetStatusChanged();
				}
			}
		}
		
		// Save the status for the next time we come through here
		CurrentlyOffline = AppMaster.OfflineMode;
	}
	
}
