// Stand-in for the Unity engine (vectors, quaternion, colour, rect, Mathf, Random): plain data holders written from the game's calls.
using System;
using System.Globalization;

namespace UnityEngine {
	/// <summary>
	/// Formats numbers with the invariant culture for the ToString methods of the vector,
	/// quaternion, colour and rect structs that follow. Those structs are plain float holders with
	/// the arithmetic and equality the game calls. Mathf wraps System.Math, and Random draws from
	/// one shared System.Random that InitState replaces.
	/// </summary>
	static class Fmt {
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
		public static string F(float v, string format = "F1") { return v.ToString(format, Inv); }
	}

	public struct Vector2 : IEquatable<Vector2> {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }
		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator -(Vector2 a) { return new Vector2(-a.x, -a.y); }
		public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator *(float d, Vector2 a) { return new Vector2(a.x * d, a.y * d); }
		public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
		// Like Unity: equal when the difference is negligible.
		public static bool operator ==(Vector2 a, Vector2 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public bool Equals(Vector2 o) { return x.Equals(o.x) && y.Equals(o.y); }
		public override bool Equals(object o) { return o is Vector2 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(x, y); }
		public override string ToString() { return "(" + Fmt.F(x) + ", " + Fmt.F(y) + ")"; }
	}

	public struct Vector3 : IEquatable<Vector3> {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; this.z = 0f; }
		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public bool Equals(Vector3 o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z); }
		public override bool Equals(object o) { return o is Vector3 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(x, y, z); }
		public override string ToString() { return "(" + Fmt.F(x) + ", " + Fmt.F(y) + ", " + Fmt.F(z) + ")"; }
	}

	public struct Vector4 : IEquatable<Vector4> {
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public Vector4(float x, float y, float z) : this(x, y, z, 0f) { }
		public Vector4(float x, float y) : this(x, y, 0f, 0f) { }
		public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
		public static implicit operator Vector4(Vector2 v) { return new Vector4(v.x, v.y, 0f, 0f); }
		public static implicit operator Vector4(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0f); }
		public bool Equals(Vector4 o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w); }
		public override bool Equals(object o) { return o is Vector4 v && Equals(v); }
		public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
		public override string ToString() { return "(" + Fmt.F(x) + ", " + Fmt.F(y) + ", " + Fmt.F(z) + ", " + Fmt.F(w) + ")"; }
	}

	public struct Quaternion : IEquatable<Quaternion> {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }
		public bool Equals(Quaternion o) { return x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w); }
		public override bool Equals(object o) { return o is Quaternion q && Equals(q); }
		public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }
		public override string ToString() { return "(" + Fmt.F(x) + ", " + Fmt.F(y) + ", " + Fmt.F(z) + ", " + Fmt.F(w) + ")"; }
	}

	public struct Color : IEquatable<Color> {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		/// <summary>
		/// Compares each channel exactly. Unity's Color == converts both sides to Vector4 and
		/// allows a small tolerance, so colours that differ only by rounding are equal in Unity but
		/// not here.
		/// </summary>
		public static bool operator ==(Color l, Color r) { return l.Equals(r); }
		public static bool operator !=(Color l, Color r) { return !l.Equals(r); }
		public bool Equals(Color o) { return r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a); }
		public override bool Equals(object o) { return o is Color c && Equals(c); }
		public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }
		public override string ToString() {
			return "RGBA(" + Fmt.F(r, "F3") + ", " + Fmt.F(g, "F3") + ", " + Fmt.F(b, "F3") + ", " + Fmt.F(a, "F3") + ")";
		}
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public override string ToString() {
			return "(x:" + Fmt.F(x, "F2") + ", y:" + Fmt.F(y, "F2") + ", width:" + Fmt.F(width, "F2") + ", height:" + Fmt.F(height, "F2") + ")";
		}
	}

	public struct Resolution {
		public int width, height, refreshRate;
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}

	public struct Touch {
		public int fingerId;
		public Vector2 position, deltaPosition;
	}

	public static class Mathf {
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		// Unity rounds halves to even, as Math.Round does by default.
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
	}

	public static class Random {
		static System.Random rng = new System.Random();
		/// <summary>
		/// A given seed repeats the same sequence on every run here, but not the numbers Unity
		/// produces for that seed.
		/// </summary>
		public static void InitState(int seed) { rng = new System.Random(seed); }
		/// <summary>min inclusive, max exclusive; returns min when max <= min.</summary>
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		/// <summary>Both ends inclusive.</summary>
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
	}
}
