using UnityEngine;

public static partial class Scenes
{
	static void MainMenu()
	{
		GameObject canvas = Common();
		Controller_mainMenu controller = Controller<Controller_mainMenu>(canvas);
		ParentsArea(canvas, controller.gameObject);
		Parrot(canvas);
	}
}
