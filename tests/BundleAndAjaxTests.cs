/*
 * Drives FTBundle.Download and FTAjax.Get inside a running host, then counts server requests,
 * callback hits and cookie contents. Each test starts the app with Play.Start, makes its calls and
 * advances simulated time with host.Run before asserting, so the assertions only see work that
 * finished within that time. Download wraps one call in an Attempt whose counters the callbacks
 * increment, and Kept reads the missed_requests cookie back as a dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>FTBundle's retries and cache, FTAjax's missed requests, through the game's objects.</summary>
public class BundleAndAjaxTests
{
	/// <summary>
	/// Counts how often each callback that Download registers has fired. Bundle holds what the
	/// success callback receives and stays null until a download succeeds.
	/// </summary>
	class Attempt { public int Starts, Errors, Cached; public AssetBundle Bundle; }

	static Attempt Download(string url, int version)
	{
		Attempt a = new Attempt();
		// The dictionary keys name the callbacks FTBundle fires. Each lambda only increments its
		// own counter, so starts, errors and cache hits are counted separately.
		AppMaster.FTBundle.Download(url, version, "DownloadAppBundle", b => a.Bundle = b, new Dictionary<string, Action>
		{
			{ "Start", () => a.Starts++ }, { "OnError", () => a.Errors++ }, { "BundleIsCached", () => a.Cached++ },
		});
		return a;
	}

	[Fact]
	public void AFailedDownloadIsTriedAgainFiveTimesThenTheErrorPopupShows()
	{
		using (Host host = Play.Start())
		{
			Attempt a = Download(host.Server.Url + "appAssets/bundles/missing.Bundle", 1);
			host.Run(10);
			// Six requests means the first try plus five retries. Each try fires Start again, but
			// OnError fires only once, after the last failure.
			Assert.Equal(6, host.Asked("missing.Bundle"));
			Assert.Equal(6, a.Starts);
			Assert.Equal(1, a.Errors);
			Assert.Null(a.Bundle);
			Assert.Equal("ErrorPopup", AppMaster.CurrentlyOpenPopupName);
			Assert.True(AppMaster.ErrorPopup);
			Assert.Equal("DownloadAppBundle", AppMaster.ErrorPopupAction);
		}
	}

	[Fact]
	public void OfflineAVersionDownloadedBeforeLoadsFromTheCacheAndAnotherFailsAtOnce()
	{
		using (Host host = Play.Start())
		{
			string url = host.Server.Url + "appAssets/bundles/rc501_web_title_2_63.Bundle";
			// Version 7 must be absent at first, so the later cache hit can only come from the
			// online download.
			Assert.False(Caching.IsVersionCached(url, 7));
			Attempt online = Download(url, 7);
			host.Run(1);
			Assert.NotNull(online.Bundle);
			Assert.True(Caching.IsVersionCached(url, 7));

			// Running 6 seconds with the network off gives the app time to enter OfflineMode
			// before the next downloads start.
			host.Command("net off");
			host.Run(6);
			Assert.True(AppMaster.OfflineMode);
			Attempt cached = Download(url, 7);
			host.Run(1);
			Assert.Equal(1, cached.Cached);
			Assert.NotNull(cached.Bundle.LoadAsset("tale_title_63", typeof(AudioClip)));

			// Version 8 was never cached, so offline it fails on its first start with no retries.
			// ErrorPopup opens, but the ErrorPopup flag stays false, unlike after the online
			// failure.
			Attempt other = Download(url, 8);
			host.Run(3);
			Assert.Equal(0, other.Cached);
			Assert.Equal(1, other.Starts);
			Assert.Equal(1, other.Errors);
			Assert.Equal("ErrorPopup", AppMaster.CurrentlyOpenPopupName);
			Assert.False(AppMaster.ErrorPopup);
		}
	}

	[Fact]
	public void TwoDownloadsOfTheSameUrlAtOnceBothGetTheBundle()
	{
		using (Host host = Play.Start())
		{
			string url = host.Server.Url + "appAssets/bundles/rc501_web_title_2_63.Bundle";
			// Log lines from before this count are skipped, so only exceptions raised by the two
			// simultaneous downloads can fail the check.
			int logged = host.Log.Count;
			Attempt first = Download(url, 9);
			Attempt second = Download(url, 9);
			host.Run(2);
			Assert.NotNull(first.Bundle);
			Assert.NotNull(second.Bundle);
			Assert.DoesNotContain(host.Log.Skip(logged), line => line.StartsWith("Exception"));
		}
	}

	[Fact]
	public void AnUnparsableAnswerRunsOnlyTheErrorCallbackAndIsNotSavedAsTheTale()
	{
		using (Host host = Play.Start())
		{
			host.Server.SetAnswer("tale", "<html>Bad gateway</html>");
			int completed = 0, errors = 0, logged = host.Log.Count;
			// With an HTML body that does not parse, only the error lambda runs and the completion
			// lambda does not.
			AppMaster.FTAjax.Get(data => completed++, new Hashtable { { "id", "63" } }, "tale", false, () => errors++);
			host.Run(1);
			Assert.Equal(1, errors);
			Assert.Equal(0, completed);
			// An empty cookie string shows that the bad body was not stored as tale 63's raw
			// response.
			Assert.Equal(string.Empty, FTUtilites.getCookieString("tale_raw_responce_data_63"));
			Assert.DoesNotContain(host.Log.Skip(logged), line => line.StartsWith("Exception"));
		}
	}

	[Fact]
	public void RequestsMissedOfflineAreKeptWithoutTheBackendUrlAndSentAgainUntilTheyGetThrough()
	{
		using (Host host = Play.Start())
		{
			host.Command("net off");
			host.Run(6);
			Assert.True(AppMaster.OfflineMode);
			AppMaster.FTAjax.Get(null, new Hashtable { { "id", "62" }, { "progress", "50" } }, "tale");
			AppMaster.FTAjax.Get(null, new Hashtable { { "id", "999" } }, "tale");
			host.Run(6);

			Dictionary<string, string> kept = Kept();
			Assert.Equal(2, kept.Count);
			// Each key is two digit groups joined by an underscore. Each stored URL starts at the
			// action query with an empty key, not at the backend address.
			Assert.All(kept.Keys, key => Assert.Matches(@"^\d+_\d+$", key));
			List<string> urls = kept.Values.ToList();
			Assert.All(urls, url => Assert.StartsWith("?action=tale&key=&instance=", url));
			string progress = urls.Single(url => url.Contains("&progress=50"));
			string missing = urls.Single(url => url.Contains("&id=999"));

			host.Command("net on");
			host.Run(8);
			// After reconnecting, the progress request is sent exactly once and then leaves the
			// cookie. The id 999 request is sent at least twice within the eight seconds.
			Assert.Equal(1, host.Asked("/" + progress));
			Assert.True(host.Asked("/" + missing) >= 2);
			Assert.DoesNotContain(progress, Kept().Values);
		}
	}

	/// <summary>The missed_requests cookie: key -> url.</summary>
	static Dictionary<string, string> Kept()
	{
		// Parses the cookie as JSON and copies each key's string value into a new dictionary.
		JSONNode node = JSON.Parse(FTUtilites.getCookieString("missed_requests"));
		Dictionary<string, string> kept = new Dictionary<string, string>();
		foreach (string key in node.Keys) kept[key] = node[key].Value;
		return kept;
	}
}
