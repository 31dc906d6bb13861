using UnityEngine;

public static partial class Prefabs
{
	/// <summary>
	/// The games wrapper, hidden until shown: its board with the puzzle, mix-and-match and close
	/// buttons, the mask that fades the background with the open game's close button, the container
	/// the open game goes in; each game is a prefab of its own.
	/// </summary>
	static GameObject MakeGames()
	{
		GamesController games = Layout.Prefab("GamesWrapper").AddComponent<GamesController>();
		games.GamesBoard = Layout.Make("GamesBoard", games.gameObject);
		Layout.Wire(games.PuzzleButton = Layout.Make("PuzzleButton", games.GamesBoard), games, "StartPuzzle");
		Layout.Wire(games.MixAndMatchButton = Layout.Make("MixAndMatchButton", games.GamesBoard), games, "StartMixAndMatch");
		Layout.Wire(Layout.Make("CloseGamesButton", games.GamesBoard), games, "CloseAll", false);
		games.PopupMask = Layout.Make("PopupMask", games.gameObject);
		Layout.Wire(Layout.Make("CloseGameButton", games.PopupMask), games, "CloseGame");
		games.PopupContainer = Layout.Make("PopupContainer", games.gameObject);
		games.PuzzlePrefab = Layout.Prefab("Puzzle");
		games.MixAndMatchPrefab = Layout.Prefab("MixAndMatch");
		Layout.Fill(games);
		games.gameObject.SetActive(false);
		return games.gameObject;
	}
}
