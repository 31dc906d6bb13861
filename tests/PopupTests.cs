/*
 * Checks the popups. The next-tale answer can ask for notifications and rating popups, each of
 * which reports its answers. A failed or unreadable request shows an error popup, and its OK leads
 * back to the landing. Only some actions make OK retry the init. One popup opens at a time, so a
 * ShowPopup while another is open is dropped.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class PopupTests
{
	[Fact]
	public void TheHouseAsksForNotificationsAndTheRatingPopupsReportEachAnswer()
	{
		using (Host host = Play.Start())
		{
			// Both flags in the stored next_tale answer are switched to true by text replacement,
			// so the house is asked to show both popups.
			string flags = host.Server.ReadData("next_tale.json").Replace("\"notifications_popup\": false", "\"notifications_popup\": true");
			host.Server.SetAnswer("get_next_tale", flags.Replace("\"rating_popup\": false", "\"rating_popup\": true"));
			ToTheHouse(host);
			Assert.Equal("NotificationsPopup", AppMaster.CurrentlyOpenPopupName); // the rating popup is dropped: one at a time
			Assert.Equal(1, host.Asked("push_popup=1"));
			host.Command("tap PopupShield");
			Assert.Equal("New tales", Text("Title"));
			// ShouldPointToTheHouse is false while this popup is open and true again once it
			// closes.
			Assert.False(AppMaster.ShouldPointToTheHouse);
			host.Command("tap ButtonYes");
			Assert.Equal(1, host.Asked("push_popup_yes=1"));
			Assert.Equal(1, host.Asked("action=set_user_receive_notifications"));
			Assert.Equal(1, host.Asked("receive_notifications=1"));
			Assert.Equal(1, AppMaster.Config.receive_notifications);
			Assert.Null(Play.Find("NotificationsPopup"));
			Assert.True(AppMaster.ShouldPointToTheHouse);
			Assert.Null(AppMaster.PopupCloseCallback);

			AppMaster.Instance.ShowPopup("RatingPopup");
			host.Command("tap PopupShield");
			Assert.Equal(1, host.Asked("popup_shown=1"));
			host.Command("tap ButtonLater");
			// Later reports the current total play count from Config.
			Assert.Equal(1, host.Asked("total_tale_plays=" + AppMaster.Config.total_tale_plays));
			AppMaster.Instance.ShowPopup("RatingPopup");
			host.Command("tap ButtonRate");
			Assert.Equal(1, host.Asked("rates=1"));
			Assert.Equal(AppMaster.Config.AppLinkReview, Application.OpenedURLs.Single());

			// Set so the menu rating popup shows; once it is up, the flag is expected to be
			// cleared.
			AppMaster.Config.ShowMenuRatingPopup = true;
			AppMaster.Instance.ShowPopup("MainMenuRatingPopup");
			AppMaster.Instance.ShowPopup("RatingPopup"); // one popup at a time: this one is dropped
			host.Command("tap PopupShield");
			Assert.Equal("Enjoying the tales?", Text("Title"));
			Assert.False(AppMaster.Config.ShowMenuRatingPopup);
			host.Command("tap ButtonNo");
			Assert.Equal(new[] { 1, 1 }, new[] { host.Asked("type=displayed"), host.Asked("type=no") });
			Assert.Null(Play.Find("MainMenuRatingPopup"));
		}
	}

	[Fact]
	public void AFailedRequestShowsTheErrorPopupWhoseOkGoesBackFromTheTaleOrTheHouse()
	{
		using (Host host = Play.Start())
		{
			host.Command("net off");
			host.Run(5);
			host.Command("tap SingleTalePlay");
			host.Run(2);
			Assert.Equal("No internet connection", Text("Title"));
			Assert.NotNull(Play.Find("NoInternetImage"));
			Assert.Equal("noInternet_1", AppMaster.MainSound.GetComponent<AudioSource>().clip.name);
			host.Command("tap PopupShield");
			host.Command("tap ButtonOK");
			host.Run(3);
			Assert.Equal("singleTale", Application.loadedLevelName);

			host.Command("net on");
			host.Run(5);
			// An answer that is not JSON gives the generic error instead of the no-internet one.
			host.Server.SetAnswer("get_next_tale", "not json");
			ToTheHouse(host);
			Assert.Equal("Something went wrong", Text("Title"));
			Assert.NotNull(Play.Find("ErrorImage"));
			host.Command("tap ButtonOK");
			host.Run(2);
			// Leaving the house goes to the main menu, which is the landing until the single tale is over.
			Assert.Equal("singleTale", Application.loadedLevelName);
		}
	}

	[Fact]
	public void OkRetriesTheInitOnlyForTheInitAndAppBundleActions()
	{
		using (Host host = Play.Start())
		{
			// OK is expected to add one init request for these three actions and none for the four
			// before them. Every case ends on singleTale.
			string[] retries = { "init", "DownloadAppBundle", "DownloadSingleTaleBundle" };
			foreach (string action in new[] { "tale", "DownloadTaleSecondaryBundle", "DownloadTaleBundleForGames", "get_next_tale" }.Concat(retries))
			{
				int inits = host.Asked("action=init");
				AppMaster.Instance.ShowErrorPopup(action);
				host.Run(1);
				host.Command("tap ButtonOK");
				Assert.Equal(inits + (retries.Contains(action) ? 1 : 0), host.Asked("action=init"));
				Assert.Equal("singleTale", Application.loadedLevelName);
			}
		}
	}

	/// <summary>What a tale's end does: the curtain closes on the way to the character house.</summary>
	public static void ToTheHouse(Host host, float seconds = 6)
	{
		AppMaster.Config.tale_to_play = 63;
		AppMaster.LevelToLoad = "characterHouse";
		GameObject.Find("SceneLoader").GetComponent<SceneLoader>().closeCurtain(null);
		host.Run(seconds);
	}
}
