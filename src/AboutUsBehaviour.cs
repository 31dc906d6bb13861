/*
 * Fills the about page. Static headings and texts come from config keys. Then two lists of profile
 * cards are built from a shared prefab: one under TeamWrapper and one under WallOfFameWrapper.
 * Each card is an AboutUsProfileBehaviour whose strings are set first and then applied by its Init
 * call.
 */
using System;
using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

public class AboutUsBehaviour : MonoBehaviour
{
	public GameObject ProfilePrefab;

	public GameObject WhoAreWeHead;
	public GameObject WhoAreWeText;
	public GameObject WhyFairyTalesHead;
	public GameObject WhyFairyTalesText;
	public GameObject TheTeamHead;
	public GameObject WallOfFameHead;
	public GameObject WallOfFameSub;

	public GameObject TeamWrapper;
	public GameObject WallOfFameWrapper;

	// Use this for initialization
	void Start()
	{
		WhoAreWeHead.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_title1");
		WhoAreWeText.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_text1");
		WhyFairyTalesHead.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_title2");
		WhyFairyTalesText.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_text2");
		TheTeamHead.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_subtitle");
		WallOfFameHead.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_fame");
		WallOfFameSub.GetComponent<Text>().text = AppMaster.Config.Text("parents_about_fame_subtitle");

		// Both counts are config strings parsed with Int32.Parse. A missing or non-numeric value
		// throws here, so no cards are built, and a count of zero builds none.
		int CreatorCount = Int32.Parse(AppMaster.Config.Text("parents_about_creator_count"));
		int FameCount = Int32.Parse(AppMaster.Config.Text("parents_about_fame_count"));

		// Indices run from 1 to CreatorCount inclusive. With a count of 3, the keys
		// parents_about_creator_name1 to name3 and the images 1.jpg to 3.jpg are read.
		for (int i = 1; i <= CreatorCount; i++) {
			GameObject NewProfileObject = Instantiate(ProfilePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			NewProfileObject.transform.SetParent(TeamWrapper.transform);
			// SetParent keeps the world transform by default, which can change the local scale
			// under a scaled canvas, so the scale is reset to 1.
			NewProfileObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			AboutUsProfileBehaviour NewProfile = NewProfileObject.GetComponent<AboutUsProfileBehaviour>();
			// Only creator cards get an Id, which Click uses to look up that person's link.
			NewProfile.Id = i;
			NewProfile.AvatarUrl = "http://" + AppMaster.Config.domain + "/img/crew/" + i + ".jpg";
			NewProfile.EmployeeName = AppMaster.Config.Text("parents_about_creator_name" + i);
			NewProfile.PositionText = AppMaster.Config.Text("parents_about_creator_job" + i);
			NewProfile.DreamJobText = AppMaster.Config.Text("parents_about_creator_dream" + i);
			NewProfile.FairyTaleText = AppMaster.Config.Text("parents_about_creator_tale" + i);
			NewProfile.Init();
		}

		for (int i = 1; i <= FameCount; i++) {
			GameObject NewProfileObject = Instantiate(ProfilePrefab, Vector3.zero, Quaternion.identity) as GameObject;
			NewProfileObject.transform.SetParent(WallOfFameWrapper.transform);
			NewProfileObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			AboutUsProfileBehaviour NewProfile = NewProfileObject.GetComponent<AboutUsProfileBehaviour>();
			// Fame cards leave Id at its default and read their images from the fame folder
			// instead of the crew folder.
			NewProfile.AvatarUrl = "http://" + AppMaster.Config.domain + "/img/fame/" + i + ".jpg";
			NewProfile.EmployeeName = AppMaster.Config.Text("parents_about_fame_name" + i);
			NewProfile.PositionText = AppMaster.Config.Text("parents_about_fame_job" + i);
			NewProfile.DreamJobText = AppMaster.Config.Text("parents_about_fame_dream" + i);
			NewProfile.FairyTaleText = AppMaster.Config.Text("parents_about_fame_tale" + i);
			NewProfile.Init();
		}
	}
}
