// Stand-in for the Unity engine (uGUI, UnityEvent, EventSystem, Canvas, Camera, renderers, IMGUI bits): plain data holders written from the game's calls.
// Nothing is drawn and no input is raised: the components only keep the values the scripts set.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public class Canvas : Behaviour {
		public Camera worldCamera;
	}

	public class Camera : Behaviour {
		public float orthographicSize = 5f;
	}

	public class SpriteRenderer : Behaviour {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class ParticleSystem : Component {
		public bool enableEmission = true;
	}

	public class GUISkin : Object {
	}

	public static class GUI {
		public static GUISkin skin;
	}

	public class GUIContent {
		public string text = "";
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
	}

	/// <summary>Only the clipboard use: SelectAll then Copy puts content.text on the stand-in clipboard.</summary>
	public class TextEditor {
		/// <summary>The text of the last Copy, null before any.</summary>
		public static string LastCopied;
		public GUIContent content = new GUIContent();
		bool allSelected;
		public string text { get { return content == null ? "" : content.text; } set { content = new GUIContent(value); } }
		public void SelectAll() { allSelected = true; }
		/// <summary>Like Unity, copies the selection only: nothing when nothing is selected.</summary>
		public void Copy() {
			if (!allSelected) return;
			LastCopied = text;
			Debug.Log("[clipboard] " + LastCopied);
		}
	}
}

namespace UnityEngine.Events {
	public delegate void UnityAction();

	public class UnityEvent {
		readonly List<UnityAction> listeners = new List<UnityAction>();
		// Calls set up as a scene's inspector would: a method by name on a target, copied with the
		// object and pointed at the copy's target.
		List<KeyValuePair<Component, string>> persistent = new List<KeyValuePair<Component, string>>();
		List<object> arguments = new List<object>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }

		/// <summary>Host only: the calls wired, at run time or as a scene does.</summary>
		public int ListenerCount { get { return listeners.Count + persistent.Count; } }

		/// <summary>Host only: wires a handler by name, as a scene does.</summary>
		public void AddPersistentListener(Component target, string method, object argument = null) {
			persistent.Add(new KeyValuePair<Component, string>(target, method));
			arguments.Add(argument);
		}

		internal UnityEvent CloneWith(Func<object, object> remap) {
			UnityEvent copy = (UnityEvent)Activator.CreateInstance(GetType());
			for (int i = 0; i < persistent.Count; i++) copy.AddPersistentListener((Component)remap(persistent[i].Key), persistent[i].Value, arguments[i]);
			return copy;
		}

		/// <summary>Calls each listener in order; one that throws is logged and the others still run.</summary>
		public void Invoke() {
			for (int i = 0; i < persistent.Count; i++) {
				MonoBehaviour target = persistent[i].Key as MonoBehaviour;
				if (target != null) target.Message(persistent[i].Value, arguments[i]);
			}
			foreach (UnityAction call in listeners.ToArray()) {
				try {
					call();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}
}

namespace UnityEngine.EventSystems {
	/// <summary>A plain class here (a component in Unity) so that current always exists.</summary>
	public class EventSystem {
		public static EventSystem current = new EventSystem();
		public int pixelDragThreshold = 5;
	}
}

namespace UnityEngine.UI {
	using UnityEngine.Events;

	public class Graphic : Behaviour {
		public Color color = Color.white;
	}

	public class Image : Graphic {
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	public class Text : Graphic {
		public string text = "";
		public int fontSize = 14;
	}

	public class Selectable : Behaviour {
		public bool interactable = true;
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable {
		[SerializeField] string m_Text = "";
		/// <summary>The Text that shows the field's text: it follows every change, as in Unity.</summary>
		public Text textComponent;
		public string text {
			get { return m_Text; }
			set { m_Text = value; if (textComponent != null) textComponent.text = value; }
		}
	}

	public class Slider : Selectable {
		public float minValue = 0f;
		public float maxValue = 1f;
		float v;
		/// <summary>Clamped to [minValue, maxValue] as in Unity.</summary>
		public float value {
			get { return v; }
			set { v = value < minValue ? minValue : (value > maxValue ? maxValue : value); }
		}
	}

	public class Toggle : Selectable {
		public bool isOn = true;
	}

	public class ScrollRect : Behaviour {
		public enum MovementType { Unrestricted, Elastic, Clamped }
		public RectTransform content;
		public MovementType movementType = MovementType.Elastic;
	}

	public class LayoutGroup : Behaviour {
	}

	public class GridLayoutGroup : LayoutGroup {
		public Vector2 cellSize = new Vector2(100f, 100f);
	}

	public class HorizontalOrVerticalLayoutGroup : LayoutGroup {
		public float spacing;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup {
	}

	public class LayoutElement : Behaviour {
		public float preferredWidth = -1f;
		public float preferredHeight = -1f;
		public float flexibleHeight = -1f;
	}

	public class GraphicRaycaster : Behaviour {
	}
}

// Namespaces the scripts import but take nothing from.
namespace UnityEngine.Networking {
	internal class NetworkingPlaceholder { }
}

namespace UnityEngine.SceneManagement {
	internal class SceneManagementPlaceholder { }
}

namespace UnityEngine.Analytics {
	internal class AnalyticsPlaceholder { }
}
