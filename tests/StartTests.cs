/*
 * Checks startup. Init and the app bundle are each requested once, and the loader finishes at 100
 * percent with a protip. An init answer without languages still reaches the menu with its texts. A
 * new user lands on the single tale, and tales are tapped by their titles.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TheAppInitsFromTheServerLoadsItsBundleAndOpensTheCurtain()
	{
		using (Host host = Play.Start())
		{
			Assert.Equal(1, host.Asked("action=init"));
			Assert.Equal(1, host.Asked("_app_2_2048_final.Bundle"));
			SceneLoader loader = GameObject.Find("SceneLoader").GetComponent<SceneLoader>();
			Assert.Equal(100, loader.percentLoaded);
			Assert.False(loader.background.activeSelf);
			Assert.NotEqual(string.Empty, loader.ProtipsTextContainer.GetComponent<UnityEngine.UI.Text>().text);
		}
	}

	[Fact]
	public void WithNoEditionsInTheInitAnswerTheAppStillLoadsItsTextsAndOpensTheMenu()
	{
		using (Host host = Play.Start(Play.MenuPrefs(), 0))
		{
			// Renaming the languages key removes the editions from the init answer.
			host.Server.SetAnswer("init", host.Server.ReadData("init.json").Replace("\"languages\"", "\"no_languages\""));
			host.Run(12);
			Assert.Equal("mainMenu", Application.loadedLevelName);
			Assert.Equal(100, GameObject.Find("SceneLoader").GetComponent<SceneLoader>().percentLoaded);
			Assert.Equal("Parents", Play.Text("ParentsButton"));
		}
	}

	[Fact]
	public void TheSingleTaleLandingSaysTheTitleAndTheTutorialAndPlayOpensTheTale()
	{
		string prefs = Play.NewPrefs();
		using (Host host = Play.Start(prefs))
		{
			Assert.Equal(1, host.Asked("singleTale/title_2.png"));
			Assert.Equal("singleTale", Application.loadedLevelName);
			Assert.True(GameObject.Find("SingleTalePlay").GetComponent<Animator>().HasTrigger("PopIt"));
			host.Command("tap SingleTalePlay");
			host.Run(3);
			Assert.Equal("talePlayer", Application.loadedLevelName);
			Assert.Equal(62, AppMaster.Config.tale_to_play);
		}
		// A second start from the same prefs lands on the single tale again, with Play popping.
		using (Host host = Play.Start(prefs))
		{
			Assert.Equal("singleTale", Application.loadedLevelName);
			Assert.True(GameObject.Find("SingleTalePlay").GetComponent<Animator>().HasTrigger("PopIt"));
		}
	}

	[Fact]
	public void TheStartTapsATaleByItsTitleAndShowsTheButtonsAndTheParrotsLine()
	{
		using (Host host = Play.Start(Play.MenuPrefs()))
		{
			// The first tap on a title only has the parrot say it; the screen dump ends with the
			// buttons and that line. The second tap ends on the error popup.
			host.Command("tap Milo and the Cloud");
			Assert.EndsWith("HouseButton, Parrot\nparrot: tale_title_64", host.Screen());
			host.Command("tap Milo and the Cloud");
			host.Run(3);
			Assert.Equal("ErrorPopup", AppMaster.CurrentlyOpenPopupName);
		}
	}
}
