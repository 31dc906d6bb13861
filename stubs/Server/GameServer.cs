// Stand-in for the game's server and CDN: a plain loopback HTTP server with a small data set.
//
// It binds 127.0.0.1 on a free (or a given) port and answers what the scripts ask for:
// - `?action=NAME&...` (FTAjax.Get): init (data/init.json), tale (data/tale_ID.json by the id option;
//   with a progress option a plain ok; an id without a file answers 404), get_next_tale
//   (data/next_tale.json), get_latest_tales (the carousel_data of init.json), get_parents_menu_feedback
//   (the threads sent in this run, newest first, then data/feedback.json), feedback (the sent message
//   or pros and cons echoed back as the new thread: {date, message, answers}), purchase_receipt and
//   restore_purchase (a failure: it cannot verify a store receipt), anything else a plain ok
//   {"status":"OK"}. A request without an action also gets the plain ok. Answers[action] overrides
//   any of these with a raw JSON text.
// - CDN paths: /internet.txt ({"ok": 1}, what AppMaster.CheckForInternet looks for),
//   /appAssets/bundles/NAME from data/bundles/ by file name, any *.jpg/*.jpeg/*.png path (title
//   image, carousel thumbs, /img/crew/N.jpg, /img/fame/N.jpg) a blank placeholder image (2048x2048,
//   large enough for every Sprite.Create rect the scripts cut from it). Other paths: 404.
// Bundle names are built by the scripts as PREFIX_PLATFORM_KIND_INSTANCE_REST (Config.bundlePrefix,
// Config.platform_for_bundles, Config.instanceId). The files in data/bundles use the defaults
// rc501, web and instance 2; a name that is not found is matched by KIND_REST alone, so any prefix,
// platform or edition (instance) gets the same bundle.
// In the JSON files, {{base}} becomes Url, {{host}} becomes Host and {{instance}} the edition the
// init request asks for (forced_instance_id, else instance, if it is one of Editions; else 2).
// Bundles and src/Resources use the plain asset format described in data/README-format.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

public class GameServer
{
	public const string Ok = "{\"status\":\"OK\"}";
	public const string Failure = "{\"status\":\"error\",\"message\":\"The receipt could not be verified.\"}";
	public static readonly byte[] ImageBytes = Encoding.ASCII.GetBytes("@Texture2D img 2048 2048\n");

	public string DataDir;
	public string Url { get; private set; }
	public string Host { get; private set; }
	public int Port { get; private set; }
	/// <summary>action -> raw JSON answer used instead of the data set (placeholders are filled).</summary>
	public Dictionary<string, string> Answers = new Dictionary<string, string>();
	/// <summary>The editions (instances) listed under "languages" in data/init.json.</summary>
	public List<int> Editions = new List<int>() { 2, 3 };

	private readonly List<string> requests = new List<string>();
	private readonly List<JsonNode> sentThreads = new List<JsonNode>();
	private HttpListener listener;
	private static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

	public GameServer(string dataDir = null)
	{
		DataDir = dataDir ?? Path.Combine(Path.GetDirectoryName(typeof(GameServer).Assembly.Location), "data");
	}

	/// <summary>A copy of every request path and query received so far, in order.</summary>
	public List<string> Requests
	{
		get { lock (requests) return new List<string>(requests); }
	}

	public void ClearRequests()
	{
		lock (requests) requests.Clear();
	}

	public void SetAnswer(string action, string json)
	{
		lock (Answers) Answers[action] = json;
	}

	/// <summary>A data file as served (placeholders filled, edition 2), e.g. to build an Answers override.</summary>
	public string ReadData(string file)
	{
		return Fill(Read(file), new NameValueCollection());
	}

	/// <summary>Binds the given port, or a free one (0).</summary>
	public void Start(int port = 0)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, port);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();

		Host = "127.0.0.1:" + Port;
		Url = "http://" + Host + "/";
		listener = new HttpListener();
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Loop) { IsBackground = true, Name = "GameServer" }.Start();
	}

	public void Stop()
	{
		HttpListener l = listener;
		listener = null;
		if (l != null) l.Close();
	}

	private void Loop()
	{
		HttpListener l = listener;
		while (l != null && l.IsListening)
		{
			HttpListenerContext context;
			try { context = l.GetContext(); }
			catch (Exception) { return; }
			ThreadPool.QueueUserWorkItem(_ => Handle(context));
		}
	}

	private void Handle(HttpListenerContext context)
	{
		string raw = context.Request.RawUrl;
		lock (requests) requests.Add(raw);
		Console.WriteLine("[server] " + context.Request.HttpMethod + " " + raw);

		int q = raw.IndexOf('?');
		string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
		NameValueCollection query = HttpUtility.ParseQueryString(q < 0 ? string.Empty : raw.Substring(q + 1));

		string type = "application/json";
		byte[] body;
		try { body = Answer(path, query, ref type); }
		catch (Exception e) { Console.WriteLine("[server] error: " + e.Message); body = null; }

		HttpListenerResponse response = context.Response;
		try
		{
			if (body == null)
			{
				response.StatusCode = 404;
				body = Encoding.UTF8.GetBytes("Not found");
				type = "text/plain";
			}
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}
		catch (Exception)
		{
			// The client went away.
		}
	}

	private byte[] Answer(string path, NameValueCollection query, ref string type)
	{
		string action = query["action"];
		if (action != null || path == "/")
		{
			string json = Action(action ?? string.Empty, query);
			return json == null ? null : Encoding.UTF8.GetBytes(json);
		}

		string file = path.TrimStart('/');
		string name = Path.GetFileName(file);
		if (file == "internet.txt")
		{
			return Encoding.UTF8.GetBytes(Read("internet.txt"));
		}
		if (file.StartsWith("appAssets/bundles/"))
		{
			type = "application/octet-stream";
			return Bundle(name);
		}
		if (Regex.IsMatch(name, @"\.(jpe?g|png)$", RegexOptions.IgnoreCase))
		{
			type = "image/png";
			return ImageBytes;
		}
		return null;
	}

	private string Action(string action, NameValueCollection query)
	{
		lock (Answers)
		{
			string answer;
			if (Answers.TryGetValue(action, out answer)) return Fill(answer, query);
		}

		switch (action)
		{
			case "init":
				return Fill(Read("init.json"), query);
			case "tale":
				if (query["progress"] != null) return Ok;
				int id;
				return int.TryParse(query["id"], out id) ? Fill(Read("tale_" + id + ".json"), query) : null;
			case "get_next_tale":
				return Fill(Read("next_tale.json"), query);
			case "get_latest_tales":
				JsonNode init = JsonNode.Parse(Fill(Read("init.json"), query));
				return new JsonObject() { ["carousel_data"] = init["carousel_data"]?.DeepClone() }.ToJsonString(JsonOut);
			case "get_parents_menu_feedback":
				JsonNode data = JsonNode.Parse(Read("feedback.json"));
				JsonArray threads = data["feedback_messages"].AsArray();
				lock (sentThreads)
				{
					for (int i = sentThreads.Count - 1; i >= 0; i--) threads.Insert(0, sentThreads[i].DeepClone());
				}
				return data.ToJsonString(JsonOut);
			case "feedback":
				string message = query["message"] ?? ("Pros: " + query["pros"] + "\nCons: " + query["cons"]);
				JsonObject thread = new JsonObject()
				{
					["date"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
					["message"] = message,
					["answers"] = new JsonArray(),
				};
				lock (sentThreads) sentThreads.Insert(0, thread.DeepClone());
				return thread.ToJsonString(JsonOut);
			case "purchase_receipt":
			case "restore_purchase":
				return Failure;
			default:
				return Ok;
		}
	}

	private byte[] Bundle(string name)
	{
		string dir = Path.Combine(DataDir, "bundles");
		string file = Path.Combine(dir, name);
		if (File.Exists(file)) return File.ReadAllBytes(file);

		string key = BundleKey(name);
		if (key == null) return null;
		foreach (string candidate in Directory.GetFiles(dir))
		{
			if (BundleKey(Path.GetFileName(candidate)) == key) return File.ReadAllBytes(candidate);
		}
		return null;
	}

	/// <summary>PREFIX_PLATFORM_KIND_INSTANCE_REST -> KIND_REST, e.g. rc501_android_title_3_62.Bundle -> title_62.Bundle.</summary>
	private static string BundleKey(string name)
	{
		Match m = Regex.Match(name, @"^[^_]+_[^_]+_(app|title|tale)_\d+_(.+)$");
		return m.Success ? m.Groups[1].Value + "_" + m.Groups[2].Value : null;
	}

	private string Read(string file)
	{
		string path = Path.Combine(DataDir, file);
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	private string Fill(string json, NameValueCollection query)
	{
		if (json == null) return null;
		return json.Replace("{{base}}", Url).Replace("{{host}}", Host).Replace("{{instance}}", Instance(query).ToString());
	}

	private int Instance(NameValueCollection query)
	{
		foreach (string key in new string[] { "forced_instance_id", "instance" })
		{
			int value;
			if (int.TryParse(query[key], out value) && Editions.Contains(value)) return value;
		}
		return 2;
	}
}
