// Stand-in for the Unity engine: objects, components, hierarchy, life cycle, coroutines, frame loop
// on simulated time and scene loading, written from the game's calls. No rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object {
		internal bool destroyed;
		string objectName = string.Empty;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull == bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static void Destroy(Object o) {
			if (o != null) Engine.ToDestroy.Add(o);
		}

		public static void DontDestroyOnLoad(Object o) {
			GameObject go = o as GameObject ?? (o as Component)?.gameObject;
			// For an object that is not a root, this stub marks its whole root hierarchy as kept.
			// Unity's DontDestroyOnLoad works only on root objects and logs a warning for others.
			if (go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static Object Instantiate(Object original) {
			return Instantiate(original, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = source.CloneTree(map);
			copy.name = source.name + "(Clone)";
			// Only the position is applied, as localPosition, and the rotation argument is
			// ignored. Unity places the copy at both the given position and the given rotation.
			copy.transform.localPosition = position;
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component && !(pair.Key is Transform)) Engine.CopyFields((Component)pair.Key, (Component)pair.Value, map);
			}
			Engine.Roots.Add(copy);
			if (!Engine.Building) copy.Activate(true);
			return original is GameObject ? copy : map[original];
		}

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Instantiate((Object)original);
		}

		public static Object[] FindObjectsOfType(Type type) {
			return Engine.AllComponents().Where(c => type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy).ToArray();
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		internal bool isPrefab;
		bool active = true;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) {
			this.name = name;
			// Every new GameObject here starts with a RectTransform as its first component, which
			// the transform property returns. Unity gives non-UI objects a plain Transform.
			components.Add(new RectTransform { gameObject = this });
			Engine.Roots.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return !destroyed && active && (transform.parent == null ? InScene : transform.parent.gameObject.activeInHierarchy); } }
		internal bool InScene { get { return !transform.root.gameObject.isPrefab && Engine.Roots.Contains(transform.root.gameObject); } }

		/// <summary>Host only: marks a root object as a prefab asset, outside the scene.</summary>
		public void MakePrefab() {
			isPrefab = true;
		}

		public void SetActive(bool value) {
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Activate(!was);
		}

		internal void Activate(bool on) {
			if (Engine.Building && on) return;
			foreach (GameObject go in SelfAndDescendants().ToList()) {
				if (on && !go.activeInHierarchy) continue;
				foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) {
					if (on) {
						if (!mb.awoken) { mb.awoken = true; mb.Message("Awake"); }
						if (mb.enabled && !go.destroyed) mb.Message("OnEnable");
					} else {
						if (mb.awoken && mb.enabled) mb.Message("OnDisable");
						mb.StopAllCoroutines();
					}
				}
			}
		}

		internal IEnumerable<GameObject> SelfAndDescendants() {
			yield return this;
			foreach (Transform child in transform.children.ToList()) {
				foreach (GameObject go in child.gameObject.SelfAndDescendants()) yield return go;
			}
		}

		public T AddComponent<T>() where T : Component, new() {
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (Engine.ComponentAdded != null) Engine.ComponentAdded(c);
			MonoBehaviour mb = c as MonoBehaviour;
			// While a scene builder runs (Engine.Building), an added behaviour gets no Awake or
			// OnEnable until LoadScene activates the roots after building. Unity sends Awake to a
			// component added to an active object at once.
			if (mb != null && !Engine.Building && activeInHierarchy) {
				mb.awoken = true;
				mb.Message("Awake");
				if (mb.enabled && !destroyed) mb.Message("OnEnable");
			}
			return c;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() {
			return GetComponentsInChildren<T>().FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			return SelfAndDescendants().Where(go => includeInactive || go.activeInHierarchy)
				.SelectMany(go => go.components).Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		}

		public T GetComponentInParent<T>() {
			for (Transform t = transform; t != null; t = t.parent) {
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
			bool received = false;
			foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToList()) {
				received |= mb.Message(methodName, value);
			}
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
		}

		/// <summary>
		/// Only the object's own name is compared, so a path of names split by '/' is matched as a
		/// single name. Unity's GameObject.Find also follows such a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) {
			return Engine.SceneObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}

		public static GameObject FindGameObjectWithTag(string tag) {
			// A tag that no active object carries gives null here, whether or not the tag is
			// defined. Unity throws for a tag that is not defined in the project.
			return Engine.SceneObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.SceneObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
		}

		internal GameObject CloneTree(Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(name);
			Engine.Roots.Remove(copy);
			copy.tag = tag;
			copy.active = active;
			map[this] = copy;
			copy.components.Clear();
			foreach (Component c in components) {
				Component cc = c is Transform ? ((Transform)c).CloneValues() : (Component)Activator.CreateInstance(c.GetType());
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in transform.children) {
				child.gameObject.CloneTree(map).transform.SetParent(copy.transform);
			}
			return copy;
		}

		internal void DestroyNow() {
			if (destroyed) return;
			if (activeInHierarchy) Activate(false);
			foreach (GameObject go in SelfAndDescendants().ToList()) {
				foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList()) if (mb.awoken) mb.Message("OnDestroy");
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			if (transform.parent != null) transform.parent.children.Remove(transform);
			Engine.Roots.Remove(this);
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component {
		bool isEnabled = true;

		public bool enabled {
			get { return isEnabled; }
			set {
				if (isEnabled == value) return;
				isEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && mb.awoken && gameObject.activeInHierarchy) mb.Message(value ? "OnEnable" : "OnDisable");
			}
		}
	}

	public class Coroutine {
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string methodName;
		internal object waitFor;
		internal bool done;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken;
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal MethodInfo FindMethod(string methodName) {
			string key = GetType().FullName + "." + methodName;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m)) {
				for (Type t = GetType(); t != null && m == null; t = t.BaseType) {
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(x => x.Name == methodName && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
				}
				methods[key] = m;
			}
			return m;
		}

		/// <summary>Calls a message method by name, as Unity does; exceptions are logged.</summary>
		internal bool Message(string methodName, object value = null) {
			MethodInfo m = FindMethod(methodName);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			object result = Engine.Guard(() => m.Invoke(this, args));
			if (result is IEnumerator) StartCoroutine((IEnumerator)result);
			return true;
		}

		public Coroutine StartCoroutine(IEnumerator routine) {
			return StartCoroutine(routine, null);
		}

		public Coroutine StartCoroutine(string methodName) {
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value) {
			MethodInfo m = FindMethod(methodName);
			if (m == null) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			return StartCoroutine((IEnumerator)Engine.Guard(() => m.Invoke(this, args)), methodName);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName) {
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { methodName = methodName };
			c.stack.Push(routine);
			coroutines.Add(c);
			Engine.Resume(c);
			return c;
		}

		public void StopCoroutine(string methodName) {
			foreach (Coroutine c in coroutines.Where(x => x.methodName == methodName).ToList()) {
				c.done = true;
				coroutines.Remove(c);
			}
		}

		public void StopAllCoroutines() {
			foreach (Coroutine c in coroutines) c.done = true;
			coroutines.Clear();
		}

		public void Invoke(string methodName, float time) {
			Engine.Schedule(time, this, () => Message(methodName));
		}
	}

	/// <summary>
	/// The frame loop and the host's hooks: the host registers scene builders and steps frames.
	/// </summary>
	public static class Engine {
		internal class Timer { public float at; public Object owner; public Action action; }

		internal static List<GameObject> Roots = new List<GameObject>();
		internal static List<Object> ToDestroy = new List<Object>();
		internal static List<Timer> Timers = new List<Timer>();
		internal static bool Building;
		internal static string PendingLevel;
		internal static AsyncOperation PendingLoad;

		/// <summary>Scene builders by scene name, registered by the host.</summary>
		public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

		/// <summary>Host only: told of each component added, before its Awake, to apply settings.</summary>
		public static Action<Component> ComponentAdded;

		/// <summary>Frames stepped so far.</summary>
		public static int FrameCount;

		internal static IEnumerable<GameObject> SceneObjects() {
			return Roots.Where(r => !r.isPrefab).ToList().SelectMany(r => r.SelfAndDescendants());
		}

		/// <summary>Host only: every object of the scene, in hierarchy order.</summary>
		public static IEnumerable<GameObject> Objects() { return SceneObjects(); }

		internal static IEnumerable<Component> AllComponents() {
			return SceneObjects().SelectMany(go => go.components).Where(c => !c.destroyed).ToList();
		}

		internal static object Guard(Func<object> call) {
			try {
				return call();
			}
			catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
			return null;
		}

		internal static void Guard(Action call) {
			Guard(() => { call(); return null; });
		}

		internal static void Schedule(float delay, Object owner, Action action) {
			Timers.Add(new Timer { at = Time.time + delay, owner = owner, action = action });
		}

		/// <summary>Runs a coroutine until it waits on something that is not done yet.</summary>
		internal static void Resume(Coroutine c) {
			while (!c.done) {
				object w = c.waitFor;
				if (w is WaitForSeconds && Time.time < ((WaitForSeconds)w).until) return;
				if (w is Coroutine && !((Coroutine)w).done) return;
				if (w is AsyncOperation && !((AsyncOperation)w).isDone) return;
				c.waitFor = null;
				IEnumerator top = c.stack.Peek();
				bool more = false;
				try {
					more = top.MoveNext();
				}
				catch (Exception e) {
					Debug.LogException(e);
					c.done = true;
					return;
				}
				if (!more) {
					c.stack.Pop();
					if (c.stack.Count == 0) c.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) {
					c.stack.Push((IEnumerator)y);
					continue;
				}
				if (y is WaitForSeconds) ((WaitForSeconds)y).until = Time.time + ((WaitForSeconds)y).seconds;
				c.waitFor = y;
				if (y == null || y is WaitForSeconds || y is Coroutine || y is AsyncOperation) {
					if (y == null || y is WaitForSeconds) return;
					continue;
				}
				return;
			}
		}

		/// <summary>Loads a scene: unloads the roots not kept, then builds it with the host's builder.</summary>
		public static void LoadScene(string name) {
			foreach (GameObject root in Roots.Where(r => !r.keepOnLoad && !r.isPrefab).ToList()) root.DestroyNow();
			Application.loadedLevelName = name;
			Building = true;
			try {
				Action builder;
				if (Scenes.TryGetValue(name, out builder)) builder();
				else Debug.LogError("Scene '" + name + "' couldn't be loaded");
			}
			finally {
				Building = false;
			}
			foreach (GameObject root in Roots.Where(r => !r.isPrefab && !r.keepOnLoad).ToList()) {
				if (root.activeInHierarchy) root.Activate(true);
			}
		}

		/// <summary>One frame of deltaTime seconds.</summary>
		public static void Step(float deltaTime) {
			WWW.WaitForPending();
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			FrameCount++;
			List<MonoBehaviour> behaviours = AllComponents().OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour mb in behaviours) {
				if (!mb.started && mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) {
					mb.started = true;
					mb.Message("Start");
				}
			}
			// Each frame sends only Start and Update here. This stub never sends FixedUpdate or
			// LateUpdate, which Unity calls on active, enabled behaviours.
			foreach (MonoBehaviour mb in behaviours) {
				if (mb.started && mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed) mb.Message("Update");
			}
			foreach (Timer t in Timers.Where(x => x.at <= Time.time).ToList()) {
				Timers.Remove(t);
				if (t.owner == null) continue;
				Guard(t.action);
			}
			foreach (MonoBehaviour mb in behaviours) {
				foreach (Coroutine c in mb.coroutines.ToList()) {
					if (mb.destroyed) break;
					Resume(c);
					if (c.done) mb.coroutines.Remove(c);
				}
			}
			foreach (Component c in AllComponents()) {
				if (c is ITicking && c.gameObject.activeInHierarchy) Guard(() => ((ITicking)c).Tick(deltaTime));
			}
			EndOfFrame();
		}

		internal static void EndOfFrame() {
			foreach (Object o in ToDestroy.ToList()) {
				if (o is GameObject) ((GameObject)o).DestroyNow();
				else if (o is Component && !o.destroyed) {
					Component c = (Component)o;
					if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) ((MonoBehaviour)c).Message("OnDestroy");
					c.destroyed = true;
					c.gameObject.components.Remove(c);
				}
			}
			ToDestroy.Clear();
			Input.EndFrame();
			if (PendingLevel != null) {
				string level = PendingLevel;
				AsyncOperation op = PendingLoad;
				PendingLevel = null;
				PendingLoad = null;
				LoadScene(level);
				if (op != null) op.isDone = true;
			}
		}

		/// <summary>Sends a message to every active behaviour, as the engine does on pause and resume.</summary>
		public static void Broadcast(string methodName, object value) {
			foreach (MonoBehaviour mb in AllComponents().OfType<MonoBehaviour>().Where(m => m.gameObject.activeInHierarchy)) mb.Message(methodName, value);
		}

		/// <summary>Clears every object and timer, for a fresh start of the host.</summary>
		public static void Reset() {
			foreach (GameObject root in Roots.ToList()) root.DestroyNow();
			Roots.Clear();
			ToDestroy.Clear();
			Timers.Clear();
			PendingLevel = null;
			Time.time = 0;
		}

		internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			Object o = value as Object;
			if (o != null) return map.ContainsKey(o) ? map[o] : o;
			if (value is Events.UnityEvent) return ((Events.UnityEvent)value).CloneWith(x => Remap(x, map));
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(Remap(item, map));
				return copy;
			}
			if (value is Array) {
				Array array = (Array)((Array)value).Clone();
				for (int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map), i);
				return array;
			}
			return value;
		}
	}

	internal interface ITicking {
		void Tick(float deltaTime);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }

	public class Transform : Component, IEnumerable {
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(Siblings().Count - 1); }

		public void SetSiblingIndex(int index) {
			if (parentTransform == null) return;
			children.Remove(this);
			parentTransform.children.Remove(this);
			parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
		}

		List<Transform> Siblings() { return parentTransform == null ? new List<Transform> { this } : parentTransform.children; }

		/// <summary>
		/// This searches only the direct children, by exact name. Unity's Transform.Find also
		/// follows a path split by '/'.
		/// </summary>
		public Transform Find(string childName) { return children.FirstOrDefault(c => c.name == childName); }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		/// <summary>
		/// worldPositionStays is ignored: localPosition, localScale and localRotation keep their
		/// values, so the world placement follows the new parent. Unity, when given true, adjusts
		/// the local values so the world placement stays the same.
		/// </summary>
		public void SetParent(Transform newParent, bool worldPositionStays) {
			bool was = gameObject.activeInHierarchy;
			if (parentTransform != null) parentTransform.children.Remove(this);
			else Engine.Roots.Remove(gameObject);
			parentTransform = newParent;
			if (newParent != null) newParent.children.Add(this);
			else Engine.Roots.Add(gameObject);
			if (was != gameObject.activeInHierarchy) gameObject.Activate(!was);
		}

		internal virtual Transform CloneValues() {
			Transform t = (Transform)MemberwiseClone();
			t.children = new List<Transform>();
			t.parentTransform = null;
			return t;
		}
	}

	public class RectTransform : Transform {
		/// <summary>The pivot's place against its anchors: with the anchors on the parent's pivot (the default), localPosition's x and y.</summary>
		public Vector2 anchoredPosition { get { return new Vector2(localPosition.x, localPosition.y); } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 offsetMin {
			get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
			set { SetOffsets(value, offsetMax); }
		}

		public Vector2 offsetMax {
			get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
			set { SetOffsets(offsetMin, value); }
		}

		void SetOffsets(Vector2 min, Vector2 max) {
			sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
			anchoredPosition = new Vector2(min.x + sizeDelta.x * pivot.x, min.y + sizeDelta.y * pivot.y);
		}
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction {
		internal float seconds;
		internal float until;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction {
		public virtual bool isDone { get; internal set; }
		/// <summary>
		/// Progress here is 0 until the load finishes, then 1. Unity reports partial progress while
		/// a load is running.
		/// </summary>
		public virtual float progress { get { return isDone ? 1 : 0; } }
	}

	public static class Time {
		public static float time;
		public static float deltaTime;
	}
}
