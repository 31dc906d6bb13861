/*
 * Fills the short privacy screen's headings, two sections and button label from config on Start,
 * and opens the full policy link from config when OpenFullPrivacy is called.
 */
using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

public class PrivacyPolicyBehaviour : MonoBehaviour
{
	public GameObject Heading;
	public GameObject Subheading;
	public GameObject Privacy1;
	public GameObject Subheading2;
	public GameObject Privacy2;
	public GameObject ButtonText;

	// Use this for initialization
	void Start()
	{
		Heading.GetComponent<Text>().text = AppMaster.Config.Text("privacy_short_title");
		Subheading.GetComponent<Text>().text = AppMaster.Config.Text("privacy_mobile_heading_1");
		Privacy1.GetComponent<Text>().text = AppMaster.Config.Text("privacy_mobile_1");
		Subheading2.GetComponent<Text>().text = AppMaster.Config.Text("privacy_mobile_heading_2");
		Privacy2.GetComponent<Text>().text = AppMaster.Config.Text("privacy_mobile_2");
		ButtonText.GetComponent<Text>().text = AppMaster.Config.Text("privacy_button");
	}

	public void OpenFullPrivacy()
	{
		// The URL is read at click time rather than stored at Start.
		Application.OpenURL(AppMaster.Config.Text("full_privacy_link"));
	}
}
