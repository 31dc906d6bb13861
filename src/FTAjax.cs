using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class FTAjax : MonoBehaviour 
{	
	public WWW www;
	
	/// <summary>
	/// Images that are loaded using LoadWWWImage() are saved to this Dictonary
	/// so that if we need the same image again, we can just look it up in here.
	/// </summary>
	private Dictionary<string, Sprite> SavedImages = new Dictionary<string, Sprite>();
	
	void Start()
	{
		
	}

	void Update()
	{
		
	}

	public void Get(System.Action<JSONNode> onComplete = null, Hashtable options = null, string action = "", bool ShowError = false, System.Action OnError = null, string ForceUrl = "")
	{
		string url = AppMaster.Config.backendUrl + "?";

		if (!string.IsNullOrEmpty(ForceUrl))
		{
			url = ForceUrl;
		}
		else
		{
			if(action.Length > 0)
			{
				url += "action=" + WWW.EscapeURL(action);
			}

			// The key parameter is always sent empty. With no action the url starts "?&key=".
			url += "&key=";
			url += "&instance=" + AppMaster.Config.instanceId;
			url += "&platform=" + AppMaster.Config.platform;
			url += "&device=" + SystemInfo.deviceModel;
			url += "&version=" + AppMaster.Config.version;
			url += "&user_id=" + AppMaster.Config.userId;
			url += "&app_id=" + AppMaster.Config.single_tale_id;
			url += "&is_main_app=" + (AppMaster.Config.is_single_tale ? "0" : "1");

			if (options != null)
			{
				int count = options.Count;
				int i = 0;

				url += (count > 0) ? "&" : string.Empty;

				foreach(DictionaryEntry entry in options)
				{
					// Keys are appended unescaped; only values go through EscapeURL.
					url += entry.Key;
					url += "=";
					url += WWW.EscapeURL(entry.Value.ToString());
					
					i++;

					// The separator goes only between entries, so two options give "a=1&b=2" with
					// no trailing ampersand.
					if (i < count)
					{
						url += "&";
					}
				}	
			}
		}

		Debug.Log(url);

		string SavedData = string.Empty;

		if (AppMaster.OfflineMode)
		{
			// Only init and tale loads without "progress" are served from the cache, matching what
			// WaitForRequest writes.
			if (action == "tale" && options != null && !options.ContainsKey("progress"))
			{
				SavedData = FTUtilites.getCookieString("tale_raw_responce_data_" + options["id"]);
			}

			if (action == "init")
			{
				SavedData = FTUtilites.getCookieString("raw_init_data");
			}

			//In case we are missing some data and the url does not point to anywhere, don't save this request to be resend later on (internet.txt is used as a dummy url for this purpose)
			if (!url.Contains("internet.txt"))
			{
				SaveMissedRequest(url);
			}
		}
	
		// When saved data exists, the callback runs at once with the cached response and no
		// request is made. Otherwise the request is still sent, even offline.
		if (AppMaster.OfflineMode && !string.IsNullOrEmpty(SavedData))
		{
			if (onComplete != null)
			{
				onComplete(JSON.Parse(SavedData));
			}
		}
		else
		{
			WWW www = new WWW(url);

			StartCoroutine(WaitForRequest(www, action, ShowError, onComplete, OnError, options));	
		}
	}

	//Handles error states and debug process of the request that done using Get()
	IEnumerator WaitForRequest(WWW www, string action, bool ShowError, System.Action<JSONNode> onComplete = null, System.Action OnError = null, Hashtable options = null)
	{
		yield return www;

		string ErrorPopupAction = string.Empty;	

		if (ShowError)
		{
			//Action names that we need a specific error messages from ShowErrorPopup
			if (action == "init" || action == "tale" || action == "get_next_tale")
			{
				ErrorPopupAction = action;
			}
		}

		if (!string.IsNullOrEmpty(www.error))
		{	
			Dictionary<string, string> Params = new Dictionary<string, string>()
			{
				{"action", action},
				{"bundle", www.url},
			};
			FTUtilites.ErrorAnalytics(!AppMaster.OfflineMode, Params);

			if (ShowError)
			{
				//Show error popup
				if (!AppMaster.OfflineMode)
				{
					AppMaster.Instance.ShowErrorPopup(ErrorPopupAction);
				}	
				else
				{
					//In offline mode a failed init falls back to the saved data if the app bundle was loaded before
					if (ErrorPopupAction == "init" && AppMaster.OfflineMode && AppMaster.Config.AppBundleHasBeenLoadedAtLeastOnce)
					{
						AppMaster.Config.Init(true);
					}
					else
					{
						AppMaster.Instance.ShowNoInternetPopup(ErrorPopupAction);
					}
				}
			}

			if(OnError != null)
			{
				OnError();
			}
		}
		else
		{
			JSONNode data = JSON.Parse(www.text);

			// A body that does not parse counts as an error: OnError runs, and with ShowError a
			// popup is shown too.
			if (data == null && OnError != null)
			{
				OnError();
			}
			
			if (ShowError && data == null)
			{
				AppMaster.Instance.ShowErrorPopup(ErrorPopupAction);
			}
			else if (data != null)
			{
				if (onComplete != null)
				{
					// The callback runs before the response is cached, so an exception thrown in
					// it leaves the cookies unwritten.
					onComplete(data);
				}

				//Save tale raw responce data
				if (action == "tale" && options != null && !options.ContainsKey("progress"))
				{
					FTUtilites.setCookie("tale_raw_responce_data_" + options["id"], www.text);
					FTUtilites.setCookie("tale_has_responce_data_" + options["id"], 1);
					
					int BundleVersion = data["bundle_created"].AsInt;
					// The float cast keeps the fraction. For example, 25 slides at 10 per bundle
					// give ceil(2.5) = 3 bundles, where integer division would give 2.
					int TotalBundlesCount = Mathf.CeilToInt(data["tale_data"].Count / (float)AppMaster.Config.TaleBundlesSlidesPerBundle);
					
					FTUtilites.setCookie("tale_bundle_version_" + options["id"], BundleVersion);
					FTUtilites.setCookie("tale_bundles_count_" + options["id"], TotalBundlesCount);
				}
				
				//Save Init raw responce data
				if (action == "init")
				{
					FTUtilites.setCookie("raw_init_data", www.text);
				}
			}
		}
	}
	
	public JSONNode GetMissedRequests()
	{
		string MissedCookie = FTUtilites.getCookieString("missed_requests");
		
		if (string.IsNullOrEmpty(MissedCookie))
		{
			// A missing cookie yields an empty object, so callers can use Count and Keys without a
			// null check.
			return JSON.Parse("{}");
		}
		else
		{
			return JSON.Parse(MissedCookie);
		}	
	}
	
	public void SaveMissedRequestsCurrentState()
	{
		if (AppMaster.SavedRequests.Count == 0)
		{
			FTUtilites.setCookie("missed_requests", JSON.Parse("{}").ToString());	
		}
		else
		{
			FTUtilites.setCookie("missed_requests", AppMaster.SavedRequests.ToString());
		}
	}

	public void SaveMissedRequest(string url)
	{		
		string Timestamp = FTUtilites.unixTimestamp() + "_" + Random.Range(0, 9999);
	
		// The url is stored without the backend prefix, and SendMissedRequest prepends the current
		// backendUrl when resending.
		url = url.Replace(AppMaster.Config.backendUrl, string.Empty);

		// A second save within the same second with the same random number overwrites the first
		// entry.
		AppMaster.SavedRequests[Timestamp] = url;
		
		SaveMissedRequestsCurrentState();
	}

	public void SendMissedRequest()
	{		
		if (AppMaster.SavedRequests != null && AppMaster.SavedRequests.Count > 0)
		{
			//Handle the first key only, since the collection is changed inside the loop
			foreach(string key in AppMaster.SavedRequests.Keys)
			{
				//Save url first
				string TmpUrl = AppMaster.SavedRequests[key].Value;
				TmpUrl = AppMaster.Config.backendUrl + TmpUrl;

				//Remove the url
				AppMaster.SavedRequests.Remove(key);

				//Update saved requests
				SaveMissedRequestsCurrentState();

				//Do the old request again
				AppMaster.FTAjax.Get(null, null, string.Empty, false, () =>
				{
					//TRIED AND FAILED, SAVED AGAIN
					AppMaster.FTAjax.SaveMissedRequest(TmpUrl);
					SaveMissedRequestsCurrentState();
					
				}, TmpUrl);

				// Only the first entry is sent per call, because changing the dictionary inside
				// the foreach would break the enumeration on its next step.
				break;
			}
		}
	}
		
	public void LoadImage(GameObject target, Vector2 size, string url, bool IsTransparent = false, bool SaveImage = false)
	{
		if (string.IsNullOrEmpty(url))
		{
			return;
		}
		
		StartCoroutine(LoadWWWImage(target, size, url, IsTransparent));
	}
	
	IEnumerator LoadWWWImage(GameObject target, Vector2 size, string url, bool IsTransparent = false, bool SaveImage = false)
	{	
		if (SavedImages.ContainsKey(url))
		{
			if (target != null)
			{
				target.GetComponent<Image>().sprite = SavedImages[url];
			}

			yield break;
		}
	
		// RGB24 drops alpha, so images that need transparency must pass IsTransparent.
		TextureFormat TF = TextureFormat.RGB24;

		if (IsTransparent)
		{
			TF = TextureFormat.RGBA32;
		}			
		
		Texture2D newTexture = new Texture2D((int)size.x, (int)size.y, TF, false);
	
		WWW www = new WWW(url);
		
		yield return www;
		
		//A failed download is neither shown nor saved, so the image is loaded again the next time
		if (!string.IsNullOrEmpty(www.error))
		{
			yield break;
		}

		www.LoadImageIntoTexture(newTexture);
		
		Sprite NewSprite = Sprite.Create(newTexture, new Rect(0, 0, size.x, size.y), new Vector2(0.5f, 0.5f), 100.0f);
		
		// Only a sprite with a live target is cached, so a load whose target was destroyed
		// downloads again next time.
		if (target != null)
		{
			SavedImages[url] = NewSprite;
			target.GetComponent<Image>().sprite = NewSprite;
		}
	}
}
