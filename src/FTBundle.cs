using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FTBundle : MonoBehaviour
{
	//Download fail retry data
	private Dictionary<string, int> DownloadRetries = new Dictionary<string, int>();
	private int DownloadRetriesMax = 5;
	
	//YOU CAN CHECK IN PROGRESS DOWNLOADS FROM DownloadWWWs ASSOCIATED WITH BUNDLE URLS
	private Dictionary<string, WWW> DownloadWWWs = new Dictionary<string, WWW>();

	//DownloadUpdateActions holds the action data of url keys and used to return the progress of the bundle download
	private Dictionary<string, System.Action<float>> DownloadUpdateActions = new Dictionary<string, System.Action<float>>();
	
	//For UnityCache'd bundles the value will be true
	private Dictionary<string, bool> BundlesThatAreCached = new Dictionary<string, bool>();

	//If a bundles is downloaded from internet, the url key will have a true value
	private Dictionary<string, bool> BundleHasBeenDownloaded = new Dictionary<string, bool>();
	
	//For accessing the downloaded bundle data of a specific url key
	//***** YOU HAVE TO CALL Dispose() METHOD FOR UNLOADING THIS ONE *****
	private Dictionary<string, AssetBundle> DownloadedBundles = new Dictionary<string, AssetBundle>();
	
	//url			= Bundle url, is a unique key for each of the bundles
	//Action		= Specified action associated with the bundle (eg SelectLanguage)
	//Callback		= Callback of the successfully downloaded bundle
	//Callbacks		= Optional callbacks, such as before download starts, if download generated an error and so on
	//OnDownloadUpdate	= Downloading progress updates
	public void Download(string BundleUrl, int Version, string Action, System.Action<AssetBundle> Callback, Dictionary<string, System.Action> Callbacks = null, System.Action<float> OnDownloadUpdate = null, bool ShowErrors = true, bool ShowNoInternet = true)
	{
		//A BUNDLE THAT WAS DOWNLOADED BEFORE IS DISPOSED FIRST
		if (BundleHasBeenDownloaded.ContainsKey(BundleUrl))
		{
			// Dispose leaves the downloaded flag in place, so it is cleared here.
			Dispose(BundleUrl);
			BundleHasBeenDownloaded.Remove(BundleUrl);
		}

		//THIS IS A DIFFERENT CASE, IN THIS ONE SAME URL MAY BE DIFFERENT BUNDLE
		if (DownloadedBundles.ContainsKey(BundleUrl))
		{			
			DownloadedBundles.Remove(BundleUrl);
		}
	
		//ACTUAL DOWNLOAD ACTION IS STARTED FROM THIS COROUTINE
		StartCoroutine(StartDownload(BundleUrl, Version, Action, Callback, Callbacks, OnDownloadUpdate, ShowErrors, ShowNoInternet));
	}
	
	//FOR CHECKING IF STILL DOWNLOADING STUFF / ITERATES DownloadWWWs FOR AssetBundle DATA
	public bool CheckIfStillDownloadingStuff()
	{
		// A url counts as in progress while it has a WWW slot but no loaded bundle. Failed
		// downloads are disposed and so drop out.
		bool result = false;
		
		foreach(string key in DownloadWWWs.Keys)
		{
			if (!DownloadedBundles.ContainsKey(key))
			{
				result = true;
				
				break;
			}
		}
		
		return result;
	}
	
	//CURRENTLY IN PROGRESS DOWNLOADS ARE STOPPED AND THEIR WWWs DISPOSED, LOADED BUNDLES ARE UNLOADED
	public void ResetClass()
	{
		// Coroutines are stopped first so that none resumes against a WWW or bundle disposed
		// below.
		StopAllCoroutines();
		
		// The keys are copied because Dispose removes entries from these dictionaries. A url found
		// in both lists is disposed once, and the second call finds nothing left.
		List<string> keys = new List<string>(DownloadedBundles.Keys);
		keys.AddRange(DownloadWWWs.Keys);

		foreach(string key in keys)
		{
			Dispose(key);
		}
	}
	
	//COROUTINE FOR ACTUAL DOWNLOAD ACTION
	private IEnumerator StartDownload(string BundleUrl, int Version, string Action, System.Action<AssetBundle> Callback, Dictionary<string, System.Action> Callbacks = null, System.Action<float> OnDownloadUpdate = null, bool ShowErrors = true, bool ShowNoInternet = true)
	{
		// IsVersionCached and LoadFromCacheOrDownload need the cache to be ready.
		while(!Caching.ready)
		{
			yield return null;
		}
		
		//IF BundleUrl is not a KEY TO AVOID ERRORS - VERY IMPORTANT !!!
		if (!DownloadRetries.ContainsKey(BundleUrl))
		{
			DownloadRetries.Add(BundleUrl, 0);
		}
		
		// The WWW slot is added before the progress callback, so Update can always index
		// DownloadWWWs with a key taken from DownloadUpdateActions.
		if (!DownloadWWWs.ContainsKey(BundleUrl))
		{
			DownloadWWWs.Add(BundleUrl, null);
		}	

		// Only the first progress callback for a url is kept until Dispose removes it.
		if (OnDownloadUpdate != null && !DownloadUpdateActions.ContainsKey(BundleUrl))
		{
			DownloadUpdateActions.Add(BundleUrl, OnDownloadUpdate);
		}
		
		if(Callbacks == null)
		{
			Callbacks = new Dictionary<string, System.Action>();
		}
		
		if(Callbacks.ContainsKey("Start"))
		{
			Callbacks["Start"]();
		}

		Debug.Log(BundleUrl);

		if (Caching.IsVersionCached(BundleUrl, Version))
		{
			if (!BundlesThatAreCached.ContainsKey(BundleUrl))
			{
				BundlesThatAreCached.Add(BundleUrl, true);
			}

			if (Callbacks.ContainsKey("BundleIsCached"))
			{
				Callbacks["BundleIsCached"]();
			}
		}
		else
		{
			if(Callbacks.ContainsKey("BundleIsNotCached"))
			{
				Callbacks["BundleIsNotCached"]();
			}
		}
		
		if(Callbacks.ContainsKey("AfterCacheCheck"))
		{
			Callbacks["AfterCacheCheck"]();
		}
	
		//TO AVOID DOUBLE DOWNLOAD BUG + DOWNLOAD CONTROL!, FIRST SET NULL THOSE BEFORE DOWNLOAD
		DownloadWWWs[BundleUrl] = null;

		using (WWW www = WWW.LoadFromCacheOrDownload(BundleUrl, Version))
		{
			DownloadWWWs[BundleUrl] = www;
			 
			//DOWNLOAD BUNDLE ACTION (A SECOND DOWNLOAD OF THE SAME URL MAY HAVE REPLACED DownloadWWWs[BundleUrl] MEANWHILE)
			yield return www;
			
			if (!string.IsNullOrEmpty(www.error))
			{
				DownloadRetries[BundleUrl]++; Debug.Log(www.error);

				// Online, a failing url is retried up to 5 times, which is 6 attempts in all.
				// Offline the count is already at least 1 here, so the first failure is final.
				if ((DownloadRetries[BundleUrl] <= DownloadRetriesMax && !AppMaster.OfflineMode) || (AppMaster.OfflineMode && DownloadRetries[BundleUrl] < 1))
				{
					//RETRY
					Debug.Log("Retry count: " + DownloadRetries[BundleUrl]);

					// The wait grows by half a second per failure: 0.5 s, 1 s, 1.5 s, 2 s, 2.5 s.
					yield return new WaitForSeconds(0.5f * DownloadRetries[BundleUrl]);

					StartCoroutine(StartDownload(BundleUrl, Version, Action, Callback, Callbacks, OnDownloadUpdate, ShowErrors, ShowNoInternet));
				}
				else
				{
					//CANCEL ALL STUFF, RELOAD INITIAL SCREEN
					
					//for future downloads to operate in brand new manner
					Dispose(BundleUrl);
					
					Debug.Log("No internet error when downloading: " + BundleUrl);
					
					Dictionary<string, string> Params = new Dictionary<string, string>()
					{
						{"Action", Action},
						{"Bundle", BundleUrl}
					};
					FTUtilites.ErrorAnalytics(! AppMaster.OfflineMode, Params);
					
					// Online failures show the error popup only with ShowErrors. Offline failures
					// show the no-internet popup only with ShowNoInternet.
					if (ShowErrors || ShowNoInternet)
					{
						//Set Error status
						if (! AppMaster.OfflineMode)
						{
							if (ShowErrors)
							{
								AppMaster.Instance.ShowErrorPopup(Action);
							}
						}
						else
						{
							//Set No Internet status
							if (ShowNoInternet)
							{
								AppMaster.Instance.ShowNoInternetPopup(Action);
							}
						}
					}
						
					if (Callbacks.ContainsKey("OnError"))
					{
						Callbacks["OnError"]();
					}

					//TO TRIGGER TO DOWNLOAD IT AGAIN ON FUTURE ATTEMPTS (SPEACILLY ON WIFI RECONNECTIONS)
					DownloadRetries.Remove(BundleUrl);
				}			
			}
			else
			{
				//IN CASE OF OK, THE BUNDLE IS MARKED AS DOWNLOADED
				BundleHasBeenDownloaded[BundleUrl] = true;

				//Downloaded bundle is stored here AND PROVIDED TO CALLBACK (ONE LOADED BY A DOWNLOAD OF THE SAME URL THAT ENDED FIRST IS KEPT)
				if (!DownloadedBundles.ContainsKey(BundleUrl))
				{
					DownloadedBundles.Add(BundleUrl, www.assetBundle);
				}

				//SUCCESS CALLBACK
				Callback(DownloadedBundles[BundleUrl]);
				
				//TO TRIGGER TO DOWNLOAD IT AGAIN ON FUTURE ATTEMPTS (SPEACILLY ON WIFI RECONNECTIONS)
				DownloadRetries.Remove(BundleUrl);
			}
		}
	}
	
	public void CheckBundlesAreCached(Dictionary<string, int> Bundles, System.Action<Dictionary<string, bool>> Callback = null)
	{
		StartCoroutine(CheckBundlesCached(Bundles, Callback));
	}

	private IEnumerator CheckBundlesCached(Dictionary<string, int> Bundles, System.Action<Dictionary<string, bool>> Callback = null)
	{	
		while(!Caching.ready)
		{
			yield return null;
		}
		
		Dictionary<string, bool> ReadyList = new Dictionary<string, bool>();
		
		foreach (string key in Bundles.Keys)
		{
			// Each url maps to whether its given version is in the cache.
			ReadyList.Add(key, Caching.IsVersionCached(key, Bundles[key]));
		}
		
		if(Callback != null)
		{
			Callback(ReadyList);
		}
	}
	
	public void CheckBundleIsCached(string BundleUrl, int Version, System.Action<bool> Callback = null)
	{
		StartCoroutine(CheckBundleCached(BundleUrl, Version, Callback));
	}

	private IEnumerator CheckBundleCached(string BundleUrl, int Version, System.Action<bool> Callback = null)
	{	
		while(!Caching.ready)
		{
			yield return null;
		}
		
		bool Result = Caching.IsVersionCached(BundleUrl, Version);
		
		if (Callback != null)
		{
			Callback(Result);
		}
	}
	
	/// <summary>
	/// Progress callbacks run while DownloadUpdateActions is being enumerated, so they must not add
	/// or remove entries, as Dispose or Download can.
	/// </summary>
	void Update()
	{	
		//UPDATE DOWNLOAD ACTION PROGRESS VALUES THE LOOP
		foreach(string key in DownloadUpdateActions.Keys)
		{	//The WWW may not have been created yet
			if (DownloadWWWs[key] != null) {
				float progress;
				
				// Cached or finished bundles report 1 regardless of the WWW's own progress.
				if (BundlesThatAreCached.ContainsKey(key) || BundleHasBeenDownloaded.ContainsKey(key))
				{
					progress = 1;
				}
				else
				{
					progress = DownloadWWWs[key].progress;
				}

				DownloadUpdateActions[key](progress);
			}
		}
	}
	
	/// <summary>
	/// With UnloadTheBundle false, the loaded bundle stays in DownloadedBundles. Retry counts and
	/// the downloaded flag are never touched here.
	/// </summary>
	public void Dispose(string BundleUrl, bool UnloadTheBundle = true)
	{
		if (DownloadUpdateActions.ContainsKey(BundleUrl))
		{
			DownloadUpdateActions.Remove(BundleUrl);
		}
		
		if (UnloadTheBundle && DownloadedBundles.ContainsKey(BundleUrl))
		{
			// Unload(false) releases the bundle but keeps assets already loaded from it.
			DownloadedBundles[BundleUrl].Unload(false);
			DownloadedBundles.Remove(BundleUrl);
		}
		
		if (DownloadWWWs.ContainsKey(BundleUrl))
		{
			DownloadWWWs[BundleUrl].Dispose();
			DownloadWWWs.Remove(BundleUrl);
		}
		
		if (BundlesThatAreCached.ContainsKey(BundleUrl))
		{
			BundlesThatAreCached.Remove(BundleUrl);
		}
	}
}
