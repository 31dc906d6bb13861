using UnityEngine;

public class TreasureMapItem : MonoBehaviour 
{
	public int ItemId;

	// Let the script controller know to make the door open things
	public void ClickMe()
	{
		// Needs an object named exactly "Script Controller" carrying Controller_characterHouse.
		GameObject.Find("Script Controller").GetComponent<Controller_characterHouse>().ChooseItemToOpen(ItemId);
	}
}
