// Stand-in for the Unity engine: assets in one plain text format (asset bundles and Resources),
// legacy Animation, Animator, silent AudioSource, WWW over HttpClient and the bundle cache, written
// from the game's calls. No rendering and no audio output.
//
// The asset format: a file holds assets, each starting with a header line "@TYPE NAME ARGS...",
// its body being the lines up to the next line starting with '@'. Types: TextAsset (body = text),
// AudioClip LENGTH, Texture2D W H and Sprite W H (blank), AnimatorController (body lines
// "TRIGGER LENGTH MESSAGE@TIME ...": the messages are sent to the animator's object after TIME
// seconds; a state named "entry" plays once when the animator first runs, one named "default"
// whenever no other state plays). Resources.Load(path) reads Resources.Root/path.txt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	/// <summary>
	/// Holds assets parsed from the plain text format by AssetBundle.Parse, which both
	/// Resources.Load and WWW downloads feed; textures carry only a size and clips only a length.
	/// Animator, Animation and AudioSource advance only when something calls their ITicking.Tick. A
	/// WWW request counts as done only after WaitForPending has seen its task finish, so it is
	/// never done in the frame it was made.
	/// </summary>
	public class TextAsset : Object {
		public string text;
	}

	public class AudioClip : Object {
		public float length;
	}

	public enum TextureFormat { ARGB32, RGB24, RGBA32 }

	public class Texture : Object {
		public int width;
		public int height;
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// The format and mipmap arguments are dropped, whereas a Unity texture keeps its format.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
	}

	public class Sprite : Object {
		public Texture2D texture;
		public Rect rect;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) {
			// Pivot and pixelsPerUnit are ignored; a Unity sprite keeps both.
			return new Sprite { texture = texture, rect = rect, name = texture == null ? string.Empty : texture.name };
		}
	}

	public class RuntimeAnimatorController : Object {
		internal Dictionary<string, float> lengths = new Dictionary<string, float>();
		internal Dictionary<string, List<KeyValuePair<float, string>>> messages = new Dictionary<string, List<KeyValuePair<float, string>>>();
	}

	public class AssetBundle : Object {
		internal List<Object> assets = new List<Object>();

		/// <summary>Reads the plain asset format.</summary>
		public static AssetBundle Parse(string text) {
			AssetBundle bundle = new AssetBundle();
			string[] head = null;
			StringBuilder body = new StringBuilder();
			foreach (string line in (text + "\n@").Replace("\r", string.Empty).Split('\n')) {
				if (!line.StartsWith("@")) {
					if (head != null) body.Append(line).Append('\n');
					continue;
				}
				if (head != null) bundle.assets.Add(MakeAsset(head, body.ToString().TrimEnd('\n')));
				head = line.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				body.Clear();
			}
			return bundle;
		}

		static Object MakeAsset(string[] head, string body) {
			Func<int, float> arg = i => head.Length > i ? float.Parse(head[i], CultureInfo.InvariantCulture) : 0;
			string name = head.Length > 1 ? head[1] : string.Empty;
			switch (head.Length > 0 ? head[0] : string.Empty) {
				case "TextAsset": return new TextAsset { name = name, text = body };
				case "AudioClip": return new AudioClip { name = name, length = arg(2) };
				case "Texture2D":
				case "Sprite": return new Texture2D((int)arg(2), (int)arg(3)) { name = name };
				case "AnimatorController":
					RuntimeAnimatorController controller = new RuntimeAnimatorController { name = name };
					foreach (string line in body.Split('\n')) {
						string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length < 2) continue;
						controller.lengths[parts[0]] = float.Parse(parts[1], CultureInfo.InvariantCulture);
						controller.messages[parts[0]] = parts.Skip(2).Select(p => p.Split('@'))
							.Select(p => new KeyValuePair<float, string>(float.Parse(p[1], CultureInfo.InvariantCulture), p[0])).ToList();
					}
					return controller;
			}
			return new Object { name = name };
		}

		internal Object Find(string assetName, Type type) {
			foreach (Object asset in assets) {
				if (assetName != null && asset.name != assetName) continue;
				if (type.IsInstanceOfType(asset)) return asset;
				if (type == typeof(Sprite) && asset is Texture2D) return Sprite.Create((Texture2D)asset, new Rect(0, 0, ((Texture2D)asset).width, ((Texture2D)asset).height), Vector2.zero);
			}
			return null;
		}

		public Object LoadAsset(string assetName, Type type) { return Find(assetName, type); }

		public AssetBundleRequest LoadAssetAsync(string assetName, Type type) {
			// The request is done at once, whereas Unity's may take several frames to finish.
			return new AssetBundleRequest { asset = Find(assetName, type), isDone = true };
		}

		public void Unload(bool unloadAllLoadedObjects) {
			// The argument is ignored, and only this bundle's list is cleared, so assets already
			// handed out stay usable.
			assets.Clear();
		}
	}

	public class AssetBundleRequest : AsyncOperation {
		public Object asset;
	}

	public static class Resources {
		/// <summary>The game's Resources folder, set by the host.</summary>
		public static string Root = "Resources";

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type type) {
			string file = Path.Combine(Root, path + ".txt");
			return File.Exists(file) ? AssetBundle.Parse(File.ReadAllText(file)).Find(null, type) : null;
		}

		/// <summary>
		/// Finishes at once and frees nothing, unlike Unity, which releases assets that are no
		/// longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
	}

	public static class Caching {
		/// <summary>The folder downloaded bundles are kept in, set by the host.</summary>
		public static string Folder = Path.Combine(Path.GetTempPath(), "standin-cache");
		public static bool ready = true;

		internal static string FileFor(string url, int version) {
			return Path.Combine(Folder, Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version);
		}

		public static bool IsVersionCached(string url, int version) { return File.Exists(FileFor(url, version)); }

		public static bool CleanCache() {
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			return true;
		}
	}

	public class WWW : AsyncOperation, IDisposable {
		static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		static List<WWW> pending = new List<WWW>();
		Task task;
		byte[] data;
		string failure;
		string cacheFile;
		public string url;

		public WWW(string url) : this(url, null) { }

		WWW(string url, string cacheFile) {
			this.url = url;
			this.cacheFile = cacheFile;
			if (cacheFile != null && File.Exists(cacheFile)) {
				data = File.ReadAllBytes(cacheFile);
				task = Task.CompletedTask;
			}
			else if (url.StartsWith("file://")) {
				string file = url.Substring(7);
				task = Task.CompletedTask;
				if (File.Exists(file)) data = File.ReadAllBytes(file);
				else failure = "Couldn't open file " + file;
			}
			else if (Application.internetReachability == NetworkReachability.NotReachable) {
				failure = "Could not resolve host: no internet";
				task = Task.CompletedTask;
			}
			else {
				task = Fetch();
			}
			lock (pending) pending.Add(this);
		}

		async Task Fetch() {
			try {
				HttpResponseMessage answer = await client.GetAsync(url);
				byte[] bytes = await answer.Content.ReadAsByteArrayAsync();
				if (!answer.IsSuccessStatusCode) failure = (int)answer.StatusCode + " " + answer.ReasonPhrase;
				else {
					if (cacheFile != null) {
						Directory.CreateDirectory(Caching.Folder);
						File.WriteAllBytes(cacheFile, bytes);
					}
					data = bytes;
				}
			}
			catch (Exception e) {
				failure = e.Message;
			}
		}

		/// <summary>
		/// Lets the requests made in the last frame arrive, in real time, before the next frame: a
		/// request is done from the frame after it was made, whenever its answer came.
		/// </summary>
		internal static void WaitForPending() {
			WWW[] waiting;
			lock (pending) {
				waiting = pending.ToArray();
				pending.Clear();
			}
			if (waiting.Length > 0) Task.WaitAll(waiting.Select(w => w.task).ToArray(), TimeSpan.FromSeconds(15));
			foreach (WWW w in waiting) {
				if (w.task.IsCompleted) w.arrived = true;
				else lock (pending) pending.Add(w);
			}
		}

		bool arrived;
		public override bool isDone { get { return arrived; } }
		public override float progress { get { return isDone ? 1 : 0; } }
		public string error { get { return isDone ? failure : null; } }
		public string text { get { return data == null ? string.Empty : Encoding.UTF8.GetString(data); } }
		public AssetBundle assetBundle { get { return failure == null && data != null ? AssetBundle.Parse(text) : null; } }

		public void LoadImageIntoTexture(Texture2D texture) {
			// Only the name is set, and the texture keeps its size. Unity instead loads the
			// downloaded image's pixels and resizes the texture to fit them.
			texture.name = url;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version) {
			return new WWW(url, Caching.FileFor(url, version));
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty).Replace("%20", "+"); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString((s ?? string.Empty).Replace("+", " ")); }

		public void Dispose() { }
	}

	public class AudioSource : Behaviour, ITicking {
		public AudioClip clip;
		public float volume = 1;
		public float time;
		public bool isPlaying;

		public void Play() {
			if (clip == null) return;
			if (time >= clip.length) time = 0;
			isPlaying = true;
		}

		public void Pause() { isPlaying = false; }

		public void Stop() {
			isPlaying = false;
			time = 0;
		}

		void ITicking.Tick(float deltaTime) {
			if (!isPlaying || clip == null || !enabled) return;
			time += deltaTime;
			if (time >= clip.length) Stop();
		}
	}

	/// <summary>
	/// A trigger that the controller names plays its clip, sending the clip's messages at their
	/// times; a controller's "default" entry is the base state, played in a loop between clips.
	/// </summary>
	public class Animator : Behaviour, ITicking {
		public float speed = 1;
		public RuntimeAnimatorController runtimeAnimatorController;
		HashSet<string> triggers = new HashSet<string>();
		List<KeyValuePair<float, string>> events = new List<KeyValuePair<float, string>>();
		string state;
		bool entered;
		float stateTime;
		float stateLength;

		/// <summary>A trigger the controller does not name is kept, as Unity keeps an unused trigger.</summary>
		public void SetTrigger(string trigger) {
			if (runtimeAnimatorController == null || !runtimeAnimatorController.lengths.ContainsKey(trigger)) triggers.Add(trigger);
			else Play(trigger);
		}

		void Play(string trigger) {
			triggers.Remove(trigger);
			state = trigger;
			stateTime = 0;
			stateLength = runtimeAnimatorController.lengths[trigger];
			events = runtimeAnimatorController.messages[trigger].ToList();
		}

		public void ResetTrigger(string trigger) { triggers.Remove(trigger); }

		/// <summary>Host and tests: a trigger set and not used yet.</summary>
		public bool HasTrigger(string trigger) { return triggers.Contains(trigger); }

		void ITicking.Tick(float deltaTime) {
			if (!enabled || runtimeAnimatorController == null) return;
			if (!entered) {
				entered = true;
				if (state == null && runtimeAnimatorController.lengths.ContainsKey("entry")) Play("entry");
			}
			if (state == null && runtimeAnimatorController.lengths.ContainsKey("default")) Play("default");
			if (state == null) return;
			stateTime += deltaTime * speed;
			foreach (KeyValuePair<float, string> e in events.Where(x => x.Key <= stateTime).ToList()) {
				events.Remove(e);
				gameObject.SendMessage(e.Value, null, SendMessageOptions.DontRequireReceiver);
			}
			if (events.Count == 0 && stateTime >= stateLength) state = null;
		}
	}

	public class AnimationCurve {
		float t0, v0, t1, v1;
		bool ease;

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			return new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd, ease = true };
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			return new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };
		}

		public float Evaluate(float time) {
			float s = t1 <= t0 ? 1 : Math.Clamp((time - t0) / (t1 - t0), 0, 1);
			if (ease) s = s * s * (3 - 2 * s);
			return v0 + (v1 - v0) * s;
		}

		internal float End { get { return t1; } }
	}

	public class AnimationEvent {
		public float time;
		public string functionName;
	}

	public class AnimationClip : Object {
		public bool legacy;
		internal List<KeyValuePair<string, AnimationCurve>> curves = new List<KeyValuePair<string, AnimationCurve>>();
		internal List<AnimationEvent> events = new List<AnimationEvent>();

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) {
			// The path and type are ignored, so the curve always drives this object's own
			// RectTransform or SpriteRenderer by property name, where Unity binds it to the given
			// child and component.
			curves.Add(new KeyValuePair<string, AnimationCurve>(propertyName, curve));
		}

		public void AddEvent(AnimationEvent e) { events.Add(e); }

		public float length { get { return curves.Select(c => c.Value.End).Concat(events.Select(e => e.time)).DefaultIfEmpty(0).Max(); } }
	}

	public class AnimationState {
		public AnimationClip clip;
		public string name;
		public float speed = 1;
		public float time;
		internal bool playing;
	}

	public class Animation : Behaviour, ITicking, IEnumerable {
		List<AnimationState> states = new List<AnimationState>();

		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.ToList().GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName) {
			RemoveClip(newName);
			clip.name = newName;
			states.Add(new AnimationState { clip = clip, name = newName });
		}

		public void RemoveClip(string clipName) { states.RemoveAll(s => s.name == clipName); }

		public bool Play(string name) {
			AnimationState state = this[name];
			if (state == null) return false;
			state.time = 0;
			state.playing = true;
			Apply(state);
			return true;
		}

		public bool IsPlaying(string name) { return this[name] != null && this[name].playing; }

		public void Stop() {
			foreach (AnimationState s in states) s.playing = false;
		}

		public void Sample() {
			foreach (AnimationState s in states) Apply(s);
		}

		void ITicking.Tick(float deltaTime) {
			foreach (AnimationState s in states.Where(x => x.playing).ToList()) {
				float before = s.time;
				s.time = float.IsInfinity(s.speed) ? s.clip.length : s.time + deltaTime * s.speed;
				if (s.time >= s.clip.length) {
					s.time = s.clip.length;
					s.playing = false;
				}
				Apply(s);
				foreach (AnimationEvent e in s.clip.events.Where(x => x.time > before && x.time <= s.time || before == 0 && x.time == 0)) {
					gameObject.SendMessage(e.functionName);
				}
			}
		}

		void Apply(AnimationState s) {
			RectTransform rt = gameObject.GetComponent<RectTransform>();
			foreach (KeyValuePair<string, AnimationCurve> curve in s.clip.curves) {
				float v = curve.Value.Evaluate(s.time);
				string[] parts = curve.Key.Split('.');
				char axis = parts[1][0];
				switch (parts[0]) {
					case "localPosition": rt.localPosition = With(rt.localPosition, axis, v); break;
					case "localScale": rt.localScale = With(rt.localScale, axis, v); break;
					case "m_AnchoredPosition": rt.anchoredPosition = With(rt.anchoredPosition, axis, v); break;
					case "m_SizeDelta": rt.sizeDelta = With(rt.sizeDelta, axis, v); break;
					case "localRotation":
						Quaternion q = rt.localRotation;
						if (axis == 'x') q.x = v; else if (axis == 'y') q.y = v; else if (axis == 'z') q.z = v; else q.w = v;
						rt.localRotation = q;
						break;
					case "m_Color":
						SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
						if (sr != null) sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, v);
						break;
				}
			}
		}

		static Vector3 With(Vector3 vector, char axis, float v) {
			if (axis == 'x') vector.x = v; else if (axis == 'y') vector.y = v; else vector.z = v;
			return vector;
		}
	}
}
