using UnityEngine;

public static partial class Scenes
{
	static void CharacterHouse()
	{
		GameObject canvas = Common();
		Controller<Controller_characterHouse>(canvas);
		Parrot(canvas);
	}
}
