using UnityEngine;

public static partial class Scenes
{
	static void MainMenu()
	{
		GameObject canvas = Common();
		Controller<Controller_mainMenu>(canvas);
		Parrot(canvas);
	}
}
