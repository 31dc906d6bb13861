using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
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

	public static int Asked(this Host host, string fragment)
	{
		return host.Server.Requests.Count(r => Uri.UnescapeDataString(r).Contains(fragment));
	}

	public static GameObject Find(string name)
	{
		return Host.Active().FirstOrDefault(go => go.name == name);
	}
}
