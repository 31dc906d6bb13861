using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the app through the host, each test from a clean state and its own prefs.</summary>
public static class Play
{
	public static Host Start(string prefs = null, float seconds = 12)
	{
		Host host = new Host(prefs ?? NewPrefs());
		host.Start(seconds);
		return host;
	}

	/// <summary>The first static values are taken before any test runs, to start each test from.</summary>
	[ModuleInitializer]
	internal static void TakeFirstStaticValues()
	{
		Host.ResetStatics();
	}

	public static string NewPrefs()
	{
		string dir = Path.Combine(Path.GetTempPath(), "tale-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return Path.Combine(dir, "prefs.json");
	}

	/// <summary>Prefs of a user past the single tale (the game's own singleTaleOver cookie), with more cookies.</summary>
	public static string MenuPrefs(string prefs = null, params string[] cookies)
	{
		prefs = prefs ?? NewPrefs();
		Dictionary<string, string> values = File.Exists(prefs) ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(prefs)) : new Dictionary<string, string>();
		values["singleTaleOver"] = "1";
		for (int i = 0; i < cookies.Length; i += 2) values[cookies[i]] = cookies[i + 1];
		File.WriteAllText(prefs, System.Text.Json.JsonSerializer.Serialize(values));
		return prefs;
	}

	/// <summary>The text of the active object of that name, null when there is none.</summary>
	public static string Text(string name)
	{
		GameObject go = Find(name);
		return go == null ? null : go.GetComponent<Text>().text;
	}

	/// <summary>The parrot's current line.</summary>
	public static string Said { get { return AppMaster.MainSound.GetComponent<AudioSource>().clip.name; } }

	public static TaleButtonBehaviour Tale(int id)
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(TaleButtonBehaviour)).Cast<TaleButtonBehaviour>().First(b => b.taleId == id);
	}

	public static int Asked(this Host host, string fragment)
	{
		return host.Server.Requests.Count(r => Uri.UnescapeDataString(r).Contains(fragment));
	}

	public static GameObject Find(string name)
	{
		return Host.Active().FirstOrDefault(go => go.name == name);
	}

	/// <summary>A copy of the server's data without the bundles whose names end so, for downloads that fail.</summary>
	public static string DataWithout(Host host, params string[] bundles)
	{
		string dir = Path.Combine(Path.GetDirectoryName(NewPrefs()), "data");
		foreach (string file in Directory.GetFiles(host.Server.DataDir, "*", SearchOption.AllDirectories).Where(f => !bundles.Any(b => f.EndsWith(b))))
		{
			string copy = Path.Combine(dir, Path.GetRelativePath(host.Server.DataDir, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		return dir;
	}
}
