// Stand-in for Unity's Android Java bridge (AndroidJavaObject, AndroidJavaClass): there is no
// device, so every call answers an empty value: default(T), "" for strings and a new empty
// AndroidJavaObject for objects, so call chains keep going. The display metrics' fields read the
// stand-in screen (its size, at 160 dpi).
using System;

namespace UnityEngine {
	public class AndroidJavaObject : IDisposable {
		protected string className;

		public AndroidJavaObject (string className, params object[] args) {
			this.className = className;
		}

		public void Call (string methodName, params object[] args) {
			Debug.Log("[AndroidJava] " + className + "." + methodName);
		}

		public T Call<T> (string methodName, params object[] args) {
			Debug.Log("[AndroidJava] " + className + "." + methodName);
			return Empty<T>();
		}

		public T CallStatic<T> (string methodName, params object[] args) {
			Debug.Log("[AndroidJava] " + className + "." + methodName);
			return Empty<T>();
		}

		public T Get<T> (string fieldName) {
			if (fieldName == "widthPixels") return (T)(object)Screen.currentResolution.width;
			if (fieldName == "heightPixels") return (T)(object)Screen.currentResolution.height;
			if (fieldName == "densityDpi") return (T)(object)160;
			return Empty<T>();
		}

		public T GetStatic<T> (string fieldName) {
			return Empty<T>();
		}

		public void Dispose () {
		}

		private static T Empty<T> () {
			if (typeof(T) == typeof(string))
				return (T)(object)"";
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject("");
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass (string className) : base(className) {
		}
	}
}
