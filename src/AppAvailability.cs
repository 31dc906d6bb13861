/*
 * Opens a deep link when a given Android package is installed and a fallback URL otherwise. It
 * checks installation by walking the package manager's list of installed packages through Unity's
 * Java bridge.
 */
using UnityEngine;

public class AppAvailability  {
	public AppAvailability() {
	
	}
	
	public static void OpenAppOrUrlAndroid(string package, string appLink, string urlLink) {
		bool installed = PackageExists(package);
		if(installed) {
			Application.OpenURL(appLink);
		} else {
			Application.OpenURL(urlLink);
		}
	
	}
	
	private static bool PackageExists(string package) {
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject appList = packageManager.Call<AndroidJavaObject>("getInstalledPackages", 0);
		int size = appList.Call<int>("size");
		for (int i = 0; i < size; i++)
		{
		     AndroidJavaObject appInfo = appList.Call<AndroidJavaObject>("get", i);
		     string packageNew = appInfo.Get<string>("packageName");
		     appInfo.Dispose();
		     // Returns at the first package whose name equals the argument; if none of the size
		     // entries match, the method falls through to false.
		     if ( packageNew.CompareTo(package) == 0)  {
				    return true;
		     }
		}
		return false;
	
	
	} 
}
