using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;
#if UNITY_5_3_OR_NEWER
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
#endif

public class Lipsync : MonoBehaviour {

	public GameObject TextField;
	public GameObject SoundId;
	public GameObject SoundNumber;
	public GameObject SoundTaleId;
	public GameObject SoundItemTap;
	public GameObject SoundItemUnlock;

	public GameObject LipsyncInstance;



	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}

	public void ButtonClicked (string name) {
		string txt = TextField.GetComponent<InputField> ().text;
		string Quote = "\"";
		TextField.GetComponent<InputField> ().text = txt + (txt.Length > 0 ? "," : "") + Quote + name + Quote;
	}

	public void SayIt () {
		string what_to_say = TextField.GetComponent<InputField> ().text;
		string soundName = SoundId.GetComponent<Text> ().text;
		string soundTaleId = SoundTaleId.GetComponent<Text> ().text;
		string soundItemTap = SoundItemTap.GetComponent<Text> ().text;
		string soundItemUnlock = SoundItemUnlock.GetComponent<Text> ().text;

		Debug.Log (what_to_say+" - "+soundName+" - "+soundTaleId+" - "+soundItemTap+" - "+soundItemUnlock);

		if (soundName.Length>0) // Saying the narrator
		{ 
			int soundIndex = Int32.Parse(SoundNumber.GetComponent<Text> ().text);
			Debug.Log (soundName + " - " + soundIndex+" - "+what_to_say);

			if (AppMaster.Parrot.Config [soundName] [soundIndex.ToString()] ["talk"] != null) {
				JSONNode tal = JSON.Parse ("[" + what_to_say + "]");
				AppMaster.Parrot.Config [soundName] [soundIndex.ToString()] ["talk"] ["sequence"] = tal;
			}
			AppMaster.Parrot.PlaySound(soundName, null, 0, null, soundIndex);

		} else if (soundTaleId.Length > 0) { // Saying the Tale Title
			Debug.Log ("TaleTitle - " + soundTaleId);
			JSONNode tal = JSON.Parse ("[" + what_to_say + "]");
			AppMaster.Parrot.sayTaleTitle (tal, AppMaster.Config.taleTitleSounds [soundTaleId]);
		} else if (soundItemTap.Length > 0) { // Saying the Item On Tap
			Debug.Log ("ItemTap - " + soundItemTap);
			if (AppMaster.Parrot.Config ["items"] [soundItemTap] ["tap"] ["talk"] != null) {
				JSONNode tal = JSON.Parse ("[" + what_to_say + "]");
				AppMaster.Parrot.Config ["items"] [soundItemTap] ["tap"] ["talk"] ["sequence"] = tal;
			}
			AppMaster.Parrot.PlayItemSound(soundItemTap);
		} else if (soundItemUnlock.Length > 0) { // Saying the Item on Unlock
			Debug.Log ("ItemUnlock - " + soundItemUnlock);
			if (AppMaster.Parrot.Config ["items"] [soundItemUnlock] ["unlock"] ["talk"] != null) {
				JSONNode tal = JSON.Parse ("[" + what_to_say + "]");
				AppMaster.Parrot.Config ["items"] [soundItemUnlock] ["unlock"] ["talk"] ["sequence"] = tal;
			}
			AppMaster.Parrot.PlayItemSound(soundItemUnlock, true);
		}
	}

	public void SetInstance(string instance) {
		LipsyncInstance.GetComponent<Text> ().text = instance;
	}

	public void ChangeInstance() {
		int InstanceID = int.Parse(LipsyncInstance.GetComponent<Text> ().text);
		Debug.Log ("New Instance for LS");
		Debug.Log (InstanceID);
		FTUtilites.setCookie ("LipsyncInstance", InstanceID);
	}


	public void CopyToClipboard() {
		if (Application.isMobilePlatform) { 
			string txt = TextField.GetComponent<InputField> ().text;
			string soundName = SoundId.GetComponent<Text> ().text;
			string soundTaleId = SoundTaleId.GetComponent<Text> ().text;
			string soundItemTap = SoundItemTap.GetComponent<Text> ().text;
			string soundItemUnlock = SoundItemUnlock.GetComponent<Text> ().text;
			bool save = true ;

			Hashtable answerHash = new Hashtable ();
			answerHash ["text"] = txt;
			answerHash ["instance"] = AppMaster.Config.instanceId;

			if (soundName.Length > 0) {
				int soundIndex = Int32.Parse(SoundNumber.GetComponent<Text> ().text);
				answerHash ["what"] = soundName + " - " + soundIndex;
			} else if (soundTaleId.Length>0) {
				answerHash ["what"] = "Tale title for id: " + soundTaleId;
			} else if (soundItemTap.Length>0) {
				answerHash ["what"] = "Item tap: " + soundItemTap;
			} else if (soundItemUnlock.Length>0) {
				answerHash ["what"] = "Item unlock: " + soundItemUnlock;
			} else {
				save = false;
			}						
			if (save) {
				AppMaster.FTAjax.Get (null, answerHash, "lipsync_save", false);
			}

		}
		else {
			string copyText = TextField.GetComponent<InputField> ().text;
			TextEditor te = new TextEditor();
			te.content = new GUIContent(copyText);
			te.SelectAll();
			te.Copy();
		
		}

	}
}
