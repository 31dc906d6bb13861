// Stand-in for the SimpleJSON library: written from the game's calls; parsing is handed to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	/// <summary>
	/// Base of all nodes. A plain JSONNode has no children; JSONClass and JSONArray hold them,
	/// JSONData holds a string, number or bool as text.
	/// </summary>
	public class JSONNode
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public virtual JSONNode this[string key] { get { return new JSONLazy(this, key); } set { } }
		public virtual JSONNode this[int index] { get { return new JSONLazy(null, null); } set { } }
		public virtual string Value { get { return ""; } set { } }

		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
		protected virtual IEnumerable<string> KeyList { get { yield break; } }
		public KeyEnumerator Keys { get { return new KeyEnumerator(KeyList); } }
		public IEnumerator<string> GetKeys() { return new List<string>(KeyList).GetEnumerator(); }
		public IEnumerator<JSONNode> GetEnumerator() { return new List<JSONNode>(Childs).GetEnumerator(); }
		public virtual void Add(string key, JSONNode item) { }
		public void Add(JSONNode item) { Add(null, item); }
		public virtual JSONNode Remove(string key) { return null; }

		public int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, Inv, out i)) return i;
				return (int)AsDouble;
			}
			set { Value = value.ToString(Inv); }
		}

		public float AsFloat { get { return (float)AsDouble; } set { Value = value.ToString(Inv); } }

		public double AsDouble
		{
			get
			{
				double d;
				return double.TryParse(Value, NumberStyles.Float, Inv, out d) ? d : 0;
			}
			set { Value = value.ToString(Inv); }
		}

		public bool AsBool
		{
			get { return string.Equals(Value, "true", StringComparison.OrdinalIgnoreCase) || AsDouble != 0; }
			set { Value = value ? "true" : "false"; }
		}

		/// <summary>Compact JSON; data nodes are always written as JSON strings.</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		internal virtual void Write(StringBuilder sb)
		{
			Quote(sb, Value);
		}

		internal static void Quote(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s ?? "") {
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			sb.Append('"');
		}

		static bool IsNull(object o) { return o is null || o is JSONLazy; }

		/// <summary>Missing and JSON-null nodes equal null; a data node equals a string with its Value.</summary>
		public static bool operator ==(JSONNode a, object b)
		{
			if (a is JSONData && b is string) return a.Value == (string)b;
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
		public static implicit operator string(JSONNode node) { return IsNull(node) ? null : node.Value; }

		/// <summary>foreach-able list of keys, taken as a copy so the node may change during the loop.</summary>
		public class KeyEnumerator
		{
			private readonly List<string> keys;
			private int pos = -1;

			public KeyEnumerator(IEnumerable<string> keys)
			{
				this.keys = new List<string>(keys);
			}

			public KeyEnumerator GetEnumerator() { return this; }
			public bool MoveNext() { return ++pos < keys.Count; }
			public string Current { get { return keys[pos]; } }
		}
	}

	/// <summary>String, number or bool, kept as text.</summary>
	public class JSONData : JSONNode
	{
		private string data;

		public JSONData(string value) { data = value; }
		public override string Value { get { return data ?? ""; } set { data = value; } }
	}

	/// <summary>
	/// A missing key or a JSON null: equals null and reads as empty. Writing through it creates it in
	/// its parent (and the parent's own parents when those are missing too).
	/// </summary>
	internal class JSONLazy : JSONNode
	{
		private readonly JSONNode parent;
		private readonly string key;
		private JSONNode made;

		public JSONLazy(JSONNode parent, string key)
		{
			this.parent = parent;
			this.key = key;
		}

		private JSONNode Make(JSONNode node)
		{
			if (made is null) {
				made = node;
				if (!(parent is null)) parent[key] = node;
			}
			return made;
		}

		public override JSONNode this[string k]
		{
			get { return !(made is null) ? made[k] : new JSONLazy(this, k); }
			set { Make(new JSONClass())[k] = value; }
		}

		public override string Value { get { return ""; } set { Make(new JSONData(value)).Value = value; } }

		public override void Add(string k, JSONNode item)
		{
			Make(k == null ? (JSONNode)new JSONArray() : new JSONClass()).Add(k, item);
		}

		internal override void Write(StringBuilder sb) { sb.Append("null"); }
	}

	/// <summary>Shared child list of objects and arrays; an array keeps no keys.</summary>
	public abstract class JSONContainer : JSONNode
	{
		protected readonly List<string> keys = new List<string>();
		protected readonly List<JSONNode> items = new List<JSONNode>();

		public override int Count { get { return items.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return items; } }
		protected override IEnumerable<string> KeyList
		{
			get { foreach (string k in keys) if (k != null) yield return k; }
		}

		public override JSONNode this[string key]
		{
			get
			{
				int i = key == null ? -1 : keys.IndexOf(key);
				return i >= 0 ? items[i] : new JSONLazy(this, key);
			}
			set
			{
				int i = key == null ? -1 : keys.IndexOf(key);
				if (i >= 0) items[i] = value ?? new JSONLazy(this, key);
				else Add(key, value);
			}
		}

		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < items.Count ? items[index] : new JSONLazy(null, null); }
			set
			{
				if (index >= 0 && index < items.Count) items[index] = value ?? new JSONLazy(null, null);
				else Add(null, value);
			}
		}

		public override JSONNode Remove(string key)
		{
			int i = key == null ? -1 : keys.IndexOf(key);
			if (i < 0) return null;
			JSONNode node = items[i];
			keys.RemoveAt(i);
			items.RemoveAt(i);
			return node;
		}
	}

	/// <summary>JSON object; keeps the order in which keys were added. Children added without a key are kept too.</summary>
	public class JSONClass : JSONContainer
	{
		public override void Add(string key, JSONNode item)
		{
			int i = key == null ? -1 : keys.IndexOf(key);
			if (i >= 0) {
				items[i] = item ?? new JSONLazy(this, key);
				return;
			}
			keys.Add(key);
			items.Add(item ?? new JSONLazy(this, key));
		}

		/// <summary>Children without a key are written with their position as key.</summary>
		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < items.Count; i++) {
				if (i > 0) sb.Append(',');
				Quote(sb, keys[i] ?? i.ToString(CultureInfo.InvariantCulture));
				sb.Append(':');
				items[i].Write(sb);
			}
			sb.Append('}');
		}
	}

	/// <summary>JSON array; a key given to Add or this[string] is ignored and the child appended.</summary>
	public class JSONArray : JSONContainer
	{
		public override void Add(string key, JSONNode item)
		{
			keys.Add(null);
			items.Add(item ?? new JSONLazy(null, null));
		}

		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < items.Count; i++) {
				if (i > 0) sb.Append(',');
				items[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	public static class JSON
	{
		static readonly JsonDocumentOptions Options = new JsonDocumentOptions {
			AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip, MaxDepth = 256
		};

		/// <summary>Returns null for null, empty or invalid text.</summary>
		public static JSONNode Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(text, Options)) {
					return Convert(doc.RootElement, null, null);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static JSONNode Convert(JsonElement e, JSONNode parent, string key)
		{
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					JSONClass obj = new JSONClass();
					foreach (JsonProperty p in e.EnumerateObject()) obj[p.Name] = Convert(p.Value, obj, p.Name);
					return obj;
				case JsonValueKind.Array:
					JSONArray arr = new JSONArray();
					foreach (JsonElement v in e.EnumerateArray()) arr.Add(Convert(v, null, null));
					return arr;
				case JsonValueKind.String: return new JSONData(e.GetString());
				case JsonValueKind.Number: return new JSONData(e.GetRawText());
				case JsonValueKind.True: return new JSONData("true");
				case JsonValueKind.False: return new JSONData("false");
				default: return new JSONLazy(parent, key);
			}
		}
	}
}
