using UnityEngine;

/// <summary>
/// Holds the prefabs used to build tale pages and their buttons.
/// </summary>
public class TalesListComponents : MonoBehaviour {

	//===============================//
	// Prefabs for Tales Lists.
	//===============================//
	public GameObject talesPagePrefab;
    public GameObject talesButton;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
