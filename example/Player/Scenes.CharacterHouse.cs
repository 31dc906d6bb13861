using UnityEngine;

public static partial class Scenes
{
	/// <summary>
	/// The character house: its items (tag CharacterItems, named as the parrot's item lines), the
	/// treasure map with an entry per item, the next-tale TV with the big TV, the games board with
	/// the mini games button, the replay, back and wifi buttons.
	/// </summary>
	static void CharacterHouse()
	{
		GameObject canvas = Common();
		Controller_characterHouse house = Layout.Make("Script Controller", null, "ScriptController").AddComponent<Controller_characterHouse>();
		house.GamesPrefab = Prefabs.Games;
		house.GamesBoard = Layout.Make("GamesBoard", canvas);
		house.MiniGamesButton = Layout.Make("MiniGamesButton", house.GamesBoard);
		house.WifiButton = Wifi(Layout.Make("WifiButton", canvas).AddComponent<WifiButtonBehaviour>());
		Layout.Wire(house.ReplayButton = Layout.Make("ReplayButton", canvas), house, "ReplayTale");
		Layout.Wire(house.BackButton = Layout.Make("BackButton", canvas), house, "BackToMainMenu", false);

		// The TV's loop shows one thumbnail, then the other; the big TV sends TvAppeared and Deactivate.
		NextTaleBehaviour tv = Layout.Make("NextTaleTV", canvas).AddComponent<NextTaleBehaviour>();
		house.NextTaleTV = tv.gameObject;
		tv.GetComponent<Animator>().runtimeAnimatorController = AnimatorController("NextTaleTV", "default 4 Image1Shown@2 Image2Shown@4");
		Layout.Make("TaleThumb", tv.gameObject);
		Layout.Wire(tv.gameObject, tv, "Click");
		tv.BigTvShield = Layout.Make("BigTvShield", canvas, null, false);
		tv.BigTvShield.AddComponent<BigTvBehaviour>().NextTaleTv = tv.gameObject;
		tv.BigTvShield.GetComponent<Animator>().runtimeAnimatorController = AnimatorController("BigTv", "Appear 0.5 TvAppeared@0.5", "Disappear 0.5 Deactivate@0.5");
		Layout.Wire(tv.BigTvShield, tv, "HideBigTv");
		tv.TalesList = Layout.Make("BigTvTalesList", tv.BigTvShield, null, false);
		tv.TalesPage = Layout.Make("BigTvTalesPage", tv.TalesList);
		Layout.Fill(tv);

		// The map opens (MapHasClosed, first call) and closes (second call) by its animator.
		house.MapWrapper = Layout.Make("MapWrapper", canvas, null, false);
		TreasureMapBehaviour map = Layout.Make("TreasureMap", house.MapWrapper).AddComponent<TreasureMapBehaviour>();
		map.MapShield = Layout.Make("MapShield", house.MapWrapper);
		map.GetComponent<Animator>().runtimeAnimatorController = AnimatorController("TreasureMap", "entry 1 MapHasClosed@1", "Close 1 MapHasClosed@1");
		house.MapAnimatorGO = map.gameObject;
		house.MapItemsWrapper = Layout.Make("MapItems", map.gameObject);

		GameObject items = Layout.Make("CharacterItems", canvas, "CharacterItems");
		items.AddComponent<CharacterItemsBehaviour>();
		string[] names = { "crown", "lamp", "drum" };
		for (int i = 0; i < names.Length; i++)
		{
			CharacterItemBehaviour item = Layout.Make(names[i], items).AddComponent<CharacterItemBehaviour>();
			item.Id = i + 1;
			Layout.Make("Particles", item.gameObject).AddComponent<ParticleSystem>();
			TreasureMapItem mapItem = Layout.Make("map_" + names[i], house.MapItemsWrapper).AddComponent<TreasureMapItem>();
			mapItem.ItemId = i + 1;
			Layout.Wire(mapItem.gameObject, mapItem, "ClickMe");
		}
		Parrot(canvas);
	}

	/// <summary>An animator controller from lines in the asset format ("TRIGGER LENGTH MESSAGE@TIME ...").</summary>
	static RuntimeAnimatorController AnimatorController(string name, params string[] lines)
	{
		return (RuntimeAnimatorController)AssetBundle.Parse("@AnimatorController " + name + "\n" + string.Join("\n", lines)).LoadAsset(name, typeof(RuntimeAnimatorController));
	}
}
