using UnityEngine;

public class Dummy : MonoBehaviour 
{
    // Use this for initialization
    void Start() 
	{
	
	}
	
    // Update is called once per frame
    void Update()
    {
	
    }

	/// <summary>
	/// Sets the scene to load before closing the curtain, so the loader knows where to go next.
	/// </summary>
	public void clickMe()
	{
		Debug.Log("cliiiick");
		// Throws if no object named SceneLoader is in the scene.
		GameObject sceneLoader = GameObject.Find("SceneLoader");

        AppMaster.LevelToLoad = "mainMenu";
        sceneLoader.GetComponent<SceneLoader>().closeCurtain();
	}
}
