/*
 * Checks the main menu scene: pages of tale buttons, previewing and playing a tale, locks by VIP
 * type, paging around the Kidoz tile, the back key, the parrot and the loading bar. List is the
 * object tagged TalesList, whose children are the pages. Tales and Ids read one page's tale
 * buttons in order, leaving out the Kidoz tile. Most tests start from MenuPrefs, so the single
 * tale counts as played, and edit the init answer before running. One test instead builds a bare
 * Config and calls AppMaster.CheckTaleIsLocked directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class MainMenuTests
{
	static Transform List { get { return GameObject.FindGameObjectWithTag("TalesList").transform; } }

	static List<TaleButtonBehaviour> Tales(Transform page)
	{
		// Any child without KidozButtonBehaviour is read as a tale button. A child that also lacks
		// TaleButtonBehaviour would put null into the list.
		return page.Cast<Transform>().Where(t => t.GetComponent<KidozButtonBehaviour>() == null).Select(t => t.GetComponent<TaleButtonBehaviour>()).ToList();
	}

	static int[] Ids(Transform page) { return Tales(page).Select(b => b.taleId).ToArray(); }

	[Fact]
	public void ATaleWhoseTitleFailedToLoadStillPreviewsAndPlays()
	{
		using (Host host = Play.Start(MenuPrefs(), 0))
		{
			// Without tale 63's title bundle, startup ends on an error popup. 25 seconds leaves
			// time for the download's retries.
			host.Server.DataDir = DataWithout(host, "_title_2_63.Bundle");
			host.Run(25);
			Assert.Equal("mainMenu", Application.loadedLevelName);
			Assert.Equal("ErrorPopup", AppMaster.CurrentlyOpenPopupName);
			host.Command("back");
			// All six slots on the first page still count as loaded, even though one title failed.
			Assert.Equal(6, AppMaster.talesLoaded);

			// The first tap previews it without the title line, the second plays it.
			Assert.Equal(string.Empty, AppMaster.CurrentlyOpenPopupName);
			// The first click scales tale 63 up and greys out the others; the second click starts
			// it.
			Tale(63).GetComponent<Button>().onClick.Invoke();
			Assert.True(Tale(63).GetComponent<Animator>().HasTrigger("ScaleUp"));
			Assert.True(Tale(64).GetComponent<Animator>().HasTrigger("Desaturate"));
			Tale(63).GetComponent<Button>().onClick.Invoke();
			host.Run(8);
			Assert.Equal("talePlayer", Application.loadedLevelName);
			Assert.Equal(63, AppMaster.Config.tale_to_play);
		}
	}

	[Fact]
	public void TheMenuListsPagesOfTalesScrollsPreviewsAndPlaysATaleAndLocksTalesByVipType()
	{
		string prefs = MenuPrefs();
		using (Host host = Play.Start(prefs, 0))
		{
			// These edits select VIP type 2 with no free sessions and three units of currency, so
			// locks apply on the first menu visit.
			host.Server.SetAnswer("init", host.Server.ReadData("init.json").Replace("\"type\": 1", "\"type\": 2").Replace("\"free_sessions\": 3", "\"free_sessions\": 0").Replace("\"user_currency_left\": 0", "\"user_currency_left\": 3"));
			host.Run(12);
			Assert.Equal("mainMenu", Application.loadedLevelName);
			Assert.True(AppMaster.BackgroundSound.GetComponent<AudioSource>().isPlaying);
			Assert.Equal("loadedForFirstTimeIntro_1", Said);
			Assert.Equal(1, host.Asked("action=randomized_tale_list"));
			// The randomized list request sends every tale; index 6, the seventh entry, is 67.
			Assert.Equal(1, host.Asked("tales_list[6]=67"));
			Assert.Equal("Parents", Play.Find("ParentsButton").GetComponent<Text>().text);
			// The first page holds five tales plus the Kidoz tile, so the sixth tale's title, 67,
			// is not fetched yet.
			Assert.Equal(new[] { 63, 64, 65, 62, 66 }, Ids(List.GetChild(0)));
			Assert.NotNull(List.GetChild(0).GetComponentInChildren<KidozButtonBehaviour>());
			Assert.All(Tales(List.GetChild(0)), b => Assert.NotNull(b.transform.Find("TaleImage").GetComponent<Image>().sprite));
			Assert.Equal(0, host.Asked("_title_2_67"));
			Assert.True(GameObject.FindGameObjectWithTag("TalesListPaging").transform.GetChild(0).GetComponent<Animator>().HasTrigger("Activate"));
			// Type 2 after the free sessions: the first tale, the single tale and the free_tales order (1, 4) stay open.
			Assert.Equal(new[] { 64, 65, 66 }, Tales(List.GetChild(0)).Where(b => b.Lock.activeSelf).Select(b => b.taleId));
			Assert.Equal("3", Play.Find("CurrencyCount").GetComponent<Text>().text);
			host.Command("tap CurrencyButton");
			Assert.NotEqual(string.Empty, Play.Find("CurrencyTooltipText").GetComponent<Text>().text);

			host.Command("tap RightButton");
			// The page number in PlayerPrefs starts at 1. Moving right loads page two's titles,
			// for example tale 72's.
			Assert.Equal(2, PlayerPrefs.GetInt("taleListPage"));
			Assert.Equal(1, host.Asked("_title_2_72"));
			Assert.All(Tales(List.GetChild(1)), b => Assert.True(b.gameObject.activeSelf && b.imageIsSet));
			// A drag to the right, past the threshold, swipes back a page.
			TalesListBehaviour swipe = List.GetComponent<TalesListBehaviour>();
			// Setting Input.mousePosition between two OnDrag calls fakes a 40-unit drag to the
			// right, past the swipe threshold.
			Input.mousePosition = Vector3.zero;
			swipe.OnDrag();
			Input.mousePosition = new Vector3(40, 0, 0);
			swipe.OnDrag();
			host.Run(1);
			Assert.Equal(1, PlayerPrefs.GetInt("taleListPage"));

			// A first tap previews: the parrot says the title, the other tales grey until collapseDelay; a second tap plays.
			host.Command("tap TaleButton(Clone)");
			Assert.Equal("tale_title_63", Said);
			Assert.True(Tale(64).GetComponent<Animator>().HasTrigger("Desaturate"));
			// After 1.5 s the greying clears. Because the preview collapsed, the next two taps
			// preview again and then play.
			host.Run(1.5f);
			Assert.False(Tale(64).GetComponent<Animator>().HasTrigger("Desaturate"));
			host.Command("tap TaleButton(Clone)");
			host.Command("tap TaleButton(Clone)");
			host.Run(3);
			Assert.Equal("talePlayer", Application.loadedLevelName);
			Assert.Equal(63, AppMaster.Config.tale_to_play);
		}
		// Type 1 with the free tales played: every tale waits on its timer until the waiting time has passed.
		MenuPrefs(prefs, "total_tale_plays", "3", "LastTaleFinishedAt", (FTUtilites.unixTimestamp() - 600).ToString());
		using (Host host = Play.Start(prefs, 15))
		{
			Assert.Equal("tapOnHouse3_1", Said);
			Assert.All(Tales(List.GetChild(0)), b => Assert.True(b.Timer.activeSelf && !b.Lock.activeSelf));
			Assert.InRange(Tale(63).Timer.GetComponent<VipTimer>().InnerCircle.GetComponent<Image>().fillAmount, 0.8f, 0.84f);
			host.Command("tap TaleButton(Clone)");
			Assert.Equal("SubscriptionPopup", AppMaster.CurrentlyOpenPopupName);
		}
	}

	[Fact]
	public void BackClosesPopupsLeavesTheHouseAndTwoPressesWithinTwoSecondsQuit()
	{
		using (Host host = Play.Start(MenuPrefs(), 0))
		{
			host.Server.SetAnswer("init", host.Server.ReadData("init.json").Replace("\"show_feedback_button\": true", "\"show_feedback_button\": false"));
			host.Run(12);
			host.Command("tap ComingSoonBtn");
			Assert.Equal("ComingSoonPopup", AppMaster.CurrentlyOpenPopupName);
			host.Command("back");
			Assert.Equal(string.Empty, AppMaster.CurrentlyOpenPopupName);
			Assert.Null(Play.Find("ComingSoonPopup"));

			// Once two seconds have passed after a back press, the next press only arms quitting
			// and Command returns true. A further press within two seconds quits and returns
			// false.
			host.Command("back");
			host.Command("wait 2");
			Assert.True(host.Command("back"));
			Assert.Equal(0, Application.QuitCount);
			Assert.False(host.Command("back"));
			Assert.Equal(1, Application.QuitCount);

			// Offline, a tale tap opens the error popup, and back closes it like any other popup.
			host.Command("net off");
			host.Command("wait 6");
			host.Command("tap TaleButton(Clone)");
			Assert.Equal("ErrorPopup", AppMaster.CurrentlyOpenPopupName);
			host.Command("back");
			Assert.Equal(string.Empty, AppMaster.CurrentlyOpenPopupName);
			Assert.Null(Play.Find("ErrorPopup"));
			host.Command("net on");
			host.Command("wait 6");

			// Back from the house returns to the menu and does not count toward quitting, as
			// QuitCount stays at 1.
			host.Command("tap HouseButton");
			host.Command("wait 5");
			Assert.Equal("characterHouse", Application.loadedLevelName);
			host.Command("back");
			host.Command("wait 5");
			Assert.Equal("mainMenu", Application.loadedLevelName);
			Assert.Equal(1, Application.QuitCount);

			// In the tale player the first back shows the controls, the second leaves.
			host.Command("tap TaleButton(Clone)");
			host.Command("tap TaleButton(Clone)");
			host.Command("wait 12");
			Controller_talePlayer player = GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_talePlayer>();
			Assert.False(player.TaleControlsVisible);
			host.Command("back");
			Assert.True(player.TaleControlsVisible);
			Assert.Equal("talePlayer", Application.loadedLevelName);
			host.Command("back");
			host.Command("wait 3");
			Assert.Equal("mainMenu", Application.loadedLevelName);
		}
	}

	[Fact]
	public void TheParrotAnswersATapSaysLinesWithTheirCallbacksOverQuieterMusicAndIdles()
	{
		using (Host host = Play.Start(MenuPrefs(), 15))
		{
			AudioSource music = AppMaster.BackgroundSound.GetComponent<AudioSource>();
			GameObject parrot = Play.Find("Parrot");
			host.Command("tap Parrot");
			Assert.True(Said == "tapCharacter_1" || parrot.transform.parent.name == "ParrotLayerTop");

			host.Run(3);
			int called = 0, ended = 0;
			// The callback list runs at the 0.5 s mark. The music is quieter while the line plays
			// and returns to BackgroundMaxVolume once the line ends, between 2.1 and 3.1 s.
			AppMaster.Parrot.PlaySound("tapOnHouse2", new List<Action> { () => called++ }, 0.5f, () => ended++);
			host.Run(0.4f);
			Assert.Equal(0, called);
			Assert.True(music.volume < AppMaster.Config.BackgroundMaxVolume);
			host.Run(0.2f);
			Assert.Equal(1, called);
			host.Run(1.5f);
			Assert.Equal(0, ended);
			host.Run(1);
			Assert.Equal(1, ended);
			Assert.Equal(AppMaster.Config.BackgroundMaxVolume, music.volume, 3);

			// Just before IdlingTimeoutSeconds the parrot is still on the bottom layer. At the
			// timeout it moves to the top layer for one idle animation, then goes back down.
			host.Run(AppMaster.Parrot.IdlingTimeoutSeconds - 2);
			Assert.Equal("ParrotLayerBottom", parrot.transform.parent.name);
			host.Run(2);
			Assert.Equal("ParrotLayerTop", parrot.transform.parent.name);
			Assert.Contains(AppMaster.ParrotCurrentAnimatorController, new[] { "disappearing", "lookArround", "wingsPicking", "scratching", "yawning", "waving" });
			host.Run(2);
			Assert.Equal("ParrotLayerBottom", parrot.transform.parent.name);
		}
	}

	[Fact]
	public void ATaleIsLockedByFreeModeVipAndTheRulesOfItsVipType()
	{
		// No host runs here: statics are reset and a bare Config is attached, so CheckTaleIsLocked
		// is tested on its own. Id 99 is not in tales_data.
		Host.ResetStatics();
		Config config = AppMaster.Config = new GameObject("AppMaster").AddComponent<Config>();
		config.tales_data = JSON.Parse("[{\"id\": 63}, {\"id\": 64}, {\"id\": 65}, {\"id\": 66}, {\"id\": 67}, {\"id\": 62}]");
		config.IapsData = JSON.Parse("{\"limits\": {\"free_sessions\": 2, \"free_tales\": 3}}");
		config.AppNonVipTalesLimit = 2;
		config.NonVipWaitingTime = 600;
		config.UserMainMenuSessions = 2;
		Func<int[]> locked = () => new[] { 63, 64, 65, 66, 67, 62, 99 }.Where(id => AppMaster.CheckTaleIsLocked(id)).ToArray();

		// Type 1 locks every id, even 99, once plays reach the limit of 2 and less than
		// NonVipWaitingTime (600 s) has passed since the last finish. A finish 300 s ago locks;
		// one 601 s ago frees.
		config.AppVipType = 1;
		config.TimesTalesPlayedTo90Percent = 1;
		config.LastTaleFinishedAt = FTUtilites.unixTimestamp() - 300;
		Assert.Empty(locked());
		config.TimesTalesPlayedTo90Percent = 2;
		Assert.Equal(new[] { 63, 64, 65, 66, 67, 62, 99 }, locked());
		config.LastTaleFinishedAt = FTUtilites.unixTimestamp() - 601;
		Assert.Empty(locked());

		// Type 2: after the free sessions, free_tales 3 frees list positions 1, 4 and 2, and the single tale.
		config.AppVipType = 2;
		Assert.Equal(new[] { 65, 67, 99 }, locked());
		config.UserPurchasedTales.Add(67);
		Assert.Equal(new[] { 65, 99 }, locked());
		// With free_tales set to 0, the first tale (63), the single tale (62) and the purchased 67
		// stay open.
		config.IapsData["limits"]["free_tales"].AsInt = 0;
		Assert.Equal(new[] { 64, 65, 66, 99 }, locked());
		// One session is below free_sessions 2, so nothing is locked.
		config.UserMainMenuSessions = 1;
		Assert.Empty(locked());

		// Type 4: locked once both the tale limit and the session limit are reached.
		config.AppVipType = 4;
		Assert.Empty(locked());
		// Type 4 locks only when sessions and plays have both reached their limits; lowering
		// either one frees all seven ids.
		config.UserMainMenuSessions = 2;
		Assert.Equal(7, locked().Length);
		config.TimesTalesPlayedTo90Percent = 1;
		Assert.Empty(locked());
		config.TimesTalesPlayedTo90Percent = 2;

		// IsVip, FreeMode and missing IapsData each free every id, whatever the VIP type.
		config.IsVip = true;
		Assert.Empty(locked());
		config.IsVip = false;
		config.FreeMode = true;
		Assert.Empty(locked());
		config.FreeMode = false;
		config.IapsData = null;
		Assert.Empty(locked());
	}

	[Fact]
	public void TheKidozTileTakesASlotOnTheActivePageAndScrollingPastEitherEndWrapsAround()
	{
		// Starting on page 2 puts the Kidoz tile there, so page one shows six tales and page two
		// five.
		using (Host host = Play.Start(MenuPrefs(null, "taleListPage", "2")))
		{
			Transform first = List.GetChild(0);
			Assert.Equal(new[] { 63, 64, 65, 62, 66, 67 }, Ids(first));
			Assert.Equal(new[] { 68, 69, 70, 71, 72 }, Ids(List.GetChild(1)));
			Assert.NotNull(List.GetChild(1).GetComponentInChildren<KidozButtonBehaviour>());
			Assert.Equal(0, host.Asked("_title_2_63"));

			host.Command("tap RightButton");
			Assert.Equal(1, PlayerPrefs.GetInt("taleListPage"));
			Assert.Equal(1, host.Asked("_title_2_63"));
			// Right from the last page wraps to page 1 without reordering the children, and the
			// list moves to x 493.5. Left from page 1 wraps to page 2 at -493.5.
			Assert.Equal(first, List.GetChild(0));
			Assert.Equal(493.5f, List.localPosition.x);

			host.Command("tap LeftButton");
			Assert.Equal(2, PlayerPrefs.GetInt("taleListPage"));
			Assert.Equal(first, List.GetChild(0));
			Assert.Equal(-493.5f, List.localPosition.x);
			Assert.True(GameObject.FindGameObjectWithTag("TalesListPaging").transform.GetChild(1).GetComponent<Animator>().HasTrigger("Activate"));
		}
	}

	[Fact]
	public void EachTaleLoadedOfTheFirstPageAddsAnEqualShareToTheLoadingBar()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			SceneLoader loader = AppMaster.Config.loader;
			// Clearing the caches and rebuilding the buttons makes every tale load again, starting
			// from a bar at 50.
			loader.percentLoaded = 50;
			AppMaster.Config.talesThumbs.Clear();
			AppMaster.Config.taleTitleSounds.Clear();
			AppMaster.Config.talesLipsync.Clear();
			MainMenu.generateTalesButtons();
			host.Run(2);
			// Five tales and the Kidoz tile: 15 % / 6 each.
			Assert.Equal(6, AppMaster.talesLoaded);
			Assert.Equal(50 + AppMaster.Config.TalesLoadedTotalPercent, loader.percentLoaded, 3);
			host.Command("tap RightButton");
			// Page two's six loads raise talesLoaded to 12 but add nothing to the bar, so only the
			// first page fills the tales' share.
			Assert.Equal(12, AppMaster.talesLoaded);
			Assert.Equal(50 + AppMaster.Config.TalesLoadedTotalPercent, loader.percentLoaded, 3);
		}
	}

	[Fact]
	public void ThreeBackPressesWhileTheTalePlayerLoadsLeaveItAndTwoDoNot()
	{
		using (Host host = Play.Start(MenuPrefs()))
		{
			host.Command("tap TaleButton(Clone)");
			host.Command("tap TaleButton(Clone)");
			// Steps one frame at a time, at most 100 times, until the tale player scene is loaded.
			for (int i = 0; i < 100 && Application.loadedLevelName != "talePlayer"; i++) host.Run(Host.Frame);
			for (int i = 0; i < 2; i++)
			{
				Input.PressKey(KeyCode.Escape);
				host.Run(Host.Frame);
			}
			// After two Escape presses LevelToLoad is still the tale player. The third press
			// switches it to the main menu, which loads within a second.
			Assert.Equal("talePlayer", AppMaster.LevelToLoad);
			Input.PressKey(KeyCode.Escape);
			host.Run(Host.Frame);
			Assert.Equal("mainMenu", AppMaster.LevelToLoad);
			host.Run(1);
			Assert.Equal("mainMenu", Application.loadedLevelName);
		}
	}
}
