/*
 * Shows a tale's thumbnail on this slide's Image. It takes the sprite from a shared cache keyed by
 * the tale id as a string, or else downloads the image in a coroutine, turns it into an 803 by 647
 * sprite and stores that sprite in the cache. The caller sets the public fields before calling
 * LoadStuff.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ComingSoonImageBehaviour : MonoBehaviour {
	
	public int TaleId;
	public string Url;
	public string ReleaseDate;
	public string TaleTitle;
	public string TaleSubtitle;
	
	public void LoadStuff() {
		if (AppMaster.Config.ComingSoonImages.ContainsKey(TaleId.ToString())) {
			gameObject.GetComponent<Image>().sprite = AppMaster.Config.ComingSoonImages[TaleId.ToString()];
		} else {
			StartCoroutine("LoadMyImage");
		}
	}

	IEnumerator LoadMyImage() {
		Debug.Log(Url);
		Texture2D newTexture = new Texture2D(803, 647, (AppMaster.Config.platform == "ios" ? TextureFormat.ARGB32 : TextureFormat.ARGB32), false);

		using (WWW www = new WWW(Url)) {
			yield return www;

			// A failed download leaves the slide and the cache as they were, so a later opening tries again.
			if (!string.IsNullOrEmpty(www.error)) {
				yield break;
			}
			www.LoadImageIntoTexture(newTexture);
		}
		// The rect covers the whole 803 by 647 texture, with the pivot at its centre and 100
		// pixels per unit.
		Sprite MyImage = Sprite.Create(newTexture, new Rect(0,0,803,647), new Vector2(0.5f, 0.5f), 100);
		
		gameObject.GetComponent<Image>().sprite = MyImage;
		
		// Two slides for the same tale can download at the same time, so the key check keeps the
		// second one from adding that id again.
		if (!AppMaster.Config.ComingSoonImages.ContainsKey(TaleId.ToString())) {
			AppMaster.Config.ComingSoonImages.Add(TaleId.ToString(), MyImage);
		}
	}
}
