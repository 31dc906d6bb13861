/*
 * Plays tales through a running game host and checks slides, subtitles, controls, asset pack
 * loading and the progress reports sent to the server. The player's private members are reached by
 * reflection: AssetBundles through Packs, WaitingForBundleId directly, and BundleDownloadOrder
 * with PushBundleIdForward through Push. The tale advances on wall-clock time, so Live runs frames
 * while real seconds pass, whereas Jump and host.Run move only a little. Progress is recovered
 * afterwards by parsing the host server's request log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

public class TalePlayerTests
{
	/// <summary>
	/// GetField and GetMethod return null on a misspelt name, so a renamed private member makes
	/// these tests throw.
	/// </summary>
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

	[Fact]
	public void TheSingleTalePlaysItsSlidesWithSubtitlesReportsItsProgressAndEndsOnTheMainMenu()
	{
		using (Host host = Play.Start())
		{
			host.Command("tap SingleTalePlay");
			host.Run(4);
			Controller_talePlayer player = Player();
			// Only the sound bundle is expected once the single tale has loaded, with no pack
			// requested.
			Assert.Equal(1, host.Asked("_tale_2_62_sound.Bundle"));
			Assert.Equal(0, host.Asked("_tale_2_62_pack"));
			host.Command("tap PlayButton");
			Assert.False(AppMaster.TaleSound.GetComponent<AudioSource>().isPlaying);
			Assert.NotNull(Play.Find("tale62_1"));
			Assert.Equal("High in the sky, one little star slipped away.", Text("TaleText"));
			Assert.True(player.TaleControlsVisible);
			Assert.Equal(1, PlayerPrefs.GetInt("TutorialPlayback"));
			// Six seconds without input are expected to hide the controls again.
			host.Run(6);
			Assert.False(player.TaleControlsVisible);
			host.Command("tap container");
			Assert.True(player.TaleControlsVisible);

			host.Command("tap SubsButton");
			Assert.Null(Play.Find("TaleText"));
			Assert.Equal("Subtitles off", Text("SubtitlesTTTitle"));
			host.Tap("PlayButton"); // hides the tooltip, and it is shown again at once
			host.Command("tap SubsButton");
			Assert.Equal("Subtitles on", Text("SubtitlesTTTitle"));
			host.Command("tap SoundButton");
			Assert.Equal(0, AppMaster.TaleSound.GetComponent<AudioSource>().volume);

			// The count is read before the tale ends so that exactly one increment can be
			// asserted.
			int played = AppMaster.Config.TimesTalesPlayedTo90Percent;
			host.Command("tap NextSlideButton");
			Assert.True(AppMaster.TaleSound.GetComponent<AudioSource>().isPlaying);
			Assert.Equal("It fell softly into a field of tall grass.", Text("TaleText"));
			Assert.Null(Play.Find("tale62_1"));
			Jump(host, "NextSlideButton", 2);
			Assert.Equal("And the star jumped home to shine again.", Text("TaleText"));
			// The bounds are about 0.871 and 0.986, near the end but not at it.
			Assert.InRange(player.slider.GetComponent<Slider>().value, 6.1f / 7, 6.9f / 7);
			// Real seconds let the last slide finish, and the three extra seconds cover the scene
			// change.
			Live(host, 1.5);
			host.Run(3);
			Assert.Equal("mainMenu", Application.loadedLevelName);
			// Only reports at or above 90 are compared, expected once each and in order.
			Assert.Equal(new[] { 90, 100 }, Progress(host).Where(p => p >= 90));
			Assert.Equal(played + 1, AppMaster.Config.TimesTalesPlayedTo90Percent);
			// The finish time must fall within the last five seconds of Unix time.
			Assert.InRange(PlayerPrefs.GetInt("LastTaleFinishedAt"), FTUtilites.unixTimestamp() - 5, FTUtilites.unixTimestamp());
		}
	}

	[Fact]
	public void JumpsStopAtTheFirstAndLastSlideEachTenthReachedIsReportedOnceAndTheEndOpensTheCharacterHouse()
	{
		using (Host host = PlayTale63(true))
		{
			Assert.Equal("Three friends made three kites.", Text("TaleText"));
			int played = AppMaster.Config.TimesTalesPlayedTo90Percent;
			// Going back on the first slide is expected to stay there, with the slider between
			// 0.005 and 0.075.
			Jump(host, "PrevSlideButton", 1);
			Assert.InRange(Player().slider.GetComponent<Slider>().value, 0.1f / 20, 1.5f / 20);
			Assert.Equal("Three friends made three kites.", Text("TaleText"));
			// Ten swipes reach the last slide, with the slider between 0.905 and 0.975.
			Jump(host, "NextSlideButton", 10);
			Assert.InRange(Player().slider.GetComponent<Slider>().value, 18.1f / 20, 19.5f / 20);
			Assert.Equal("Together is the best way to fly.", Text("TaleText"));
			host.Run(0.6f);
			Assert.NotNull(Play.Find("tale63_9"));
			Jump(host, "PrevSlideButton", 8);
			Assert.Equal("Three friends made three kites.", Text("TaleText"));
			Jump(host, "NextSlideButton", 8);
			// Swiping back eight slides and forward again is expected to add no repeated report.
			Assert.Equal(new[] { 10, 20, 30, 40, 50, 60, 70, 90 }, Progress(host));
			Assert.Equal(played + 1, AppMaster.Config.TimesTalesPlayedTo90Percent);
			// In main-app mode the finished tale is expected to open characterHouse, not the main
			// menu.
			Live(host, 2.2);
			host.Run(3);
			Assert.Equal(100, Progress(host).Last());
			Assert.Equal("characterHouse", Application.loadedLevelName);
		}
	}

	[Fact]
	public void UnloadingTheFirstPartOfThePacksDropsTheFirstHalfAndTheTaleWaitsForItsPack()
	{
		using (Host host = PlayTale63(false))
		{
			Controller_talePlayer player = Player();
			// Keys 0 to 3 are expected once the three packs have loaded.
			Assert.Equal(new[] { 0, 1, 2, 3 }, Packs(player).OrderBy(k => k));
			player.StopAllDownloadsAndUnloadFirstPartOfTheBundles();
			// Packs 1 and 2 are expected to be dropped, while 0 and 3 stay.
			Assert.Equal(new[] { 0, 3 }, Packs(player).OrderBy(k => k));
			host.Run(0.2f);
			Assert.True(player.Preloader.activeSelf);
			Assert.False(AppMaster.TaleSound.GetComponent<AudioSource>().isPlaying);
			Assert.Equal(1, typeof(Controller_talePlayer).GetField("WaitingForBundleId", Private).GetValue(player));
			// Calling it again with the same packs already gone is expected to change nothing.
			player.StopAllDownloadsAndUnloadFirstPartOfTheBundles();
			Assert.Equal(new[] { 0, 3 }, Packs(player).OrderBy(k => k));

			host.Command("tap BackButton");
			host.Run(2);
			// In single-tale mode, back is expected to return to singleTale.
			Assert.Equal("singleTale", Application.loadedLevelName);
		}
	}

	[Fact]
	public void PushBundleIdForwardPutsTheWantedPackRightAfterTheOneDownloading()
	{
		Host.ResetStatics();
		// A bare player gets a hidden Preloader because PushBundleIdForward is expected to show
		// it.
		Controller_talePlayer player = new GameObject("Script Controller").AddComponent<Controller_talePlayer>();
		player.Preloader = new GameObject("Preloader");
		player.Preloader.SetActive(false);
		// From [2,3,4,5] with 4 wanted, the first entry is kept as the one downloading and 4 moves
		// in right behind it.
		Assert.Equal(new[] { 2, 4, 3, 5 }, Push(player, new[] { 2, 3, 4, 5 }, 4));
		Assert.True(player.Preloader.activeSelf);
		Assert.Equal(4, typeof(Controller_talePlayer).GetField("WaitingForBundleId", Private).GetValue(player));
		// A wanted pack already at the front leaves the order as it is.
		Assert.Equal(new[] { 4, 3, 5 }, Push(player, new[] { 4, 3, 5 }, 4));
		// A pack absent from the list is still inserted second, as 6 is here.
		Assert.Equal(new[] { 2, 6, 3 }, Push(player, new[] { 2, 3 }, 6));
		Assert.Empty(Push(player, new int[0], 4));
	}

	/// <summary>
	/// Starts on the single-tale landing and opens tale 63 (three packs) the way the game does, as
	/// the main app (once the single tale is over) or still in the single-tale mode.
	/// </summary>
	static Host PlayTale63(bool mainApp)
	{
		Host host = Play.Start();
		// Single-tale mode decides which scene opens when the tale ends.
		AppMaster.Config.is_single_tale = !mainApp;
		AppMaster.Config.tale_to_play = 63;
		AppMaster.LevelToLoad = "talePlayer";
		// Closing the curtain with LevelToLoad set is expected to bring up talePlayer.
		GameObject.Find("SceneLoader").GetComponent<SceneLoader>().closeCurtain();
		host.Run(4);
		Assert.Equal("talePlayer", Application.loadedLevelName);
		List<string> packs = host.Server.Requests.Where(r => r.Contains("_tale_2_63_pack")).ToList();
		// The pattern reads a single digit after "pack", and the three packs are expected to be
		// requested in order.
		Assert.Equal(new[] { 1, 2, 3 }, packs.Select(r => int.Parse(Regex.Match(r, @"pack(\d)").Groups[1].Value)));
		return host;
	}

	static Controller_talePlayer Player()
	{
		return GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_talePlayer>();
	}


	/// <summary>Taps a swipe button several times, a few frames apart, so little of the tale's time passes.</summary>
	static void Jump(Host host, string button, int times)
	{
		for (int i = 0; i < times; i++)
		{
			host.Tap(button);
			// A tenth of a second between taps keeps the tale's own time from moving far.
			host.Run(0.1f);
		}
	}

	/// <summary>The tale's clock is the real one: frames run while real time passes.</summary>
	static void Live(Host host, double seconds)
	{
		// Each pass runs one host frame and sleeps 20 ms until the wall-clock deadline passes.
		for (DateTime until = DateTime.Now.AddSeconds(seconds); DateTime.Now < until; Thread.Sleep(20)) host.Run(Host.Frame);
	}

	static IEnumerable<int> Progress(Host host)
	{
		// Only action=tale requests that carry a progress value count, and the greedy .* allows
		// other parameters in between.
		return host.Server.Requests.Select(r => Regex.Match(r, @"action=tale&.*progress=(\d+)")).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value));
	}

	static IEnumerable<int> Packs(Controller_talePlayer player)
	{
		// The field is read as a non-generic IDictionary, so its value type doesn't matter; only
		// the int keys are returned.
		return ((IDictionary)typeof(Controller_talePlayer).GetField("AssetBundles", Private).GetValue(player)).Keys.Cast<int>();
	}

	static List<int> Push(Controller_talePlayer player, int[] order, int id)
	{
		FieldInfo field = typeof(Controller_talePlayer).GetField("BundleDownloadOrder", Private);
		// A fresh list is set so that the caller's array is never changed by the call.
		field.SetValue(player, new List<int>(order));
		typeof(Controller_talePlayer).GetMethod("PushBundleIdForward", Private).Invoke(player, new object[] { id });
		// The field is read again after the call, so a list the method replaced is the one
		// returned.
		return (List<int>)field.GetValue(player);
	}
}
