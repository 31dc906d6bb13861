/*
 * Drives a talking parrot character: it plays voice clips loaded from an asset bundle, turns each
 * clip's JSON talk sequence into a queue of mouth-shape animator triggers with per-step speeds,
 * and runs idle animations after a spell without talking. sayLine fills currentLine and
 * currentSpeed. Animator events relayed by ParrotAnimationBehaviour call StartAnimation to fire
 * the head trigger and AnimationEnd to pop it. When the queue empties, endCallback runs after
 * callbackDelay. PlaySound returns early until SetConfig has set Config, and background music
 * fades out while a main clip plays.
 */
using System;
using UnityEngine;
using SimpleJSON;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


public class Parrot : MonoBehaviour {

	/// <summary>
	/// Set once the tapTale sound has played; after that sayTaleTitle no longer queues that hint.
	/// </summary>
	private bool explainedTaleTap = false;

	GameObject ParrotObject;
	/// <summary>
	/// Lazy lookup: the object is found by name on first use, and again whenever the cached
	/// reference is destroyed, because Unity's bool conversion treats a destroyed object as false.
	/// </summary>
	GameObject ParrotGO {
		get { if ( !ParrotObject ) ParrotObject = GameObject.Find ("Parrot"); return ParrotObject; }
	}

	GameObject ParrotLayerTop;
	GameObject ParrotLT {
		get { if ( !ParrotLayerTop ) ParrotLayerTop = GameObject.Find("ParrotLayerTop"); return ParrotLayerTop; }
	}

	GameObject ParrotLayerBottom;
	GameObject ParrotLB {
		get { if ( !ParrotLayerBottom ) ParrotLayerBottom = GameObject.Find("ParrotLayerBottom"); return ParrotLayerBottom; }
	}

	public Dictionary<String, AudioClip> sounds = new Dictionary<String, AudioClip> ();
	/// <summary>
	/// Queue of mouth trigger names for the current line, with index 0 as the entry playing.
	/// currentSpeed runs in parallel and may be empty, which means speed 1.
	/// </summary>
	List<String> currentLine = new List<String>();
	List<float> currentSpeed = new List<float>();
	/// <summary>
	/// True while the queue head has not been fired yet. StartAnimation sets it false when it fires
	/// the head, and AnimationEnd sets it true when it pops the head, so each pair of events
	/// advances the queue by one entry.
	/// </summary>
	bool hasBeenRemoved = true;

	int fps = 25;
	/// <summary>
	/// Frame counts of each mouth animation at fps frames per second; sayLine sums them to estimate
	/// the unscaled length of a sequence. A name missing from this table makes sayLine throw
	/// KeyNotFoundException.
	/// </summary>
	Dictionary<String, int> soundsLengths = new Dictionary<String, int>() {
		{ "mbp", 9 },
		{ "ah", 11 },
		{ "eh", 16 },
		{ "cons", 9 },
		{ "vowel", 20 },
		{ "pause", 5 },
	};

	public Action endCallback;
	public float callbackDelay;

	/// <summary>
	/// Every trigger that ResetTriggers clears; PlayAnimation sets a trigger only if it is listed
	/// here.
	/// </summary>
	List<String> Triggers = new List<String>() {
		"mbp",
		"ah",
		"eh",
		"cons",
		"vowel",
		"pause",
		"resetAnimation",
		"disappearing",
		"lookArround",
		"wingsPicking",
		"scratching",
		"yawning",
		"waving",
		"turnArround",
		"disappearingHouse",
		"wavingStart",
		"onlyWaving",
	};

	/// <summary>
	/// Pool that PlayRandomIdle draws from. Its redraw loop needs at least two entries to find one
	/// that differs from the last pick.
	/// </summary>
	List<String> IdleAnimations = new List<String>() {
		"disappearing",
		"lookArround",
		"wingsPicking",
		"scratching",
		"yawning",
		"onlyWaving",
	};

	String LastIdleAnimation = String.Empty;

	/// <summary>
	/// Seconds between idle animations while the IdlingTimeout loop runs.
	/// </summary>
	public int IdlingTimeoutSeconds = 10;

	/// <summary>
	/// True from the first StartAnimation of a line until AnimationEnd empties the queue;
	/// PlayAnimation does nothing in that span.
	/// </summary>
	private bool CurrentlyTalking;

	/// <summary>
	/// Last ambient sound id and variant, which PlaySound uses to avoid repeating a variant; any
	/// non-ambient PlaySound clears both.
	/// </summary>
	private String LastAmbientSoundPlayed = String.Empty;
	private int LastAmbientSoundRandomId = 0;
	/// <summary>
	/// Set when a callback must fire but no talk sequence will drive AnimationEnd; a timer
	/// coroutine then runs the callback after the clip length.
	/// </summary>
	private bool CheckForEndOfSound = false;

	/// <summary>
	/// Set by PlayAnimation and run once by PlayAnimationCallback when an idle animation finishes.
	/// </summary>
	public Action AnimationCallback;
	public String CurrentAnimatorController = String.Empty;

	// Use this for initialization
	void Start () {
		// Clears stale triggers and empties the queue. StopLine also stops the main audio source
		// and all coroutines on this component.
		ResetTriggers ();
		StopLine ();
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Stops any pending fade-in by name before fading out, so a newer clip's timer replaces an
	/// older one. The fade-in is scheduled only when no game is active, so during a game the
	/// background stays faded.
	/// </summary>
	public void FadeOutBackground (float secondsBeforeFadeIn) {
		base.StopCoroutine ("FadeInBackground");
		AppMaster.Instance.FadeBackgroundAudio (false);
		if ( !AppMaster.GameIsActive ) {
			base.StartCoroutine ("FadeInBackground", secondsBeforeFadeIn);
		}
	}

	private IEnumerator FadeInBackground (float seconds) {
		yield return new WaitForSeconds (seconds);
		// Skips the fade-in while the main audio source is still playing.
		if ( !AppMaster.MainSound.GetComponent<AudioSource> ().isPlaying )
			AppMaster.Instance.FadeBackgroundAudio (true);
	}

	public void AnimationEnd () {
		// Pops the head only if StartAnimation fired it, so a repeated end event doesn't drop an
		// extra entry.
		if (currentLine.Count > 0 && !hasBeenRemoved) {
			currentLine.RemoveAt (0);
			currentSpeed.RemoveAt (0);
			hasBeenRemoved = true;
		}

		if (currentLine.Count == 0) {
			ResetTriggers ();
			// `is Action` is false for null, so this runs only when a callback was set. The field
			// is cleared right after the coroutine starts, so a later empty queue can't schedule
			// it again.
			if ( this.endCallback is Action ) {
				base.StartCoroutine (this.DelayCallback (this.endCallback, this.callbackDelay));
				endCallback = null;
				callbackDelay = 0f;
			}
			this.CurrentlyTalking = false;
			this.ResetIdlingTimeout ();
		}
	}

	/// <summary>
	/// Runs on this component, so StopLine or StopGracefully cancels a callback that is still
	/// waiting.
	/// </summary>
	private IEnumerator DelayCallback (Action callback, float delay = 0f) {
		yield return new WaitForSeconds (delay);
		callback ();
	}



	/// <summary>
	/// Fires the head trigger only when it has not fired yet, so repeated start events during one
	/// animation don't retrigger it. The speed comes from the parallel currentSpeed entry, or is 1
	/// when the line was given no duration.
	/// </summary>
	public void StartAnimation () {
		if (currentLine.Count > 0) {
			this.CurrentlyTalking = true;

			if (hasBeenRemoved) {
				hasBeenRemoved = false;
				ParrotGO.GetComponent<Animator> ().SetTrigger (currentLine[0]);
				if ( currentSpeed.Count > 0 )  ParrotGO.GetComponent<Animator> ().speed = currentSpeed[0];
				else ParrotGO.GetComponent<Animator> ().speed = 1f;
			}
		}
	}

	public JSONNode Config;
	/// <summary>
	/// Starts one async load per clip; sounds fills in over later frames, so lookups made right
	/// after this call may miss and fall back to the dummy sound. The loads run on AppMaster.Config,
	/// so StopLine's StopAllCoroutines does not cancel them.
	/// </summary>
	public void SetConfig(AssetBundle bundle, JSONNode config) {
		// Config keys other than items map to variant ids, and only variants flagged main_app are
		// loaded, named SoundId_variant (tapCharacter with variant 2 gives tapCharacter_2). The
		// items key yields two names per item, for its tap and unlock clips, both variant 1.
		this.Config = config;
		List<String> files = new List<String> ();
		foreach ( string SoundId in config.Keys ) {

			if ( SoundId != "items" ) {
				foreach ( string rand in config[SoundId].Keys ) {
					if ( config[SoundId][rand]["main_app"].AsBool ) {
						files.Add (SoundId + "_" + rand);
					}
				}
			} else {
				foreach ( string item in config[SoundId].Keys ) {
					files.Add ("item_" + item + "_tap_1");
					files.Add ("item_" + item + "_unlock_1");
				}
			}
		}
		foreach ( string file in files ) {
			AppMaster.Config.StartCoroutine (ExtractSoundsFromBundle (bundle, file));
		}
	}

	private IEnumerator ExtractSoundsFromBundle(AssetBundle bundle, string file) {
		// Loads the clip asynchronously by asset name; the yield waits until the request
		// completes.
		AssetBundleRequest request = bundle.LoadAssetAsync(file, typeof(AudioClip));
		yield return request;
		AudioClip sound = request.asset as AudioClip;
		// Dictionary.Add throws if the same file name is loaded twice, e.g. if SetConfig runs
		// again with the same bundle. A clip missing from the bundle is left out, so the dummy
		// sound plays for it.
		if ( sound != null ) sounds.Add (file, sound);
	}

	/// <summary>
	/// Parses a talk sequence into animation names and speeds and replaces the queue. Each entry is
	/// a name, optionally followed by -speed: 'ah-1.5' gives ah at 1.5. Speeds over 2 are capped at
	/// 2, and an unparsable suffix leaves the speed at 0 from TryParse.
	/// </summary>
	public void sayLine(JSONNode line, float duration = -1)
	{
		// Stopping idling fires resetAnimation, marks the head as unfired and moves the parrot
		// back to the bottom layer before the new line starts.
		StopIdling ();

		if ( !AppMaster.Config.AnimationsEnabled ) {
			AppMaster.Parrot.setSlowAnimation ();
		}

		int frames = 0;
		var animationNames = new List<String> ();
		var animationSpeeds = new List<float> ();
		var totalSpeed = 0f;
		foreach (JSONNode node in line.Childs) {
			string animationName = node.Value.ToString ();
			float animationSpeed = 1f;
			int pos = animationName.IndexOf('-');
			if ( pos != -1 ) {
				float.TryParse(animationName.Substring ( pos+1 ), System.Globalization.NumberStyles.Float, AppMaster.CI, out animationSpeed);
				animationSpeed = animationSpeed > 2 ? 2f : animationSpeed;
				animationName = animationName.Substring (0, pos);
			}
			animationName = animationName.Trim ();
			animationSpeeds.Add (animationSpeed);
			totalSpeed += animationSpeed;
			animationNames.Add (animationName);
			// frames sums the table lengths: [mbp, ah, pause] is 9+11+5 = 25 frames, which is one
			// second at 25 fps.
			frames += soundsLengths[animationName];
		}

		float normal_speed = 1f;
		currentSpeed.Clear ();
		// With a duration, the speeds are scaled to the clip. Example: ah and eh-2 are 27 frames,
		// or 1.08 s, over a 2 s clip. totalSpeed is 3, avg_speed is 2/3 and normal_speed is 0.54.
		// ah gets 0.54/(2/3) = 0.81 and eh gets 0.54/(4/3) = 0.405. Without a duration,
		// currentSpeed stays empty.
		if ( duration > 0 ) {
			var avg_speed = line.Count / totalSpeed;
			var original_seconds = (float)frames / (float)this.fps;
			normal_speed = original_seconds / duration;
			foreach (float animationSpeed in animationSpeeds) {
				float relativeSpeed = avg_speed * animationSpeed;
				float animatorSpeed = normal_speed / relativeSpeed;
				currentSpeed.Add (animatorSpeed);
			}
		}

		// Replaces the list object rather than clearing it. StopIdling already set hasBeenRemoved,
		// so the next StartAnimation event fires entry 0.
		currentLine = animationNames;

		// Clears the recorded idle controller; ParrotAnimationBehaviour reapplies the layout
		// whenever this is anything but disappearing.
		AppMaster.ParrotCurrentAnimatorController = String.Empty;
	}

	/// <summary>
	/// Animates the title sequence against the supplied clip's length, then plays the clip. In a
	/// single-tale setup the end callback starts the tutorial. Otherwise, until tapTale has played,
	/// the end callback queues that hint. When neither branch applies, any existing endCallback is
	/// kept.
	/// </summary>
	public void sayTaleTitle (JSONNode line, AudioClip soundFile) {
		sayLine (line, soundFile.length);
		if ( AppMaster.Config.is_single_tale ) {
			endCallback = () => {
				GameObject.FindGameObjectWithTag("ScriptController").GetComponent<Controller_singleTale> ().sayTutorial ();
			};
		} else if ( !explainedTaleTap ) {
			endCallback = () => {
				this.PlaySound ("tapTale");
			};
		}
		AppMaster.MainSound.GetComponent<AudioSource> ().GetComponent<AudioSource> ().clip = soundFile;
		AppMaster.MainSound.GetComponent<AudioSource> ().Play ();
		// The background fade-in is scheduled 0.4 s after the clip would end.
		FadeOutBackground ( AppMaster.MainSound.GetComponent<AudioSource> ().clip.length + 0.4f );
	}

	/// <summary>
	/// Item clips always use variant 1 and the item's tap or unlock talk sequence. For itemName
	/// ball with unlocking true, it reads items/ball/unlock and plays clip item_ball_unlock_1.
	/// Unlike PlaySound, it does not call StopLine first.
	/// </summary>
	public void PlayItemSound (string itemName, Boolean unlocking = false, float delay = 0f, Action callback = null) {

		endCallback = callback;
		callbackDelay = delay;

		var action = unlocking ? "unlock" : "tap";

		// Read before the fallback check; if the clip is missing, this sequence goes unused.
		var line = Config["items"][itemName][action]["talk"]["sequence"];

		var soundFile = "item_" + itemName + "_" + action + "_1";
		if (!sounds.ContainsKey (soundFile)) {
			var parameters = new Dictionary <string, string> ();
			parameters.Add ("sound", soundFile);
			FTUtilites.LogAnalyticsEvent ("PlayDummySound", parameters);
			// The fallback clip is played without sayLine, so the parrot stays silent-mouthed for
			// the dummy sound; the callback is timed off its length instead.
			soundFile = "dummy" + "_1";
			if ( callback != null ) {
				// dummy_1 has to be in sounds for this lookup. endCallback is cleared so
				// AnimationEnd can't also run the callback.
				base.StartCoroutine (this.DelayCallback (callback, sounds[soundFile].length + delay));
				endCallback = null;
			}
		} else {
			// Goes through AppMaster.Parrot rather than this, so the line is queued on the
			// registered parrot instance.
			AppMaster.Parrot.sayLine (line, sounds [soundFile].length);
		}

		AppMaster.MainSound.GetComponent<AudioSource> ().GetComponent<AudioSource> ().clip = sounds[soundFile];
		AppMaster.MainSound.GetComponent<AudioSource> ().Play ();
		FadeOutBackground ( AppMaster.MainSound.GetComponent<AudioSource> ().clip.length + 0.4f );
	}

	/// <summary>
	/// Plays one variant of a sound id, in this order: StopLine cancels speech and every coroutine
	/// on this component, the callback is stored, a variant is chosen, a missing clip falls back to
	/// dummy variant 1, the talk sequence is queued or an end timer is armed, timed callbacks
	/// start, and the clip plays on the main or ambient source.
	/// </summary>
	public void PlaySound (String SoundId, List<Action> callbacks = null, float delay = 0f, Action callback = null, int randomId = 0, bool AmbientSound = false) {
		if ( this.Config == null ) {
			return;
		}
		this.StopLine ();
		this.CheckForEndOfSound = false;
		base.StopCoroutine ("CallbackAfterTheEndOfTheSound");

		if ( SoundId == "tapTale" ) {
			this.explainedTaleTap = true;
		}

		endCallback = callback;
		callbackDelay = delay;

		if ( randomId == 0 ) {
			// Range with int bounds excludes the max, so with N variants this picks 1..N; with one
			// variant it always returns 1.
			randomId = global::UnityEngine.Random.Range ( 1, Config[SoundId].Count + 1 );
		}

		if ( AmbientSound ) {
			//if the same sound as the last one has been issued, and there are more sound options for this sound id, make sure the sound is different
			if ( SoundId == this.LastAmbientSoundPlayed && randomId == this.LastAmbientSoundRandomId && Config[SoundId].Count > 1 ) {
				// Count is at least 2 here, so there is another id to pick.
				while ( randomId == this.LastAmbientSoundRandomId ) {
					randomId = global::UnityEngine.Random.Range ( 1, Config[SoundId].Count + 1 );
				}
			}
			this.LastAmbientSoundPlayed = SoundId;
			this.LastAmbientSoundRandomId = randomId;
		} else {
			// A non-ambient sound clears the memory, so the next ambient sound may repeat the
			// previous one.
			this.LastAmbientSoundRandomId = 0;
			this.LastAmbientSoundPlayed = String.Empty;
		}



		// A missing clip logs the requested id and switches to dummy_1, whose Config entry then
		// supplies the talk sequence and callbacks.
		if (!sounds.ContainsKey (SoundId + "_" + randomId)) {
			var parameters = new Dictionary <string, string> ();
			parameters.Add ("sound", SoundId);
			FTUtilites.LogAnalyticsEvent ("PlayDummySound", parameters);
			SoundId = "dummy";
			randomId = 1;
		}

		JSONNode line = null;
		// With a talk sequence, the callback fires through AnimationEnd once the queue empties.
		// Without one, or without a parrot object, CheckForEndOfSound arms a timer instead.
		if ( Config[SoundId][randomId.ToString ()]["talk"] != null && ParrotGO != null ) {
			line = Config[SoundId][randomId.ToString ()]["talk"]["sequence"];
			sayLine (line, sounds[SoundId + "_" + randomId].length);
		} else if ( endCallback is Action ) {
			CheckForEndOfSound = true;
		}

		//cancel the timeout
		AppMaster.ClearTimeout ();

		//execute callbacks if necessary
		if ( Config[SoundId][randomId.ToString ()]["callbacks"] != null ) {
			// Each child of callbacks is a delay in seconds, parsed with AppMaster.CI and paired
			// by position with the callbacks list. ["0.5", "2"] runs callbacks[0] after 0.5 s and
			// callbacks[1] after 2 s. A count mismatch logs an error and runs none of them.
			int count = Config[SoundId][randomId.ToString ()]["callbacks"].Count;
			if ( callbacks == null || callbacks.Count != count ) {
				Debug.LogError ("Parrot sound: " + SoundId + " uses " + count + " callbacks, while you provided " + (callbacks == null ? 0 : callbacks.Count));
			} else {
				int k = 0;
				foreach (JSONNode callbackDelay in Config[SoundId][randomId.ToString ()]["callbacks"].Childs) {
					base.StartCoroutine (this.DelayCallback (callbacks[k], float.Parse(callbackDelay.Value, AppMaster.CI)) );
					k ++;
				}
			}
		}

		float SoundClipLength = 0f;
		// Checked again after the fallback, since dummy_1 may itself be absent. In that case
		// nothing plays and SoundClipLength stays 0, so an armed timer fires after 0.1 s.
		if ( sounds.ContainsKey ( SoundId + "_" + randomId ) ) {
			//it won't work without casting AudioSource to UnityEngine.Component and after that to AudioSource again,
			//disregarding what GetComponent is suppose to do
			if ( AmbientSound ) {
				((UnityEngine.Component)AppMaster.AmbientSound.GetComponent<AudioSource> ()).GetComponent <AudioSource> ().clip = sounds[SoundId + "_" + randomId];
				AppMaster.AmbientSound.GetComponent<AudioSource> ().Play ();
				// Ambient clips leave the background music as it is.
				SoundClipLength = AppMaster.AmbientSound.GetComponent<AudioSource> ().clip.length;
			} else {
				((UnityEngine.Component)AppMaster.MainSound.GetComponent<AudioSource> ()).GetComponent <AudioSource> ().clip = sounds[SoundId + "_" + randomId];
				AppMaster.MainSound.GetComponent<AudioSource> ().Play ();
				SoundClipLength = AppMaster.MainSound.GetComponent<AudioSource> ().clip.length;
				FadeOutBackground ( SoundClipLength + 0.4f );
			}
		}

		if ( this.CheckForEndOfSound ) {
			// Started by name so that PlaySound can stop it by name.
			base.StartCoroutine ("CallbackAfterTheEndOfTheSound", SoundClipLength);
		}
	}

	/// <summary>
	/// Waits 0.1 s past the clip length, then runs whatever endCallback holds at that moment.
	/// </summary>
	private IEnumerator CallbackAfterTheEndOfTheSound (float SoundClipLength) {
		yield return new WaitForSeconds ( SoundClipLength + 0.1f );
		if ( this.endCallback is Action )
			this.endCallback ();
		this.CheckForEndOfSound = false;
	}



	/// <summary>
	/// Random.Range(1, 3) returns 1 or 2. With animations on, that gives an even chance of the tap
	/// sound or an idle animation; with animations off, the sound always plays.
	/// </summary>
	public void ClickParrot () {
		ResetIdlingTimeout ();
		if ( !AppMaster.Config.AnimationsEnabled || global::UnityEngine.Random.Range (1, 3) == 1 ) {
			PlaySound("tapCharacter");
		} else {
			PlayRandomIdle ();
		}
	}

	public void ResetTriggers () {
		foreach (var trig in Triggers) {
			ParrotGO.GetComponent<Animator> ().ResetTrigger (trig);
		}
	}

	/// <summary>
	/// Redraws until the pick differs from the last one. In the characterHouse scene, disappearing
	/// becomes disappearingHouse, but the stored last pick keeps the unsuffixed name.
	/// </summary>
	public void PlayRandomIdle () {
		if ( ParrotGO && AppMaster.Config.AnimationsEnabled ) {
			ParrotGO.GetComponent<Animator> ().ResetTrigger ("resetAnimation");
			string anim = LastIdleAnimation;
			while ( anim == LastIdleAnimation ) {
				anim = IdleAnimations [ global::UnityEngine.Random.Range(0, IdleAnimations.Count) ];
			}
			LastIdleAnimation = anim;
			if ( anim == "disappearing" && Application.loadedLevelName == "characterHouse" ) {
				anim += "House";
			}
			PlayAnimation (anim);
		}
	}

	/// <summary>
	/// Switches to the slow controller only if it was loaded; otherwise the current controller
	/// stays.
	/// </summary>
	public void setSlowAnimation() {
		if ( AppMaster.Config.ParrotAnimations.ContainsKey ( "Parrot_slow" ) )
			ParrotGO.GetComponent<Animator> ().runtimeAnimatorController = AppMaster.Config.ParrotAnimations ["Parrot_slow"];
	}

	public void setFastAnimation() {
		if ( AppMaster.Config.ParrotAnimations.ContainsKey ( "Parrot_waving" ) )
			ParrotGO.GetComponent<Animator> ().runtimeAnimatorController = AppMaster.Config.ParrotAnimations ["Parrot_waving"];
	}

	/// <summary>
	/// Ignored while talking or while a game is active. Maps the animation to a controller name:
	/// wavingStart, turnArround and waving share wavingStart, onlyWaving uses waving, and both
	/// disappearing variants use disappearing. It then swaps in Parrot_&lt;name&gt;, or returns
	/// with no effect if that controller isn't loaded.
	/// </summary>
	public void PlayAnimation (String AnimationId, Action callback = null) {
		if ( !this.CurrentlyTalking && !AppMaster.GameIsActive ) {
			string AnimatorController = String.Empty;
			if ( AnimationId == "wavingStart" || AnimationId == "turnArround" || AnimationId == "waving" ) {
				AnimatorController = "wavingStart";
			} else if ( AnimationId == "onlyWaving" ) {
				AnimatorController = "waving";
			} else if ( AnimationId == "disappearing" || AnimationId == "disappearingHouse" ) {
				AnimatorController = "disappearing";
			} else {
				AnimatorController = AnimationId;
			}

			if ( !AppMaster.Config.ParrotAnimations.ContainsKey ( "Parrot_" + AnimatorController ) ) {
				return;
			}

			AppMaster.ParrotCurrentAnimatorController = AnimatorController;
			ParrotGO.GetComponent<Animator> ().runtimeAnimatorController = AppMaster.Config.ParrotAnimations ["Parrot_" + AnimatorController];
			// After the controller swap, unloads assets that are no longer referenced and forces a
			// garbage collection.
			Resources.UnloadUnusedAssets ();
			GC.Collect ();

			// Only listed triggers are set. This branch also stops any line and all coroutines,
			// resets speed to 1, moves the parrot to the top layer and stores the callback for
			// PlayAnimationCallback.
			if ( Triggers.Contains ( AnimationId ) ) {
				this.StopLine ();
				ParrotGO.GetComponent<Animator> ().speed = 1;

				ParrotGO.GetComponent<Animator> ().SetTrigger (AnimationId);
				MoveParrotToTop();
				AnimationCallback = callback;
			} else {
				Debug.LogWarning ( String.Concat ("Parrot animator does not contain a ", AnimationId, " trigger. Check yo shit before yo wreck yo shit.") );
			}
		}
	}

	/// <summary>
	/// Drops the pending idle callback, marks the queue head as unfired, returns the animator to
	/// its reset state and clears every idle trigger so none is left pending.
	/// </summary>
	public void StopIdling() {
		this.AnimationCallback = null;
		hasBeenRemoved = true;
		ParrotGO.GetComponent<Animator> ().SetTrigger ("resetAnimation");
		foreach (string idle in IdleAnimations) {
			ParrotGO.GetComponent<Animator> ().ResetTrigger (idle);
		}
		MoveParrotToBottom ();
	}

	public void PlayAnimationCallback () {
		if ( this.AnimationCallback is Action ) {
			// The field is cleared before the call, so a callback that starts another animation
			// can store a new one without it being wiped.
			Action callback = AnimationCallback;
			this.AnimationCallback = null;
			callback ();
		}
	}

	/// <summary>
	/// Replaces both lists and stops the main clip and every coroutine on this component, which
	/// includes the idle timer, waiting callbacks and the background fade-in.
	/// </summary>
	public void StopLine()
	{
		currentLine = new List<String>();
		currentSpeed = new List<float>();
		AppMaster.MainSound.GetComponent<AudioSource> ().Stop ();
		StopAllCoroutines ();
	}

	/// <summary>
	/// First of two steps: stops coroutines and starts fading the parrot sound.
	/// FinishStoppingGracefully then clears the queue and the idle callback and stops the main
	/// source.
	/// </summary>
	public void StopGracefully() {
		StopAllCoroutines ();
		AppMaster.Instance.FadeParrotSound (false);
	}

	public void FinishStoppingGracefully() {
		currentLine = new List<String>();
		currentSpeed = new List<float>();
		this.AnimationCallback = null;
		AppMaster.MainSound.GetComponent<AudioSource> ().Stop ();
	}

	public void ResetIdlingTimeout () {
		if ( AppMaster.LevelToLoad == "talePlayer" || AppMaster.Config.is_single_tale ) {
			return; //talePlayer will make characters idle
		}
		// Stopping by name before starting keeps only one idle loop running.
		base.StopCoroutine ("IdlingTimeout");
		this.StartIdlingTimeout ();
	}

	public void StartIdlingTimeout () {
		base.StartCoroutine ("IdlingTimeout");
	}

	/// <summary>
	/// Plays an idle, then starts itself again, so idles repeat every IdlingTimeoutSeconds until
	/// stopped.
	/// </summary>
	private IEnumerator IdlingTimeout() {
		yield return new WaitForSeconds (IdlingTimeoutSeconds);
		this.PlayRandomIdle ();
		this.StartIdlingTimeout ();
	}

	public void MoveParrotToTop() {
		// Reparents under ParrotLayerTop; PlayAnimation calls this, and StopIdling moves the
		// parrot back under ParrotLayerBottom.
		ParrotGO.transform.SetParent ( ParrotLT.transform );
	}

	public void MoveParrotToBottom() {
		ParrotGO.transform.SetParent ( ParrotLB.transform );
	}

}
