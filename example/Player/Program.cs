using System;

/// <summary>
/// The start: plays the engine's part for the game's scenes and reads typed commands (taps, typed
/// text, the back key, waiting, the network, push notifications, the screen) until the user or the game quits.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		string prefs = args.Length > 0 ? args[0] : System.IO.Path.Combine(Environment.CurrentDirectory, "player-prefs.json");
		string page = args.Length > 2 && args[1] == "web" ? args[2] : null;
		using (Host host = new Host(prefs, true) { RealTime = true, Offline = args.Length > 1 && args[1] == "offline", WebPage = page })
		{
			host.Start();
			Console.WriteLine("> commands: tap NAME|TEXT | type NAME TEXT | back | wait SECONDS | net off|on | push TYPE | screen | quit");
			string line;
			while ((line = Console.ReadLine()) != null && host.Command(line))
			{
			}
		}
	}
}
