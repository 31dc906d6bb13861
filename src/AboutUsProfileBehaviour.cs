/*
 * Fills one profile card from strings that the caller sets before calling Init, and opens the link
 * stored for its Id when clicked.
 */
using System;
using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

public class AboutUsProfileBehaviour : MonoBehaviour
{
	public int Id;
	public GameObject AvatarImage;
	public GameObject Name;
	public GameObject Position;
	public GameObject JobTitle;
	public GameObject DreamJobName;
	public GameObject FairyTaleTitle;
	public GameObject FairyTaleName;

	public string AvatarUrl;
	public string EmployeeName;
	public string PositionText;
	public string DreamJobText;
	public string FairyTaleText;

	// Use this for initialization
	public void Init()
	{		
		Name.GetComponent<Text>().text = EmployeeName;
		Position.GetComponent<Text>().text = PositionText;
		DreamJobName.GetComponent<Text>().text = DreamJobText;
		FairyTaleName.GetComponent<Text>().text = FairyTaleText;
		// These two captions are the same config text on every card.
		JobTitle.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_dream");
		FairyTaleTitle.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_tale"); 
		// The avatar is fetched from AvatarUrl into AvatarImage at 248 by 248.
		AppMaster.FTAjax.LoadImage(AvatarImage, new Vector2(248,248), AvatarUrl, false);
	}

	public void Click()
	{
		// An empty link text means there is no link, so nothing opens.
		if(AppMaster.Config.Text("parents_about_creator_link" + Id) != String.Empty) {
			Application.OpenURL(AppMaster.Config.Text("parents_about_creator_link" + Id));
		}
	}
}
