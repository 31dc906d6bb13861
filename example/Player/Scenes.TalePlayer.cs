using UnityEngine;

public static partial class Scenes
{
	static void TalePlayer()
	{
		GameObject canvas = Common();
		Controller<Controller_talePlayer>(canvas);
	}
}
