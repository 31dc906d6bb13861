/*
 * Drives the parents' feedback screen, which offers either a one-field message form or a likes,
 * dislikes and email form, and lists earlier threads with their replies. Init applies config texts
 * and draws the threads, so FeedbackMessages must be set before it runs. Each send method checks
 * its inputs and shows an alert if one is empty; otherwise it sends the data through FTAjax.Get to
 * the feedback endpoint. The matching callback puts the returned node first in FeedbackMessages
 * and redraws the list. FocusInput and BlurInput shift the panel while a field is edited and
 * restore elastic scrolling afterwards.
 */
using System;
using System.Collections;
using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;

public class FeedbackBehaviour : MonoBehaviour
{
	/// <summary>
	/// Holds the past threads, each with a date, a message and an optional answers list. Its Count
	/// decides which form is shown and whether the history section appears.
	/// </summary>
	public JSONNode FeedbackMessages;

	public GameObject SimpleMessage;
	public GameObject ProsAndCons;
	public GameObject PastConversations;
	public GameObject ThreadEntry;
	public GameObject OurReplyEntry;

	public GameObject SimpleMessageIntro;
	public GameObject SimpleMessagePlaceholder;
	public GameObject SimpleMessageSendButton;

	public GameObject ProsTitle;
	public GameObject ProsHeading;
	public GameObject LikesHeading;
	public GameObject LikesPlaceholder;
	public GameObject DislikesHeading;
	public GameObject DislikesPlaceholder;
	public GameObject EmailHeading;
	public GameObject EmailPlaceholder;
	public GameObject ProsSendButton;
	public GameObject PastConversationsHeading;

	public GameObject SimpleMessageInput;
	public GameObject ProsText;
	public GameObject ConsText;
	public GameObject EmailText;

	public GameObject MessagesWrapper;

	public GameObject SuccessSimple;
	public GameObject SuccessPros;
	public GameObject SuccessSimpleText;
	public GameObject SuccessProsText;
	
	public GameObject FormSimple;
	public GameObject FormPros;

	public GameObject AlertSimple;
	public GameObject AlertPros;

	public GameObject AlertSimpleText;
	public GameObject AlertProsText;
	
	public GameObject ContentScroller;

	public void FocusInput(GameObject InputField)
	{
		// YPos sums the heights of the elements above the focused field plus 70 for each gap. For
		// example, heading 100, title 50 and likes heading 40 give 100+70+50+70+40+70 = 400 for
		// the likes or dislikes field.
		float YPos = 0;

		// Fields are matched by GameObject name, so any field not named like one of the three pros
		// form inputs is treated as the simple message box.
		if(InputField.name == ProsText.name || InputField.name == ConsText.name || InputField.name == EmailText.name) {
			YPos = ProsHeading.GetComponent<RectTransform>().sizeDelta.y + 70;
			YPos = YPos + ProsTitle.GetComponent<RectTransform>().sizeDelta.y + 70;
			if(InputField.name == ProsText.name || InputField.name == ConsText.name) {
				YPos = YPos + LikesHeading.GetComponent<RectTransform>().sizeDelta.y + 70;
			}
			if(InputField.name == EmailText.name) {
				YPos = YPos + LikesHeading.GetComponent<RectTransform>().sizeDelta.y + 70;
				// The email field sits below the likes block, so the likes input height and the
				// email heading are added as well.
				YPos = YPos + ProsText.GetComponent<RectTransform>().sizeDelta.y + 70;
				YPos = YPos + EmailHeading.GetComponent<RectTransform>().sizeDelta.y + 70;
			}
			AlertPros.SetActive(false);
		} else {
			YPos = SimpleMessageIntro.GetComponent<RectTransform>().sizeDelta.y + 70;
			AlertSimple.SetActive(false);
		}
		
		// Unrestricted movement stops the ScrollRect from pulling the panel back while it is
		// offset; BlurInput returns it to Elastic.
		ContentScroller.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Unrestricted;
		GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, YPos);
		return;
	}

	public void BlurInput()
	{
		ContentScroller.GetComponent<ScrollRect>().movementType = ScrollRect.MovementType.Elastic;
		return;
	}

	public void SetTexts()
	{
		SimpleMessageIntro.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_text");
		SimpleMessagePlaceholder.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_text_placeholder"); 
		SimpleMessageSendButton.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_button"); 

		ProsTitle.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_text_dear_parents");
		ProsHeading.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_text_embedded"); 
		LikesHeading.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_pros_embedded");
		LikesPlaceholder.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_text_placeholder_pros_embedded");
		DislikesHeading.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_cons_embedded");
		DislikesPlaceholder.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_text_placeholder_cons_embedded"); 
		ProsSendButton.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_button");

		EmailHeading.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_email_embedded"); 
		EmailPlaceholder.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_email_placeholder_embedded"); 

		SuccessSimpleText.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_sent"); 
		SuccessProsText.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_sent"); 
		PastConversationsHeading.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_past"); 

		SuccessSimple.SetActive(false);
		SuccessPros.SetActive(false);
		FormSimple.SetActive(true);
		FormPros.SetActive(true);
		AlertSimple.SetActive(false);
		AlertPros.SetActive(false);

		// A user with no earlier messages sees only the pros and cons form, and anyone with
		// history sees only the simple form.
		SimpleMessage.SetActive(FeedbackMessages.Count > 0);
		ProsAndCons.SetActive(FeedbackMessages.Count == 0);
	}

	// Use this for initialization
	public void Init()
	{
		SetTexts();
		DrawMessages();
	}

	private void DrawMessages()
	{
		if(FeedbackMessages.Count == 0) {
			PastConversations.SetActive(false);
			return;
		} else {
			PastConversations.SetActive(true);
		}

		// Earlier rows are removed before rebuilding, so a redraw after sending does not duplicate
		// threads.
		foreach (Transform child in MessagesWrapper.transform) {
			GameObject.Destroy(child.gameObject);
		}

		foreach(JSONNode ThreadEntryNode in FeedbackMessages.Childs) {

			GameObject NewEntryObject = Instantiate(ThreadEntry, Vector3.zero, Quaternion.identity) as GameObject;
			NewEntryObject.transform.SetParent(MessagesWrapper.transform);
			NewEntryObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
			PastConversationBehaviour NewEntry = NewEntryObject.GetComponent<PastConversationBehaviour>();
			NewEntry.YourTime = ThreadEntryNode["date"].Value;
			NewEntry.YourMessage = ThreadEntryNode["message"].Value;
			// A thread without answers gets no reply rows, and replies are nested under the
			// thread's own object.
			if(ThreadEntryNode["answers"] != null) {
				foreach(JSONNode Reply in ThreadEntryNode["answers"].Childs) {
					GameObject NewReplyObject = Instantiate(OurReplyEntry, Vector3.zero, Quaternion.identity) as GameObject;
					NewReplyObject.transform.SetParent(NewEntryObject.transform);
					NewReplyObject.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
					FeedbackReplyBehaviour NewReply = NewReplyObject.GetComponent<FeedbackReplyBehaviour>();
					NewReply.OurMessageText.GetComponent<Text>().text = Reply["message"].Value;
					NewReply.OurReply.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_we");
					NewReply.OurTimeText.GetComponent<Text>().text = Reply["date"].Value;
				}
			}
			// Init runs after the strings are assigned, because it copies them into the Text
			// components.
			NewEntry.Init();			
		}
	}

	public void SendProsAndCons()
	{
		string Pros = ProsText.GetComponent<InputField>().text;
		string Cons = ConsText.GetComponent<InputField>().text;
		string Email = EmailText.GetComponent<InputField>().text;
		// Likes and dislikes are both required, while email may be left empty and is sent as is.
		if(String.IsNullOrEmpty(Pros) || String.IsNullOrEmpty(Cons)) {
			AlertProsText.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_alert");
			AlertPros.SetActive(true);
			return;
		} else {
			AlertPros.SetActive(false);
		}

		Hashtable data = new System.Collections.Hashtable();
		data["pros"] = Pros;
		data["cons"] = Cons;
		data["email"] = Email;
		// The response node is handed to the callback and treated as the new thread.
		AppMaster.FTAjax.Get(SendProsAndConsCallback, data, "feedback"); 
	}

	private void SendProsAndConsCallback(JSONNode data) 
	{
		SuccessPros.SetActive(true);
		FormPros.SetActive(false);
		// Inputs are cleared here, after the request has returned, rather than at send time.
		ProsText.GetComponent<InputField>().text = String.Empty;
		ConsText.GetComponent<InputField>().text = String.Empty;
		EmailText.GetComponent<InputField>().text = String.Empty;
		AddNewMessage(data);
		DrawMessages();
	}

	public void SendSimpleMessage()
	{
		string Message = SimpleMessageInput.GetComponent<InputField>().text;
		if(String.IsNullOrEmpty(Message)) {
			AlertSimpleText.GetComponent<Text>().text = AppMaster.Config.Text("parents_feedback_alert");
			AlertSimple.SetActive(true);
			return;
		} else {
			AlertSimple.SetActive(false);
		}


		Hashtable data = new System.Collections.Hashtable();
		data["message"] = Message;

		AppMaster.FTAjax.Get(SendSimpleMessageCallback, data, "feedback"); 
	}

	private void SendSimpleMessageCallback(JSONNode data) 
	{
		SuccessSimple.SetActive(true);
		FormSimple.SetActive(false);
		SimpleMessageInput.GetComponent<InputField>().text = String.Empty;
		AddNewMessage(data);
		DrawMessages();
	}

	private void AddNewMessage(JSONNode NewMessage)
	{
		// Builds a fresh node with the new thread first and the old ones after it in their
		// existing order, so DrawMessages shows the newest first. An empty old list leaves just
		// the new thread.
		JSONNode NewFeedbackMessages = JSON.Parse("{}");
		NewFeedbackMessages.Add(NewMessage);
		foreach(JSONNode OldNode in FeedbackMessages.Childs) {
			NewFeedbackMessages.Add(OldNode);
		}
		FeedbackMessages = NewFeedbackMessages;
	}
}
