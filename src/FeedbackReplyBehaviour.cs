/*
 * Holds the Text objects of one reply row, which the feedback screen fills.
 */
using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

public class FeedbackReplyBehaviour : MonoBehaviour
{
	public GameObject OurTimeText;
	public GameObject OurReply;
	public GameObject OurMessageText;
}
