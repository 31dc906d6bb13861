/*
 * Fills one past-thread row with a fixed label from config plus the date and message that the
 * feedback screen assigns before calling Init.
 */
using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

public class PastConversationBehaviour : MonoBehaviour
{
	public string YourTime;
	public string YourMessage;
	public GameObject YourTimeText;
	public GameObject YouSaid;
	public GameObject YourMessageText;

	public void Init()
	{
		YouSaid.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_you");
		YourTimeText.GetComponent<Text>().text = YourTime;
		YourMessageText.GetComponent<Text>().text = YourMessage;
	}
}
