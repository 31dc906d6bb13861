using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: starts the server stand-in on loopback, points Config at it, builds the scenes,
/// runs frames on simulated time and carries out the typed commands.
/// </summary>
public class Host : IDisposable
{
	public const float Frame = 0.05f;

	public GameServer Server;
	public List<string> Log = new List<string>();

	/// <summary>Frames keep pace with the clock, as on a device (the tale's clock is real time).</summary>
	public bool RealTime;

	/// <summary>The app starts with no internet reachability.</summary>
	public bool Offline;

	/// <summary>The app runs as its web build, on the page of this address (Application.srcValue).</summary>
	public string WebPage;

	readonly string prefsFile;
	readonly bool print;
	static List<KeyValuePair<FieldInfo, object>> initialStatics;

	public Host(string prefsFile, bool print = false)
	{
		this.prefsFile = prefsFile;
		this.print = print;
	}

	/// <summary>Starts the app from a clean static state on the first scene and runs it for a while.</summary>
	public void Start(float seconds = 12)
	{
		ResetStatics();
		if (Offline) Application.internetReachability = NetworkReachability.NotReachable;
		if (WebPage != null)
		{
			Application.isWebPlayer = true;
			Application.platform = RuntimePlatform.WindowsWebPlayer;
			Application.srcValue = WebPage;
		}
		UnityEngine.Random.InitState(1);
		Debug.Logged += Write;
		PlayerPrefs.FilePath = prefsFile;
		Caching.Folder = prefsFile + ".cache";
		Resources.Root = FindFolder("src/Resources");
		Server = StartServer(prefsFile + ".port");
		Engine.ComponentAdded = Settings;
		Scenes.Register();
		Engine.LoadScene("singleTale");
		Run(seconds);
	}

	/// <summary>
	/// The server stand-in keeps its port from one start to the next with the same prefs, as the
	/// game's server keeps its address (saved answers and cached bundles name it); a free one if taken.
	/// </summary>
	static GameServer StartServer(string portFile)
	{
		GameServer server = new GameServer();
		try { server.Start(File.Exists(portFile) ? int.Parse(File.ReadAllText(portFile)) : 0); }
		catch (Exception) { server.Start(); }
		File.WriteAllText(portFile, server.Port.ToString());
		return server;
	}

	/// <summary>The settings: Config's addresses point at the server stand-in.</summary>
	void Settings(Component component)
	{
		Config config = component as Config;
		if (config == null) return;
		config.backendUrl = Server.Url;
		config.cdnPath = Server.Url;
		config.cdnPathBundles = Server.Url;
		config.domain = Server.Host;
	}

	void Write(string line)
	{
		Log.Add(line);
		if (print) Console.WriteLine(line);
	}

	public void Run(float seconds)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for (float t = Frame; t < seconds + Frame / 2; t += Frame)
		{
			Engine.Step(Frame);
			if (RealTime && t * 1000 > clock.ElapsedMilliseconds) System.Threading.Thread.Sleep((int)(t * 1000 - clock.ElapsedMilliseconds));
		}
	}

	/// <summary>Carries out one typed command; false once the user or the game quits.</summary>
	public bool Command(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		string argument = words.Length > 1 ? words[1] : string.Empty;
		switch (words[0])
		{
			case "quit": return false;
			case "tap": Tap(line.Trim().Substring(words[0].Length).Trim()); break;
			case "type": Type(argument, words.Length > 2 ? words[2] : string.Empty); break;
			case "back": Input.PressKey(KeyCode.Escape); break;
			case "wait": Run(float.Parse(argument, AppMaster.CI)); return Application.QuitCount == 0;
			case "net": Application.internetReachability = argument == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; break;
			case "push": Push(argument); break;
			case "screen": Console.WriteLine(Screen()); return true;
			default: Console.WriteLine("> unknown command: " + words[0]); return true;
		}
		Run(1);
		return Application.QuitCount == 0;
	}

	/// <summary>Taps the button of the active object of that name, else the button that shows that text.</summary>
	public void Tap(string name)
	{
		Button button = Active().Where(go => go.name == name).Select(go => go.GetComponent<Button>()).FirstOrDefault(b => b != null)
			?? Buttons().FirstOrDefault(b => b.GetComponentInChildren<Text>() is Text shown && shown.text == name);
		if (button == null)
		{
			Write("> no button " + name);
			return;
		}
		if (button.interactable) button.onClick.Invoke();
	}

	public void Type(string name, string text)
	{
		InputField field = Active().Where(go => go.name == name).Select(go => go.GetComponent<InputField>()).FirstOrDefault(f => f != null);
		if (field == null) Write("> no input field " + name);
		else field.text = text;
	}

	/// <summary>A notification of that type arrives, and a second later the user clicks it.</summary>
	public void Push(string type)
	{
		Dictionary<string, string> data = new Dictionary<string, string> { { "extra", "{\"notification_type\": \"" + type + "\"}" } };
		NativeGCMAgent.DeliverNotification(data);
		Run(1);
		NativeNotificationAgent.ClickNotification(data);
	}

	/// <summary>The active texts of the current scene and popup, the buttons that can be tapped and the parrot's last line.</summary>
	public string Screen()
	{
		IEnumerable<string> texts = Active().Select(go => go.GetComponent<Text>())
			.Where(t => t != null && t.enabled && !string.IsNullOrEmpty(t.text)).Select(t => t.name + ": " + t.text);
		AudioSource parrot = AppMaster.MainSound != null ? AppMaster.MainSound.GetComponent<AudioSource>() : null;
		return "[" + Application.loadedLevelName + (AppMaster.CurrentlyOpenPopupName != string.Empty ? " | popup " + AppMaster.CurrentlyOpenPopupName : string.Empty) + "]\n" + string.Join("\n", texts)
			+ "\nbuttons: " + string.Join(", ", Buttons().Select(b => b.name).Distinct())
			+ (parrot != null && parrot.clip != null ? "\nparrot: " + parrot.clip.name : string.Empty);
	}

	/// <summary>The active buttons that do something when tapped.</summary>
	static IEnumerable<Button> Buttons()
	{
		return Active().Select(go => go.GetComponent<Button>()).Where(b => b != null && b.interactable && b.onClick.ListenerCount > 0);
	}

	public static IEnumerable<GameObject> Active()
	{
		return Engine.Objects().Where(go => go.activeInHierarchy);
	}

	public static string FindFolder(string relative)
	{
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
		{
			if (Directory.Exists(Path.Combine(dir.FullName, relative))) return Path.Combine(dir.FullName, relative);
		}
		return relative;
	}

	/// <summary>
	/// The game keeps static state across scenes; a new start puts every static field of the game
	/// and the engine back to its first value.
	/// </summary>
	public static void ResetStatics()
	{
		IEnumerable<FieldInfo> fields = new[] { typeof(AppMaster).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes())
			.Where(t => !t.IsGenericTypeDefinition).SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(f => !f.IsLiteral && !f.IsInitOnly);
		if (initialStatics == null) initialStatics = fields.Select(f => new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null)))).ToList();
		Engine.Reset();
		foreach (KeyValuePair<FieldInfo, object> field in initialStatics) field.Key.SetValue(null, Copy(field.Value));
	}

	static object Copy(object value)
	{
		if ((value is IList || value is IDictionary) && !(value is Array)) return Activator.CreateInstance(value.GetType(), value);
		return value;
	}

	public void Dispose()
	{
		Debug.Logged -= Write;
		if (Server != null) Server.Stop();
	}
}
