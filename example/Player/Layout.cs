using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

/// <summary>
/// Lays out a scene's placeholder objects: one per field of a script left unset, carrying the
/// parts that scripts read from scene objects (image, text, button, animator, audio source).
/// </summary>
public static class Layout
{
	public static GameObject Make(string name, GameObject parent = null, string tag = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<Image>();
		go.AddComponent<Text>();
		go.AddComponent<Button>();
		go.AddComponent<Animator>();
		go.AddComponent<AudioSource>();
		if (parent != null) go.transform.SetParent(parent.transform);
		if (tag != null) go.tag = tag;
		go.SetActive(active);
		return go;
	}

	/// <summary>A placeholder carrying a script, with the script's unset fields filled.</summary>
	public static T Add<T>(string name, GameObject parent = null, string tag = null, bool active = true) where T : Component, new()
	{
		return Fill(Make(name, parent, tag, active).AddComponent<T>());
	}

	/// <summary>A prefab asset carrying a script: outside the scene until it is instantiated.</summary>
	public static T Prefab<T>(string name) where T : Component, new()
	{
		return Fill(Prefab(name).AddComponent<T>());
	}

	public static GameObject Prefab(string name)
	{
		GameObject go = Make(name);
		go.MakePrefab();
		return go;
	}

	public static T Fill<T>(T script) where T : Component
	{
		foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (field.GetValue(script) as Object != null) continue;
			if (field.FieldType == typeof(GameObject)) field.SetValue(script, Make(field.Name, script.gameObject));
			else if (typeof(Component).IsAssignableFrom(field.FieldType) && field.FieldType.Assembly == typeof(GameObject).Assembly)
			{
				GameObject go = Make(field.Name, script.gameObject);
				field.SetValue(script, go.GetComponent(field.FieldType) ?? go.AddComponent(field.FieldType));
			}
		}
		return script;
	}

	/// <summary>Wires a button to a handler by name, as a scene does.</summary>
	public static void Wire(GameObject button, Component target, string method, object argument = null)
	{
		button.GetComponent<Button>().onClick.AddPersistentListener(target, method, argument);
	}
}
