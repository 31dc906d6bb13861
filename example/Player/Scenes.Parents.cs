using UnityEngine;

public static partial class Scenes
{
	/// <summary>The parents' area of the main menu: its controller beside the menu's.</summary>
	static void ParentsArea(GameObject canvas, GameObject scriptController)
	{
	}
}
