// Stand-in for Unity's maths types (UnityEngine): the vectors, rotations, colours, rectangles and Mathf
// that the game calls, with Unity's real behaviour, written from those calls.
using System;

namespace UnityEngine {
  public struct Vector2 {
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero { get { return new Vector2(0, 0); } }
    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
    public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
    public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    /// <summary>
    /// Compares exactly here; Unity's Vector2 == also counts two vectors as equal when their
    /// difference is within a tiny tolerance.
    /// </summary>
    public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
    public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
    public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
    public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    public override bool Equals(object o) { return o is Vector2 && (Vector2)o == this; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2); }
    public override string ToString() { return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ")"; }
  }

  public struct Vector3 {
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) : this(x, y, 0) { }
    public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
    public static Vector3 one { get { return new Vector3(1, 1, 1); } }
    public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
    public Vector3 normalized {
      get { float m = magnitude; return m > 1e-5f ? this / m : zero; }
    }
    public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
    public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
    public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    public static Vector3 operator *(float d, Vector3 a) { return a * d; }
    public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
    public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
    public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
    public override bool Equals(object o) { return o is Vector3 && (Vector3)o == this; }
    public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
    public override string ToString() { return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")"; }
  }

  // Rotations as unit quaternions; Euler angles in degrees, applied z, then x, then y as Unity does.
  public struct Quaternion {
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

    public static Quaternion AngleAxis(float degrees, Vector3 axis) {
      Vector3 n = axis.normalized;
      float h = degrees * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
      return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(h));
    }

    public static Quaternion Euler(float x, float y, float z) {
      return AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, new Vector3(0, 0, 1));
    }
    public static Quaternion Euler(Vector3 v) { return Euler(v.x, v.y, v.z); }

    public Vector3 eulerAngles {
      get {
        float sx = 2 * (w * x - y * z);
        float ax = Math.Abs(sx) >= 1 ? 90 * Math.Sign(sx) : (float)Math.Asin(sx) * Mathf.Rad2Deg;
        float ay = (float)Math.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y)) * Mathf.Rad2Deg;
        float az = (float)Math.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z)) * Mathf.Rad2Deg;
        return new Vector3(Repeat360(ax), Repeat360(ay), Repeat360(az));
      }
    }

    static float Repeat360(float a) {
      a %= 360f;
      if (a < 0) a += 360f;
      return Math.Abs(a - 360f) < 1e-3f ? 0 : a;
    }

    // The rotation that turns direction from onto direction to; a zero vector gives no rotation.
    public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
      Vector3 a = from.normalized, b = to.normalized;
      if (a == Vector3.zero || b == Vector3.zero) return identity;
      float dot = a.x * b.x + a.y * b.y + a.z * b.z;
      if (dot < -0.99999f) {
        Vector3 axis = Math.Abs(a.x) < 0.9f ? Cross(new Vector3(1, 0, 0), a) : Cross(new Vector3(0, 1, 0), a);
        return AngleAxis(180, axis);
      }
      Vector3 c = Cross(a, b);
      return Normalize(new Quaternion(c.x, c.y, c.z, 1 + dot));
    }

    static Vector3 Cross(Vector3 a, Vector3 b) {
      return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    }

    static Quaternion Normalize(Quaternion q) {
      float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
      return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) {
      return new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    }

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      Vector3 u = new Vector3(q.x, q.y, q.z);
      Vector3 t = 2 * Cross(u, v);
      return v + q.w * t + Cross(u, t);
    }

    public static bool operator ==(Quaternion a, Quaternion b) {
      // Takes the absolute dot product against 0.99999, so a quaternion and its negation count as
      // equal; Unity compares the signed dot product against the tighter bound 1 minus 1e-6.
      return Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.99999f;
    }
    public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }
    public override bool Equals(object o) { return o is Quaternion && (Quaternion)o == this; }
    public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode() ^ w.GetHashCode(); }
  }

  public struct Color {
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1) { }
    public static Color white { get { return new Color(1, 1, 1, 1); } }
    public static Color black { get { return new Color(0, 0, 0, 1); } }
    public static Color clear { get { return new Color(0, 0, 0, 0); } }
    public static Color yellow { get { return new Color(1, 0.92f, 0.016f, 1); } }
    public static Color green { get { return new Color(0, 1, 0, 1); } }
    public static bool operator ==(Color x, Color y) {
      // Each channel may differ by up to 1e-4 here; Unity's Color == compares the colours as
      // four-component vectors, with a much smaller tolerance on the distance between them.
      return Math.Abs(x.r - y.r) < 1e-4f && Math.Abs(x.g - y.g) < 1e-4f && Math.Abs(x.b - y.b) < 1e-4f && Math.Abs(x.a - y.a) < 1e-4f;
    }
    public static bool operator !=(Color x, Color y) { return !(x == y); }
    public override bool Equals(object o) { return o is Color && (Color)o == this; }
    public override int GetHashCode() { return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode(); }
    public override string ToString() { return "RGBA(" + r.ToString("F3") + ", " + g.ToString("F3") + ", " + b.ToString("F3") + ", " + a.ToString("F3") + ")"; }
  }

  public struct Rect {
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    public float xMin { get { return x; } }
    public float yMin { get { return y; } }
    public float xMax { get { return x + width; } }
    public float yMax { get { return y + height; } }
    public bool Contains(Vector3 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
    public bool Contains(Vector2 p) { return Contains((Vector3)p); }
  }

  public struct Bounds {
    public Vector3 center, extents;
    public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    public Vector3 size { get { return extents * 2; } }
    public Vector3 min { get { return center - extents; } }
    public Vector3 max { get { return center + extents; } }
  }

  public struct Matrix4x4 {
    /// <summary>
    /// Unity's Matrix4x4 has all sixteen elements; this stub keeps only the four on the diagonal.
    /// </summary>
    public float m00, m11, m22, m33;
  }

  public static class Mathf {
    public const float Deg2Rad = (float)(Math.PI / 180);
    public const float Rad2Deg = (float)(180 / Math.PI);
    public static float Abs(float f) { return Math.Abs(f); }
    public static int Abs(int i) { return Math.Abs(i); }
    public static float Floor(float f) { return (float)Math.Floor(f); }
    public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
    // Unity rounds halves to the even number, as .NET does by default.
    public static float Round(float f) { return (float)Math.Round(f); }
    public static int RoundToInt(float f) { return (int)Math.Round(f); }
    public static float Sin(float f) { return (float)Math.Sin(f); }
    public static int Min(int a, int b) { return Math.Min(a, b); }
    public static float Min(float a, float b) { return Math.Min(a, b); }
    public static int Max(int a, int b) { return Math.Max(a, b); }
    public static float Max(float a, float b) { return Math.Max(a, b); }
    public static float Clamp01(float f) { return f < 0 ? 0 : f > 1 ? 1 : f; }
  }
}
