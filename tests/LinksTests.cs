using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;
using static Play;

public class LinksTests
{
	[Fact]
	public void SocialStorePlusOneKidozAndCustomFeedbackLinksReachTheirAddresses()
	{
		using (Host host = Play.Start(MenuPrefs(), 0))
		{
			// No feedback button and no carousel: the custom feedback button shows.
			string init = host.Server.ReadData("init.json").Replace("\"show_feedback_button\": true", "\"show_feedback_button\": false");
			host.Server.SetAnswer("init", Regex.Replace(init, "\"carousel_data\": \\[[\\s\\S]*?\n\t\\]", "\"carousel_data\": []"));
			host.Run(12);
			Config config = AppMaster.Config;
			Assert.Equal("Tell us more", Text("FeedbackButtonText"));
			host.Command("tap FeedbackButton");
			Assert.Equal("http://www.storytime.example/survey", Application.OpenedURLs.Last());
			Assert.Null(Play.Find("ParentsMenu"));

			// At most one social click a second; Facebook and Twitter, not installed, open their pages.
			host.Tap("SocialFb");
			host.Tap("SocialFb");
			Assert.Equal(config.SocialLinkFb, Application.OpenedURLs.Last());
			Assert.Equal(2, Application.OpenedURLs.Count);
			Assert.Contains(host.Log, line => line.EndsWith(".getInstalledPackages"));
			foreach (string social in new[] { "SocialTw", "SocialGp" })
			{
				Thread.Sleep(1000);
				host.Tap(social);
			}
			host.Run(1);
			Assert.Equal(3, host.Asked("action=user_social_click&"));
			Assert.All(new[] { "Facebook", "Twitter", "PlusOne" }, b => Assert.Equal(1, host.Asked("button=" + b)));
			AppMaster.Instance.OpenYt();
			AppMaster.Instance.navigateToAppStore();
			AppMaster.Instance.navigateToAppStore(true);
			Assert.Equal(new[] { config.SocialLinkFb, config.SocialLinkTw, config.SocialLinkGp, config.SocialLinkYt, config.AppLinkReview, config.AppLinkMain }, Application.OpenedURLs.Skip(1));

			// The plus-one button on Android: added with the menu, reinitialised when the app comes back.
			Assert.Equal("Like us", Text("PlusOneText"));
			Assert.Contains("[AndroidJava] com.evnefen.unity.plugin.plusone.PlusOneHandler.createPlusOneButton", host.Log);
			AppMaster.Instance.OnApplicationPause(false);
			Assert.Contains("[AndroidJava] com.evnefen.unity.plugin.plusone.PlusOneHandler.reinitializePlusOneButton", host.Log);

			// The Kidoz feed: the music stops while it is open and comes back when it closes.
			AudioSource music = AppMaster.BackgroundSound.GetComponent<AudioSource>();
			Assert.True(music.isPlaying);
			host.Command("tap TaleButtonKidoz(Clone)");
			host.Run(3);
			Assert.False(music.isPlaying);
			KidozSDK.Kidoz.CloseFeedView();
			host.Run(1);
			Assert.True(music.isPlaying);
		}
	}
}
