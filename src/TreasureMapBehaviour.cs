using UnityEngine;

public class TreasureMapBehaviour : MonoBehaviour 
{
	public GameObject MapShield;
	private bool MapIsOpening = true;
	
	/// <summary>
	/// Called both when the map opens and when it closes; the flag flips each time, so only every
	/// second call acts.
	/// </summary>
	public void MapHasClosed()
	{
		// The map is closing and notifying the script controller of that event!
		if (!MapIsOpening)
		{
			// Turn off the shield and tell the script controller the map's closed.
			MapShield.SetActive(false);
			GameObject.Find("Script Controller").GetComponent<Controller_characterHouse>().MapHasClosed();
		}
		
		MapIsOpening = !MapIsOpening;
	}
}
