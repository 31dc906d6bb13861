/*
 * Drives the whole app through a Host to check offline play and push notifications. It covers
 * greyed tales that lack cached data, cached tales played from saved answers, and requests made
 * offline being queued in the missed_requests cookie and resent later. It also covers the pack
 * count a cached tale needs, internet polling across a scene load, the offline tooltip, and device
 * registration with new-tale notification clicks. App state is static, in AppMaster and the
 * cookies, so each assert depends on the commands and Run calls before it. The Wifi and Kept
 * helpers read that state back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class OfflineAndPushTests
{
	/// <summary>
	/// Looks the button up anew on each read, through the main menu controller on the
	/// ScriptController-tagged object. It therefore only resolves while the mainMenu scene is
	/// loaded.
	/// </summary>
	static WifiButtonBehaviour Wifi { get { return GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_mainMenu>().WifiButton.GetComponent<WifiButtonBehaviour>(); } }

	/// <summary>
	/// Invokes the tale button's click handler directly, then runs a second so the reaction takes
	/// effect. The tests tap twice in a row: in StartTests the first tap only has the parrot say
	/// the title, and the second tap goes further.
	/// </summary>
	static void TapTale(Host host, int id)
	{
		Tale(id).GetComponent<Button>().onClick.Invoke();
		host.Run(1);
	}

	/// <summary>The urls kept in the missed_requests cookie.</summary>
	static string[] Kept()
	{
		// The cookie holds a JSON object whose values are the queued urls. The keys are dropped
		// but their order is kept, and the resend test compares that order.
		JSONNode node = JSON.Parse(FTUtilites.getCookieString("missed_requests"));
		List<string> urls = new List<string>();
		foreach (string key in node.Keys) urls.Add(node[key].Value);
		return urls.ToArray();
	}

	[Fact]
	public void OfflineTheMenuGreysTalesNotCachedPlaysCachedOnesResendsMissedRequestsAndStartsFromSavedData()
	{
		// Kept in a variable because the second Host below starts from the same prefs, so it sees
		// the answer, bundles and cookies saved here.
		string prefs = MenuPrefs();
		using (Host host = Play.Start(prefs))
		{
			// Tale 63 played online once: its answer is saved and its sound and packs cached.
			TapTale(host, 63);
			TapTale(host, 63);
			host.Run(8);
			Assert.Equal("talePlayer", Application.loadedLevelName);
			host.Command("back");
			host.Command("back");
			host.Run(5);
			Assert.Equal("mainMenu", Application.loadedLevelName);

			// After net off and six seconds, the asserts expect the offline menu: the tooltip with
			// its text, no parents button, and the wifi mark only on tale 64, which was never
			// played.
			host.Command("net off");
			host.Run(6);
			Assert.True(AppMaster.OfflineMode);
			Assert.True(Wifi.gameObject.activeSelf && Wifi.Tooltip.activeSelf);
			Assert.Equal("You are offline. Only downloaded tales can be played.", Play.Find("TooltipText").GetComponent<Text>().text);
			Assert.Null(Play.Find("ParentsButton"));
			Assert.True(Tale(64).Wifi.activeSelf);
			Assert.False(Tale(63).Wifi.activeSelf);

			// One tap on a marked tale is enough: the error popup is expected right after it,
			// while the AppMaster.ErrorPopup flag stays false.
			TapTale(host, 64);
			Assert.Equal("ErrorPopup", AppMaster.CurrentlyOpenPopupName);
			Assert.False(AppMaster.ErrorPopup);
			host.Command("back");
			host.Command("tap WifiButton");
			Assert.False(Wifi.Tooltip.activeSelf);

			// The tale request count before playing offline. The equal count afterwards shows tale
			// 63 played from its saved answer without asking the server.
			int asked = host.Asked("action=tale&");
			TapTale(host, 63);
			TapTale(host, 63);
			host.Run(8);
			Assert.Equal("talePlayer", Application.loadedLevelName);
			Assert.Equal(asked, host.Asked("action=tale&"));
			Assert.NotNull(Play.Find("TaleText"));
			// The tale request made offline is queued instead. Its url, ending in &id=63, is among
			// the kept ones. sent records how often each kept url has been asked so far.
			string[] kept = Kept();
			Assert.Contains(kept, url => url.Contains("action=tale&") && url.EndsWith("&id=63"));
			int[] sent = kept.Select(url => host.Asked("/" + url)).ToArray();
			host.Command("back");
			host.Command("back");
			host.Run(5);
			Assert.Equal("mainMenu", Application.loadedLevelName);

			host.Command("net on");
			host.Run(6);
			Assert.False(AppMaster.OfflineMode);
			Assert.False(Wifi.gameObject.activeSelf);
			Assert.NotNull(Play.Find("ParentsButton"));
			Assert.False(Tale(64).Wifi.activeSelf);
			// Back online, every kept url must be asked exactly once more and the cookie must end
			// empty, so each missed request is resent once and removed.
			Assert.Equal(sent.Select(n => n + 1), kept.Select(url => host.Asked("/" + url)));
			Assert.Empty(Kept());
		}
		// A start while offline, with the app bundle loaded before, runs on the saved init answer.
		using (Host host = new Host(prefs) { Offline = true })
		{
			host.Start();
			Assert.Equal("mainMenu", Application.loadedLevelName);
			// The offline start asks the server nothing, yet reaches the main menu from what the
			// first part saved, with 63 playable and 64 marked.
			Assert.Empty(host.Server.Requests);
			Assert.True(Wifi.gameObject.activeSelf);
			Assert.False(Tale(63).Wifi.activeSelf);
			Assert.True(Tale(64).Wifi.activeSelf);
			host.Command("net on");
			host.Run(6);
			Assert.False(AppMaster.OfflineMode);
			Assert.False(Tale(64).Wifi.activeSelf);
		}
	}

	[Fact]
	public void MissedRequestsAreResentOneASecondFirstKeptFirstAndAFailedOneIsKeptAgain()
	{
		using (Host host = Play.Start(null, 3))
		{
			host.Command("net off");
			host.Run(5);
			// Three requests are made offline: tale 999, first_missed and second_missed. Kept
			// returns them in that call order, so kept[0] is the tale.
			AppMaster.FTAjax.Get(null, new Hashtable { { "id", "999" } }, "tale");
			AppMaster.FTAjax.Get(null, null, "first_missed");
			AppMaster.FTAjax.Get(null, null, "second_missed");
			host.Run(1);
			string[] kept = Kept();
			Assert.Equal(3, kept.Length);

			// Online again, with the resend loop alone (no internet polling in between).
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			// With the polling coroutines stopped, nothing else would clear OfflineMode, so it is
			// cleared by hand before the resend loop starts.
			AppMaster.Instance.StopAllCoroutines();
			AppMaster.OfflineMode = false;
			AppMaster.Instance.CheckForUnsentRequests();
			// A function, so each call recounts; kept stays the offline snapshot, so indexes 0, 1
			// and 2 remain tale, first_missed and second_missed.
			Func<int[]> sent = () => kept.Select(url => host.Asked("/" + url)).ToArray();
			host.Run(0.5f);
			Assert.Equal(new[] { 1, 0, 0 }, sent());
			// The tale that does not exist fails and is kept again, behind the others.
			Assert.Equal(new[] { kept[1], kept[2], kept[0] }, Kept());
			// One url a second from here: at 1.5 s first_missed goes out, and at 2.5 s
			// second_missed, leaving only the tale queued. At 3.5 s the tale is tried again, fails
			// and is kept again, so a failing request cycles instead of being dropped.
			host.Run(1);
			Assert.Equal(new[] { 1, 1, 0 }, sent());
			host.Run(1);
			Assert.Equal(new[] { 1, 1, 1 }, sent());
			Assert.Equal(new[] { kept[0] }, Kept());
			host.Run(1);
			Assert.Equal(new[] { 2, 1, 1 }, sent());
			Assert.Equal(new[] { kept[0] }, Kept());
		}
	}

	[Fact]
	public void ATaleIsCachedWithItsSoundAndAsManyPacksAsItsSavedAnswerHasSlidesFor()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			Config config = AppMaster.Config;
			string bundles = config.cdnPathBundles + "appAssets/bundles/" + config.bundlePrefix + "_" + config.platform_for_bundles + "_tale_" + config.instanceId + "_63";
			// Caches the sound and two pack bundles of tale 63 at version 7, the same number the
			// cookies below give as bundle version and bundle_created.
			foreach (string bundle in new[] { "_sound", "_pack1", "_pack2" }) WWW.LoadFromCacheOrDownload(bundles + bundle + ".Bundle", 7);
			host.Run(1);
			TaleButtonBehaviour tale = Tale(63);
			// Cached bundles alone are not enough: without the saved-answer cookies the check is
			// false.
			Assert.False(tale.CheckForCachedData());

			// No pack count kept: it comes from the saved answer, 4 slides a pack (9 slides: 3 packs, 8: 2).
			FTUtilites.setCookie("tale_has_responce_data_63", 1);
			FTUtilites.setCookie("tale_bundle_version_63", 7);
			Func<int, string> answer = slides => "{\"bundle_created\": 7, \"tale_data\": [" + string.Join(",", Enumerable.Repeat("{}", slides)) + "]}";
			// Only _pack1 and _pack2 are cached. The nine-slide answer needs a third pack, which
			// is missing, so the check is false; the eight-slide answer is fully covered, so it is
			// true.
			FTUtilites.setCookie("tale_raw_responce_data_63", answer(9));
			Assert.False(tale.CheckForCachedData());
			FTUtilites.setCookie("tale_raw_responce_data_63", answer(8));
			Assert.True(tale.CheckForCachedData());
		}
	}

	[Fact]
	public void AnInternetCheckAnsweredWhileTheTalePlayerLoadsFromTheHouseKeepsThePollingGoing()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			host.Command("tap HouseButton");
			host.Run(4);
			Assert.Equal("characterHouse", Application.loadedLevelName);
			AppMaster.Config.tale_to_play = 63;
			GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_characterHouse>().ReplayTale();
			// Steps one frame at a time, at most 100, and stops as soon as talePlayer is loaded.
			// The check below then runs mid-transition, while AppMaster.CurrentLevel still says
			// characterHouse.
			for (int i = 0; i < 100 && Application.loadedLevelName != "talePlayer"; i++) host.Run(Host.Frame);
			Assert.Equal("characterHouse", AppMaster.CurrentLevel);

			// The answer of the check in progress arrives before the tale player has started.
			AppMaster.Instance.StopCoroutine("CheckForInternetTimeout");
			AppMaster.Instance.CheckForInternetAction(true);
			int asked = host.Asked("/internet.txt");
			host.Run(6);
			Assert.Equal("talePlayer", AppMaster.CurrentLevel);
			Assert.True(host.Asked("/internet.txt") > asked);
		}
	}

	[Fact]
	public void TheOfflineTooltipOpensOnlyOnTheChangeToOfflineAndNotAfterAClickUntilTheNextChange()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			host.Command("net off");
			host.Run(5);
			Assert.True(Wifi.gameObject.activeSelf && Wifi.Tooltip.activeSelf);
			host.Command("tap WifiButton");
			host.Run(5);
			Assert.False(Wifi.Tooltip.activeSelf);

			// Going online and then offline again is the change that lets the tooltip open once
			// more after it was clicked away.
			host.Command("net on");
			host.Run(5);
			Assert.False(Wifi.gameObject.activeSelf);
			host.Command("net off");
			host.Run(5);
			Assert.True(Wifi.gameObject.activeSelf && Wifi.Tooltip.activeSelf);
		}
	}

	[Fact]
	public void TheDeviceIsRegisteredAndAClickedNewTaleNotificationLeadsToTheFirstPageOfTheMenuOnce()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			// Startup registers the device once, with the id NativeGCM reports, and leaves
			// notifications on.
			Assert.Equal(1, host.Asked("action=register_user_device&"));
			Assert.Equal(1, host.Asked("&device_id=" + NativeGCM.RegistrationId));
			Assert.Equal(1, AppMaster.Config.receive_notifications);

			// Moving to page 2 first makes the notification's return to page 1 visible.
			host.Command("tap RightButton");
			Assert.Equal(2, AppMaster.Config.taleListPage);
			host.Command("push new_tale");
			host.Run(1);
			Assert.Equal(1, AppMaster.Config.taleListPage);
			Assert.Equal(1, host.Asked("action=notification_click&"));
			Assert.Equal(1, host.Asked("&notification_type=new_tale"));
			host.Command("tap RightButton");
			// A click with empty data is not treated as new_tale: the page stays 2 and no further
			// notification_click is sent.
			NativeNotificationAgent.ClickNotification(new Dictionary<string, string>());
			host.Run(2);
			Assert.Equal(2, AppMaster.Config.taleListPage);
			Assert.Equal(1, host.Asked("action=notification_click&"));

			host.Command("tap HouseButton");
			host.Run(4);
			Assert.Equal("characterHouse", Application.loadedLevelName);
			// From the character house, a new_tale push loads the main menu on page 1 and reports
			// a second click.
			host.Command("push new_tale");
			host.Run(4);
			Assert.Equal("mainMenu", Application.loadedLevelName);
			Assert.Equal(1, AppMaster.Config.taleListPage);
			Assert.Equal(2, host.Asked("action=notification_click&"));
		}
	}
}
