using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The parents' area of the main menu: its controller beside the menu's; the menu (hidden until
	/// shown) with its tab buttons (each labelled with its own name, the key of its text) and close
	/// button on top, and the container whose scroll view holds the feedback, about and privacy
	/// pages. The menu's feedback button opens the feedback page.
	/// </summary>
	static void ParentsArea(GameObject canvas, GameObject scriptController)
	{
		Controller_parentsMenu menu = scriptController.AddComponent<Controller_parentsMenu>();
		menu.ParentsMenu = Layout.Make("ParentsMenu", canvas, null, false);
		menu.MenuTop = Layout.Make("MenuTop", menu.ParentsMenu);
		menu.ButtonsWrapper = Layout.Make("ButtonsWrapper", menu.MenuTop);
		foreach (string tab in new[] { "Feedback", "AboutUs", "PrivacyPolicy", "ComingSoon" })
		{
			GameObject button = Layout.Make(tab, menu.ButtonsWrapper);
			button.GetComponent<Text>().text = tab;
			Layout.Wire(button, menu, "ShowContainer", button);
		}
		Layout.Wire(menu.CloseBtn = Layout.Make("CloseBtn", menu.MenuTop), menu, "HideMenu");
		menu.Container = Layout.Make("Container", menu.ParentsMenu);
		menu.ScrollRect = Layout.Make("ScrollRect", menu.Container);
		menu.ScrollRect.AddComponent<ScrollRect>();
		menu.FeedbackContainer = Feedback(menu.ScrollRect);

		AboutUsBehaviour about = Layout.Make("AboutUsContainer", menu.ScrollRect, null, false).AddComponent<AboutUsBehaviour>();
		AboutUsProfileBehaviour profile = Layout.Prefab<AboutUsProfileBehaviour>("Profile");
		Layout.Wire(profile.gameObject, profile, "Click");
		about.ProfilePrefab = profile.gameObject;
		menu.AboutUsContainer = Layout.Fill(about).gameObject;

		PrivacyPolicyBehaviour privacy = Layout.Add<PrivacyPolicyBehaviour>("PrivacyContainer", menu.ScrollRect, null, false);
		Layout.Wire(privacy.ButtonText, privacy, "OpenFullPrivacy");
		menu.PrivacyContainer = privacy.gameObject;
		Layout.Fill(menu);
		Layout.Wire(scriptController.GetComponent<Controller_mainMenu>().FeedbackButton, menu, "ShowFeedbackMenu");
	}

	/// <summary>
	/// The feedback page: the plain message form and the pros-and-cons form, each with its alert
	/// and its success state, and the past threads; the thread and reply entries are prefabs.
	/// </summary>
	static GameObject Feedback(GameObject scroller)
	{
		FeedbackBehaviour feedback = Layout.Make("FeedbackContainer", scroller, null, false).AddComponent<FeedbackBehaviour>();
		feedback.ContentScroller = scroller;
		feedback.ThreadEntry = Layout.Prefab<PastConversationBehaviour>("ThreadEntry").gameObject;
		feedback.OurReplyEntry = Layout.Prefab<FeedbackReplyBehaviour>("OurReplyEntry").gameObject;
		Layout.Fill(feedback);
		Nest(feedback, "SimpleMessage", "FormSimple", "SuccessSimple");
		Nest(feedback, "FormSimple", "SimpleMessageIntro", "SimpleMessageInput", "SimpleMessageSendButton", "AlertSimple");
		Nest(feedback, "ProsAndCons", "FormPros", "SuccessPros");
		Nest(feedback, "FormPros", "ProsTitle", "ProsHeading", "LikesHeading", "ProsText", "DislikesHeading", "ConsText", "EmailHeading", "EmailText", "ProsSendButton", "AlertPros");
		Nest(feedback, "PastConversations", "PastConversationsHeading", "MessagesWrapper");
		foreach (string pair in new[] { "SimpleMessageInput SimpleMessagePlaceholder", "ProsText LikesPlaceholder", "ConsText DislikesPlaceholder", "EmailText EmailPlaceholder",
			"AlertSimple AlertSimpleText", "AlertPros AlertProsText", "SuccessSimple SuccessSimpleText", "SuccessPros SuccessProsText" }) Nest(feedback, pair.Split(' ')[0], pair.Split(' ')[1]);
		foreach (GameObject input in new[] { feedback.SimpleMessageInput, feedback.ProsText, feedback.ConsText, feedback.EmailText }) input.AddComponent<InputField>();
		Layout.Wire(feedback.SimpleMessageSendButton, feedback, "SendSimpleMessage");
		Layout.Wire(feedback.ProsSendButton, feedback, "SendProsAndCons");
		return feedback.gameObject;
	}

	/// <summary>Puts the objects of a script's fields under the object of another of its fields, in order.</summary>
	static void Nest(Component script, string parent, params string[] children)
	{
		GameObject go = (GameObject)script.GetType().GetField(parent).GetValue(script);
		foreach (string child in children) ((GameObject)script.GetType().GetField(child).GetValue(script)).transform.SetParent(go.transform);
	}
}

public static partial class Prefabs
{
	/// <summary>
	/// The lipsync tool: the sequence field and the sound and instance fields (their texts follow
	/// the typing), a button per mouth shape, and the say, instance and copy buttons.
	/// </summary>
	static GameObject MakeLipsync()
	{
		Lipsync tool = Layout.Prefab<Lipsync>("Lipsync");
		foreach (GameObject field in new[] { tool.TextField, tool.SoundId, tool.SoundNumber, tool.SoundTaleId, tool.SoundItemTap, tool.SoundItemUnlock, tool.LipsyncInstance })
		{
			field.AddComponent<InputField>().textComponent = field.GetComponent<Text>();
		}
		foreach (string shape in new[] { "ah", "cons", "eh", "mbp", "vowel", "pause" }) Layout.Wire(Layout.Make(shape, tool.gameObject), tool, "ButtonClicked", shape);
		foreach (string handler in new[] { "SayIt", "ChangeInstance", "CopyToClipboard" }) Layout.Wire(Layout.Make(handler, tool.gameObject), tool, handler);
		return tool.gameObject;
	}
}
