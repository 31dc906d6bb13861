/*
 * Checks three app-wide behaviours in a running host: how download progress adds up on the loading
 * bar, where Config.Text takes its strings before and after the texts load, and how a popup slides
 * in and out. Time is advanced in fractions of a second, so states in the middle of an animation,
 * such as a half-moved popup, can be observed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The loading bar's shares, Config.Text, and a popup sliding in and out (AppMaster.ShowPopup/ClosePopup).</summary>
public class ConfigAndPopupTests
{
	[Fact]
	public void TheAppBundleAndTheSingleTaleTitleDownloadsFillTheirSharesOfTheLoadingBar()
	{
		using (Host host = Play.Start(null, 0))
		{
			host.Run(0.1f);
			Config config = AppMaster.Config;
			Controller_singleTale tale = GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_singleTale>();
			float tales = config.TalesLoadedTotalPercent, app = config.AppBundleDownloadPercent;
			// After 0.1 s the bar already holds 80 % of the tales' share. Half of the single
			// tale's title download then adds a tenth of that share, and half of the app bundle
			// adds half of its own share.
			Assert.Equal(0.8f * tales, config.loader.percentLoaded);
			config.OnDownloadUpdate(0.5f);
			tale.OnDownloadUpdate(0.5f);
			Assert.Equal(0.8f * tales + 0.1f * tales + 0.5f * app, config.loader.percentLoaded, 3);
			config.OnDownloadUpdate(1);
			tale.OnDownloadUpdate(1);
			Assert.Equal(tales + app, config.loader.percentLoaded, 3);
			host.Run(1);
			// Once both downloads are done and one more second has run, the bar shows the full
			// 100.
			Assert.Equal(100, config.loader.percentLoaded);
		}
	}

	[Fact]
	public void BeforeTheTextsLoadErrorTextsComeFromCookiesOrDefaultsAfterwardsFromTheBundleWithParameters()
	{
		string prefs = Play.NewPrefs();
		using (Host host = Play.Start(prefs, 0))
		{
			Config config = AppMaster.Config;
			// Before the texts load, a known key falls back to DefaultTexts and a key with no
			// default gives the empty string.
			Assert.Equal(config.DefaultTexts["error_popup_subtitle"], config.Text("error_popup_subtitle"));
			Assert.Equal(string.Empty, config.Text("rating_popup_text_1"));
			host.Run(12);
			Assert.Equal("Please close this window and try again.", FTUtilites.getCookieString("text_error_popup_subtitle"));
			Assert.Equal("Do you like Tale Time?", config.Text("rating_popup_title"));
			// The list's items fill the text's placeholders in order.
			Assert.Equal("Swipe from top to left with 2 fingers", config.Text("parents_popup_swipe_instructions", new List<string> { "top", "left", "2" }));
			Assert.Equal(string.Empty, config.Text("no_such_text"));
		}
		// A second start on the same prefs reads the cookie saved by the first run, before any
		// texts load.
		using (Host host = Play.Start(prefs, 0))
		{
			Assert.Equal("Please close this window and try again.", AppMaster.Config.Text("error_popup_subtitle"));
		}
	}

	[Fact]
	public void APopupSlidesInOverTheSceneAndItsCloseCallbackRunsOnceAfterItSlidesOut()
	{
		using (Host host = Play.Start())
		{
			int closed = 0;
			AppMaster.PopupCloseCallback = () => closed++;
			GameObject shield = GameObject.Find("SceneLoader").GetComponent<SceneLoader>().PopupShield;
			GraphicRaycaster curtain = GameObject.FindGameObjectWithTag("CurtainCanvas").GetComponent<GraphicRaycaster>();
			AppMaster.Instance.ShowPopup("RatingPopup");
			// A second ShowPopup while one is showing is ignored, so only RatingPopup ends up
			// under the shield.
			AppMaster.Instance.ShowPopup("ErrorPopup");
			RectTransform popup = shield.transform.GetChild(0).GetComponent<RectTransform>();
			Assert.Equal(1, shield.transform.childCount);
			Assert.Equal("RatingPopup", popup.name);
			host.Run(0.2f);
			// Partway through, the popup lies between its start and its resting height and the
			// curtain's raycaster is off. The raycaster comes back on once the popup rests at 0.
			Assert.InRange(popup.anchoredPosition.y, 1, 1499);
			Assert.False(curtain.enabled);
			host.Run(0.3f);
			Assert.Equal(0, popup.anchoredPosition.y);
			Assert.True(curtain.enabled);

			AppMaster.Instance.ClosePopup();
			host.Run(0.2f);
			Assert.InRange(popup.anchoredPosition.y, 1, 1499);
			// The close callback waits for the slide-out to end. After that the popup object is
			// destroyed and the shield is hidden.
			Assert.Equal(0, closed);
			host.Run(0.3f);
			Assert.Equal(1, closed);
			Assert.True(popup == null);
			Assert.False(shield.activeSelf);
			AppMaster.Instance.ShowPopup("RatingPopup");
			host.Run(0.5f);
			AppMaster.Instance.ClosePopup();
			host.Run(0.5f);
			// The callback runs only once: closing a later popup does not call it again.
			Assert.Equal(1, closed);
		}
	}
}
