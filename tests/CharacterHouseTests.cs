/*
 * Walks through the character house scene and its mini games: entering from the menu or after a
 * tale, tapping items, the big TV, the treasure map and the games board. Start edits my_items in
 * init.json before the app runs, so the set of owned items comes from the server's answer. Its
 * houseShown flag presets the progress_house_showed cookie, which skips the parrot's first-visit
 * explanation. The tests then move between scenes with host.Command and host.Run and read state
 * through Play.Find, Said and AppMaster.
 */
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>The character house (next-tale data, items, treasure map, big TV) and the mini games.</summary>
public class CharacterHouseTests
{
	/// <summary>Starts on the main menu (the single tale was played), init answering these owned items.</summary>
	static Host Start(string myItems = "[]", bool houseShown = false)
	{
		// Starting with 0 seconds keeps the app idle until the init answer has been replaced.
		// host.Run(12) then plays the startup with the edited answer.
		Host host = Play.Start(houseShown ? Play.MenuPrefs(null, "progress_house_showed", "1") : Play.MenuPrefs(), 0);
		// The replaced text must match init.json exactly; if it does not, the answer keeps an
		// empty item list.
		host.Server.SetAnswer("init", host.Server.ReadData("init.json").Replace("\"my_items\": \"[]\"", "\"my_items\": \"" + myItems + "\""));
		host.Run(12);
		return host;
	}

	static GameObject Script()
	{
		// Each scene's controllers sit on the object tagged ScriptController, so the helpers read
		// the current scene's controller through it.
		return GameObject.FindGameObjectWithTag("ScriptController");
	}

	/// <summary>The menu's house button.</summary>
	static Controller_characterHouse EnterFromMenu(Host host)
	{
		// Running 3 seconds lets the scene change finish before the house controller is read from
		// the new scene.
		Script().GetComponent<Controller_mainMenu>().CharacterHouseClick();
		host.Run(3);
		return Script().GetComponent<Controller_characterHouse>();
	}

	/// <summary>Tale 63 is opened and reaches its end, which leads to the house.</summary>
	static Controller_characterHouse EnterAfterTale(Host host)
	{
		// Setting the tale and the target level before closeCurtain makes the loader open the tale
		// player with tale 63.
		AppMaster.Config.tale_to_play = 63;
		AppMaster.LevelToLoad = "talePlayer";
		GameObject.Find("SceneLoader").GetComponent<SceneLoader>().closeCurtain();
		host.Run(2);
		// Leaving the tale this way is what brings up the post-tale map and the get_next_tale
		// request ending in id=63.
		Script().GetComponent<Controller_talePlayer>().goBackToCharacterHouse();
		host.Run(3);
		return Script().GetComponent<Controller_characterHouse>();
	}

	[Fact]
	public void AnItemWhoseClipsTheAppBundleLacksPlaysTheDummySound()
	{
		using (Host host = Play.Start(Play.MenuPrefs(null, "progress_house_showed", "1"), 0))
		{
			host.Server.SetAnswer("init", host.Server.ReadData("init.json").Replace("\"my_items\": \"[]\"", "\"my_items\": \"[1]\""));
			// With no names given, DataWithout copies every file. This gives a private directory
			// whose app bundle can be edited without touching the shared data.
			host.Server.DataDir = DataWithout(host);
			string app = Path.Combine(host.Server.DataDir, "bundles", "rc501_web_app_2_2048_final.Bundle");
			// Removing the item_crown_ clip lines leaves the crown without its follow-up clip, so
			// the dummy clip plays after item_tap_1.
			File.WriteAllLines(app, File.ReadAllLines(app).Where(line => !line.StartsWith("@AudioClip item_crown_")));
			host.Run(12);
			EnterFromMenu(host);
			host.Command("tap crown");
			Assert.Equal("item_tap_1", Said);
			host.Run(1.5f);
			Assert.Equal("dummy", Said);
		}
	}

	[Fact]
	public void TheHouseExplainsItselfShowsItsItemsAndTvThenAfterATaleItsMapUnlocksThePickedItem()
	{
		using (Host host = Start("[1]"))
		{
			Controller_characterHouse house = EnterFromMenu(host);
			// Entering from the menu asks for the next tale once. The crown is item 1 and owned,
			// so it can appear; the lamp is not owned, so it cannot.
			Assert.Equal(1, host.Asked("action=get_next_tale"));
			Assert.False(GameObject.Find("SceneLoader").GetComponent<SceneLoader>().background.activeSelf);
			Assert.True(Play.Find("crown").GetComponent<Animator>().HasTrigger("SetAppeared"));
			Assert.False(Play.Find("lamp").GetComponent<Animator>().HasTrigger("SetAppeared"));
			Assert.Null(Play.Find("ReplayButton"));
			Assert.Null(Play.Find("MapWrapper"));

			// A first visit: the parrot explains the house, and taps on items wait.
			Assert.True(house.ParrotIsExplainingStuff);
			// While the parrot explains the house, a tap on the locked lamp is ignored. Eight
			// seconds later the same tap plays the locked-item line.
			host.Command("tap lamp");
			Assert.NotEqual("tapOnLockedItem_1", Said);
			host.Run(8);
			host.Command("tap lamp");
			Assert.Equal("tapOnLockedItem_1", Said);
			host.Command("tap crown");
			Assert.True(Play.Find("crown").GetComponent<Animator>().HasTrigger("Expand"));
			Assert.Equal("item_tap_1", Said);

			host.Command("tap NextTaleTV");
			// The TV lists the same first six tales as the menu, in the same order.
			Assert.Equal(new[] { 63, 64, 65, 62, 66, 67 }, Play.Find("BigTvTalesPage").GetComponentsInChildren<TaleButtonBehaviour>().Select(b => b.taleId));
			host.Run(4);
			Assert.NotNull(Play.Find("Image1").GetComponent<Image>().sprite);
			Assert.NotNull(Play.Find("Image2").GetComponent<Image>().sprite);
			host.Command("tap BigTvShield");
			Assert.Null(Play.Find("BigTvShield"));
			host.Command("back");
			host.Run(2);
			Assert.Equal("mainMenu", Application.loadedLevelName);

			// After a tale, the next-tale request carries the tale's id, and the map opens with
			// its own line.
			house = EnterAfterTale(host);
			Assert.Single(host.Server.Requests, r => r.Contains("action=get_next_tale") && r.EndsWith("&id=63"));
			Assert.NotNull(Play.Find("MapWrapper"));
			Assert.Equal("treasuremap1_1", Said);
			host.Run(9);
			// The TreasureMapShown cookie records that the map was seen. Tapping map_lamp closes
			// the map, sends one unlock_item request for item 2 and appends 2 to MyItems.
			Assert.Equal(1, FTUtilites.getCookieInt("TreasureMapShown"));
			host.Command("tap map_lamp");
			host.Run(1);
			Assert.Null(Play.Find("MapWrapper"));
			Assert.Equal(1, host.Asked("action=unlock_item"));
			Assert.Equal(1, host.Asked("item_id=2"));
			Assert.Equal(new[] { 1, 2 }, AppMaster.Config.MyItems);
			Assert.False(Play.Find("lamp").GetComponent<CharacterItemBehaviour>().locked);
			Assert.True(house.ParrotIsExplainingStuff);

			// The replay button exists only after a tale, and it goes back to the tale player.
			host.Command("tap ReplayButton");
			host.Run(1);
			Assert.Equal("talePlayer", Application.loadedLevelName);
		}
	}

	[Fact]
	public void TheGamesBoardOpensAGameOnASecondTapLoadsItsPacksOnceAndClosesByBack()
	{
		using (Host host = Start(houseShown: true))
		{
			EnterFromMenu(host);
			host.Command("tap MiniGamesButton");
			GamesController games = Play.Find("GamesWrapper").GetComponent<GamesController>();
			Assert.True(games.GamesBoard.activeSelf);
			Assert.Equal("gamePopup_1", Said);

			// The first tap on a game only expands its button and says its title. The second tap
			// opens the game inside PopupContainer and sets GameIsActive.
			host.Command("tap PuzzleButton");
			Assert.True(games.PuzzleButton.GetComponent<Animator>().HasTrigger("Expand"));
			Assert.Equal("puzzleTitle_1", Said);
			Assert.Null(Play.Find("PuzzleContainer"));
			host.Command("tap PuzzleButton");
			Assert.Same(games.PopupContainer.transform, Play.Find("PuzzleContainer").transform.parent);
			Assert.True(games.PopupMask.activeSelf);
			Assert.True(AppMaster.GameIsActive);

			// The game asks for the tale's picture packs: each downloaded once, the callback run once a call.
			int calls = 0;
			games.GetGamesData();
			// The first load downloads packs 1 to 3 and runs the callback during the run. The
			// second call runs the callback at once and sends no new requests.
			games.LoadTaleBundles(63, () => calls++);
			host.Run(2);
			Assert.Equal(1, calls);
			games.LoadTaleBundles(63, () => calls++);
			Assert.Equal(2, calls);
			foreach (int pack in new[] { 1, 2, 3 }) Assert.Equal(1, host.Asked("_tale_2_63_pack" + pack + ".Bundle"));

			// Closing a game returns to the board. A back press then removes the whole games
			// wrapper while staying in the house.
			host.Command("tap CloseGameButton");
			Assert.Null(Play.Find("PuzzleContainer"));
			Assert.False(AppMaster.GameIsActive);
			Assert.True(games.GamesBoard.activeInHierarchy);
			host.Command("back");
			Assert.Null(Play.Find("GamesWrapper"));
			Assert.False(AppMaster.GamesBoardVisible);
			Assert.Equal("characterHouse", Application.loadedLevelName);

			// Hiding the games unloaded the packs: they are loaded again before the callback runs.
			host.Command("tap MiniGamesButton");
			// Here the callback does not run at once, because the packs must be loaded again; it
			// runs within one second.
			games.LoadTaleBundles(63, () => calls++);
			Assert.Equal(2, calls);
			host.Run(1);
			Assert.Equal(3, calls);
		}

		// The single-tale landing's game buttons open a game at once.
		using (Host host = Play.Start())
		{
			// On the single-tale landing, the first tap opens the mix game and reports
			// game_launched.
			host.Command("tap SingleTaleGameMix");
			Assert.NotNull(Play.Find("MixAndMatchContainer"));
			Assert.True(AppMaster.GameIsActive);
			Assert.Equal(1, host.Asked("action=game_launched"));
		}
	}

	[Fact]
	public void TheMapOffersOnlyItemsNotOwnedAndAnItemIsUnlockedOnlyWhenOneIsPicked()
	{
		// 19 items owned, the crown among them.
		using (Host host = Start("[1," + string.Join(",", Enumerable.Range(4, 18)) + "]", true))
		{
			EnterAfterTale(host);
			host.Run(9);
			Assert.Null(Play.Find("map_crown"));
			Assert.NotNull(Play.Find("map_lamp"));
			Assert.NotNull(Play.Find("map_drum"));
			// ClickMe picks the drum directly, which brings the count to 20.
			Play.Find("map_drum").GetComponent<TreasureMapItem>().ClickMe();
			host.Run(1);
			Assert.False(Play.Find("drum").GetComponent<CharacterItemBehaviour>().locked);
			Assert.Equal(20, AppMaster.Config.MyItems.Count);
			host.Run(8);
			host.Command("back");
			host.Run(2);

			// With 20 items no map is offered, no item is picked: the parrot says its fallback line.
			EnterAfterTale(host);
			// With 20 items owned no map appears, and unlock_item still shows only the one request
			// from the first pick.
			Assert.Null(Play.Find("MapWrapper"));
			Assert.Equal("afterTale6_1", Said);
			Assert.Equal(1, host.Asked("action=unlock_item"));
			Assert.Equal(20, AppMaster.Config.MyItems.Count);
		}
	}

	[Fact]
	public void GamesDataComesFromTheTalePlayerElseTheSingleTaleElseTheNextTale()
	{
		using (Host host = Start(houseShown: true))
		{
			Controller_characterHouse house = EnterFromMenu(host);
			JSONNode tale = JSON.Parse(host.Server.ReadData("tale_63.json"));
			JSONNode single = JSON.Parse(host.Server.ReadData("init.json"));
			AppMaster.GamesData = tale;
			AppMaster.SingleTaleGamesData = single;
			GamesController games = Object.Instantiate(house.GamesPrefab).GetComponent<GamesController>();
			// The tale player's GamesData takes priority. This controller keeps returning the node
			// it first picked, even after AppMaster.GamesData is emptied.
			Assert.Same(tale, games.GetGamesData());
			Assert.True(games.GetWorkingWithTalePlayerData());
			AppMaster.GamesData = JSON.Parse("{}");
			Assert.Same(tale, games.GetGamesData());

			// A new instance made after GamesData was emptied falls back to the single-tale data.
			// With that set to null as well, it falls back to the house's NextTaleData.
			games = Object.Instantiate(house.GamesPrefab).GetComponent<GamesController>();
			Assert.Same(single, games.GetGamesData());
			Assert.False(games.GetWorkingWithTalePlayerData());

			AppMaster.SingleTaleGamesData = null;
			games = Object.Instantiate(house.GamesPrefab).GetComponent<GamesController>();
			Assert.Same(house.NextTaleData, games.GetGamesData());
		}
	}

	[Fact]
	public void GetTextureTakesASlidesPictureFromThePackItFallsInOrForTheSingleTaleFromResources()
	{
		using (Host host = Start(houseShown: true))
		{
			Controller_characterHouse house = EnterFromMenu(host);
			host.Command("tap MiniGamesButton");
			GamesController games = Play.Find("GamesWrapper").GetComponent<GamesController>();
			// The next tale, 63: nine slides, four to a pack; each pack holds only its own pictures.
			games.GetGamesData();
			games.LoadTaleBundles(63, () => { });
			host.Run(2);
			// Slides 1, 4, 5, 8 and 9 lie on both sides of each four-slide pack boundary, so each
			// of the three packs is checked by name.
			foreach (string slide in new[] { "tale63_1", "tale63_4", "tale63_5", "tale63_8", "tale63_9" }) Assert.Equal(slide, games.GetTexture(slide).name);

			AppMaster.SingleTaleGamesData = JSON.Parse(host.Server.ReadData("init.json"));
			games = Object.Instantiate(house.GamesPrefab).GetComponent<GamesController>();
			games.GetGamesData();
			// For the single tale, tale62_3 comes back 2048 wide from Resources, with no pack
			// loaded for it.
			Assert.Equal(2048, games.GetTexture("tale62_3").width);
		}
	}
}
