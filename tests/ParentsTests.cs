/*
 * Drives the parents area through a Host. It covers the shape gate into the parents menu with its
 * About us, Privacy and Coming soon pages, the swipe gate, feedback threads and their checks, the
 * language menu, and the lipsync tool. The expected texts, names and urls match the answers the
 * host's server gives. Children reads one named text under every child of a parent. Swipe feeds
 * fake touches to a ParentGate in the order it reads them: drag start first, then drag.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class ParentsTests
{
	static string[] Children(string parent, string child)
	{
		// Reads the Text of the named object under each direct child, in sibling order. A child
		// without it makes Find return null and the read throw.
		return Play.Find(parent).transform.Cast<Transform>().Select(t => t.Find(child).GetComponent<Text>().text).ToArray();
	}

	static void Swipe(ParentGate gate, int fingers, Vector2 delta, int joining = 0)
	{
		// The drag start sees fingers touches and the drag sees fingers + joining, so a finger
		// added mid-swipe appears only at OnDrag. Touches are cleared so later frames see none.
		Input.touches = Enumerable.Repeat(new Touch { deltaPosition = delta }, fingers).ToArray();
		gate.OnDragStart();
		Input.touches = Enumerable.Repeat(new Touch { deltaPosition = delta }, fingers + joining).ToArray();
		gate.OnDrag();
		Input.touches = new Touch[0];
	}

	[Fact]
	public void TheGateOpensTheParentsMenuWithAboutUsPrivacyAndComingSoonAndTheSwipeGateLeadsThereToo()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			host.Command("tap ParentsButton");
			Assert.Equal("For parents", Text("Title"));
			// TaskOrder lists the shapes separated by ", ". Each is tapped by its capitalised
			// name, and 1.5 s lets the gate's delay run out.
			foreach (string shape in Text("TaskOrder").Split(", ")) host.Tap(char.ToUpper(shape[0]) + shape.Substring(1));
			host.Run(1.5f);
			Assert.Null(Play.Find("GatePopup"));
			Assert.Equal(new[] { "Feedback", "About us", "Privacy", "Coming soon" }, Play.Find("ButtonsWrapper").transform.Cast<Transform>().Select(t => t.GetComponent<Text>().text));
			Assert.Equal(1, PlayerPrefs.GetInt("parents_menu_open"));

			host.Command("tap AboutUs");
			Assert.True(Play.Find("AboutUs").GetComponent<Animator>().HasTrigger("Pressed") && Play.Find("Feedback").GetComponent<Animator>().HasTrigger("Normal"));
			Assert.Equal(new[] { "Anna", "Ben" }, Children("TeamWrapper", "Name"));
			Assert.Equal(new[] { "Clara", "Dan" }, Children("WallOfFameWrapper", "Name"));
			Assert.Equal(1, host.Asked("/img/fame/2.jpg"));
			Assert.NotNull(Play.Find("TeamWrapper").transform.GetChild(1).Find("AvatarImage").GetComponent<Image>().sprite);
			// The tapped profile opens its member's page, recorded last in OpenedURLs.
			host.Command("tap Profile(Clone)");
			Assert.Equal("http://www.storytime.example/team/anna", Application.OpenedURLs.Last());

			host.Command("tap PrivacyPolicy");
			Assert.Null(Play.Find("AboutUsContainer"));
			Assert.Equal("We never sell your data.", Text("Privacy2"));
			host.Command("tap ButtonText");
			Assert.Equal("http://www.storytime.example/privacy", Application.OpenedURLs.Last());

			// Coming soon: the carousel from the init data, an image each, turning every second.
			host.Tap("ComingSoon");
			host.Run(0.5f);
			Assert.Equal("ComingSoonPopup", AppMaster.CurrentlyOpenPopupName);
			Assert.Equal(0, host.Asked("get_latest_tales"));
			Assert.Equal(new[] { "The Moon Kite", "A windy night adventure" }, new[] { Text("TaleTitle"), Text("TaleSubtitle") });
			Assert.All(Play.Find("ImagesContainer").transform.Cast<Transform>(), t => Assert.NotNull(t.GetComponent<Image>().sprite));
			// A second later the carousel turns: the second tale has no subtitle, so that text is
			// gone, and the second bullet is activated.
			host.Run(1);
			Assert.Equal("The Snail Express", Text("TaleTitle"));
			Assert.Null(Play.Find("TaleSubtitle"));
			Assert.True(Play.Find("BulletsContainer").transform.GetChild(1).GetComponent<Animator>().HasTrigger("Activate"));
			// The notify toggle (on, as the registered device left it) turned off tells the server, and Config follows its answer.
			Assert.True(Play.Find("ToggleGO") == null && AppMaster.Config.receive_notifications == 1);
			// No ToggleGO object exists to tap, so the handler is called directly. One request
			// with receive_notifications=0 is expected, and Config takes the value 0.
			Play.Find("ComingSoonPopup").GetComponent<ComingSoonPopupBehaviour>().CheckboxPressed(false);
			host.Run(1);
			Assert.Equal(1, host.Asked("receive_notifications=0"));
			Assert.Equal(0, AppMaster.Config.receive_notifications);
			// back closes the coming soon popup and CloseBtn closes the menu, which resets
			// parents_menu_open to 0.
			host.Command("back");
			host.Command("tap CloseBtn");
			Assert.Null(Play.Find("ParentsMenu"));
			Assert.Equal(0, PlayerPrefs.GetInt("parents_menu_open"));

			// The swipe gate: the finger count and direction it asks for, and no other, open the menu.
			AppMaster.Instance.ShowPopup("ParentsGate");
			host.Run(1);
			ParentGate gate = Play.Find("ParentsGate").GetComponent<ParentGate>();
			// The instruction is split on spaces: word 2 is the direction and word 6 the finger
			// count. For example, top maps to a drag of (0, -100) and left to (100, 0).
			string[] words = gate.SwipeText.GetComponent<Text>().text.Split(' ');
			Vector2 delta = new Dictionary<string, Vector2> { { "top", new Vector2(0, -100) }, { "bottom", new Vector2(0, 100) }, { "right", new Vector2(-100, 0) }, { "left", new Vector2(100, 0) } }[words[2]];
			int fingers = int.Parse(words[6]);
			// Two wrong swipes come first, one finger too many and then the right count in the
			// opposite direction. The gate stays open after both.
			Swipe(gate, fingers + 1, delta);
			Swipe(gate, fingers, -delta);
			host.Run(1);
			Assert.Equal("ParentsGate", AppMaster.CurrentlyOpenPopupName);
			Swipe(gate, fingers, delta, 1); // a finger that joins during the swipe is not counted
			host.Run(1);
			// An empty popup name means the gate closed and the parents menu opened.
			Assert.Equal(string.Empty, AppMaster.CurrentlyOpenPopupName);
			Assert.Equal("About us", Text("AboutUs"));
			// Reopened while it still slides shut, the menu stays open.
			host.Tap("CloseBtn");
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_parentsMenu>().ShowMenu();
			host.Run(1);
			Assert.NotNull(Play.Find("ParentsMenu"));
			host.Command("tap CloseBtn");
			// On the web the swipe gate has a Continue button.
			AppMaster.Config.platform = "web";
			AppMaster.Instance.ShowPopup("ParentsGate");
			host.Run(1);
			host.Command("tap ContinueButton");
			// On web, Continue alone opens the menu and sets parents_menu_open to 1.
			Assert.Equal(1, PlayerPrefs.GetInt("parents_menu_open"));
			Assert.NotNull(Play.Find("ParentsMenu"));
		}
	}

	[Fact]
	public void FeedbackShowsPastThreadsRefusesAnEmptyMessageAndShowsTheSentOneFirst()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			host.Command("tap FeedbackButton");
			Assert.Equal(1, host.Asked("action=get_parents_menu_feedback"));
			Assert.Equal(new[] { "Could you add more bedtime tales?", "My son loves the parrot." }, Children("MessagesWrapper", "YourMessageText"));
			// The first past thread carries the team's reply, read through its
			// FeedbackReplyBehaviour.
			Assert.Equal("Thank you! New bedtime tales are on the way.", Play.Find("MessagesWrapper").transform.GetChild(0).GetComponentInChildren<FeedbackReplyBehaviour>().OurMessageText.GetComponent<Text>().text);
			Assert.Null(Play.Find("ProsAndCons"));
			// Sending with an empty input shows the alert and, as the later count of one shows,
			// sends nothing.
			host.Command("tap SimpleMessageSendButton");
			Assert.Equal("Please fill in the fields.", Text("AlertSimpleText"));
			host.Command("type SimpleMessageInput More dragons please");
			host.Command("tap SimpleMessageSendButton");
			Assert.Equal(1, host.Asked("action=feedback&"));
			Assert.Null(Play.Find("FormSimple"));
			Assert.Equal("Thank you! Your message was sent.", Text("SuccessSimpleText"));
			// The sent message is placed above the older threads.
			Assert.Equal(new[] { "More dragons please", "Could you add more bedtime tales?", "My son loves the parrot." }, Children("MessagesWrapper", "YourMessageText"));
		}
	}

	[Fact]
	public void ProsAndConsAreBothNeededWhileTheEmailMayStayEmpty()
	{
		using (Host host = Play.Start(MenuPrefs(), 0))
		{
			// The empty feedback answer is set before running, so the menu opens with no past
			// threads and only the pros and cons form.
			host.Server.SetAnswer("get_parents_menu_feedback", "{\"feedback_messages\": []}");
			host.Run(12);
			host.Command("tap FeedbackButton");
			Assert.Null(Play.Find("SimpleMessage"));
			Assert.Null(Play.Find("PastConversations"));
			// Each of the three pairs leaves at least one field empty and is refused. The email
			// field is never typed into, yet the final send goes through.
			foreach (string[] fields in new[] { new[] { "", "" }, new[] { "Tales", "" }, new[] { "", "Ads" } })
			{
				host.Type("ProsText", fields[0]);
				host.Type("ConsText", fields[1]);
				host.Command("tap ProsSendButton");
				Assert.Equal("Please fill in the fields.", Text("AlertProsText"));
			}
			Assert.Equal(0, host.Asked("action=feedback&"));
			// Only Pros is retyped; Cons still holds Ads from the last pass of the loop.
			host.Type("ProsText", "Tales");
			host.Command("tap ProsSendButton");
			Assert.Equal(1, host.Asked("pros=Tales"));
			Assert.Null(Play.Find("AlertPros"));
			// Both fields appear in one thread text, the Pros line and then the Cons line.
			Assert.Equal(new[] { "Pros: Tales\nCons: Ads" }, Children("MessagesWrapper", "YourMessageText"));
		}
	}

	[Fact]
	public void EachSentThreadGoesFirstAndTheOlderThreadsKeepTheirOrderAndReplies()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			host.Command("tap FeedbackButton");
			FeedbackBehaviour feedback = Play.Find("FeedbackContainer").GetComponent<FeedbackBehaviour>();
			foreach (string message in new[] { "First", "Second" })
			{
				// Calls the send directly, running a second after each message so its answer
				// arrives before the next one.
				feedback.SimpleMessageInput.GetComponent<InputField>().text = message;
				feedback.SendSimpleMessage();
				host.Run(1);
			}
			Assert.Equal(new[] { "Second", "First", "Could you add more bedtime tales?", "My son loves the parrot." }, Children("MessagesWrapper", "YourMessageText"));
			// Reply counts per thread, in order: the two new threads have none, and the first
			// older thread keeps its one reply.
			Assert.Equal(new[] { 0, 0, 1, 0 }, feedback.MessagesWrapper.transform.Cast<Transform>().Select(t => t.GetComponentsInChildren<FeedbackReplyBehaviour>().Length));
		}
	}

	[Fact]
	public void TheLanguageMenuListsTheEditionsAndAnotherEditionRestartsTheAppOnIt()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			LanguageButton other = Play.Find("LanguageButton(Clone)").GetComponent<LanguageButton>();
			Assert.Equal(new[] { "English", "Deutsch" }, new[] { Play.Find("CurrentButton"), other.gameObject }.Select(b => b.GetComponent<LanguageButton>().Text.GetComponent<Text>().text));
			Assert.NotNull(other.Icon.GetComponent<Image>().sprite);
			host.Command("tap CurrentButton");
			Assert.NotNull(Play.Find("LanguageShield"));
			// Once the menu opens, the other edition's button sits at x 28, compared to one
			// decimal place.
			Assert.Equal(28, other.GetComponent<RectTransform>().anchoredPosition.x, 1);
			// Choosing Deutsch stores forced_instance_id 3 and restarts the app. The next init
			// asks for instance 3, Config takes it, and the instance 3 app bundle is fetched
			// before the main menu shows.
			host.Command("tap LanguageButton(Clone)");
			Assert.Null(Play.Find("LanguageShield"));
			Assert.Equal(3, PlayerPrefs.GetInt("forced_instance_id"));
			host.Run(15);
			Assert.Equal(1, host.Asked("forced_instance_id=3"));
			Assert.Equal(3, AppMaster.Config.instanceId);
			Assert.Equal(1, host.Asked("_app_3_"));
			Assert.Equal("mainMenu", Application.loadedLevelName);
		}
	}

	[Fact]
	public void TheLipsyncToolComposesASequenceSaysItStoresTheInstanceAndSavesOrCopiesIt()
	{
		using (Host host = new Host(NewPrefs()) { WebPage = "player.html?lipsync=1" })
		{
			// With fresh prefs the tool still starts: init is asked once and a sound can be said.
			host.Start(15);
			Assert.Equal(1, host.Asked("action=init"));
			host.Command("type SoundId tapTale");
			host.Command("type SoundNumber 1");
			host.Command("tap SayIt");
			Assert.Equal("tapTale_1", Said);
		}
		using (Host host = new Host(MenuPrefs()) { WebPage = "player.html?lipsync=1" })
		{
			host.Start(15);
			// With menu prefs, the Lipsync object hangs directly under the scene canvas and shows
			// instance 2.
			Assert.Same(GameObject.FindGameObjectWithTag("SceneCanvas").transform, Play.Find("Lipsync").transform.parent);
			Assert.Equal("2", Text("LipsyncInstance"));
			// Each shape button appends its quoted name, separated by commas.
			host.Command("tap ah");
			host.Command("tap mbp");
			Assert.Equal("\"ah\",\"mbp\"", Play.Find("TextField").GetComponent<InputField>().text);
			host.Command("type SoundId tapTale");
			host.Command("type SoundNumber 1");
			host.Command("tap SayIt");
			Assert.Equal("tapTale_1", Said);
			// Saying a sound stores the composed sequence in the parrot config, under the sound id
			// and number.
			Assert.Equal("mbp", AppMaster.Parrot.Config["tapTale"]["1"]["talk"]["sequence"][1].Value);
			// Typing with no text empties a field, so only the next field counts: tale 63 says
			// tale_title_63, and item crown says item_crown_tap_1.
			host.Command("type SoundId");
			host.Command("type SoundTaleId 63");
			host.Command("tap SayIt");
			Assert.Equal("tale_title_63", Said);
			host.Command("type SoundTaleId");
			host.Command("type SoundItemTap crown");
			host.Command("tap SayIt");
			Assert.Equal("item_crown_tap_1", Said);

			host.Command("type LipsyncInstance 3");
			host.Command("tap ChangeInstance");
			Assert.Equal(3, PlayerPrefs.GetInt("LipsyncInstance"));
			host.Command("tap CopyToClipboard");
			Assert.Equal("\"ah\",\"mbp\"", TextEditor.LastCopied);
			// Before this line, copying only fills the clipboard. On Android the same tap sends a
			// lipsync_save request that includes crown.
			Application.platform = RuntimePlatform.Android;
			host.Command("tap CopyToClipboard");
			Assert.Equal(1, host.Asked("action=lipsync_save"));
			Assert.Equal(1, host.Asked("crown"));
		}
	}
}
