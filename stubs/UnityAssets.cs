// Stand-in for Unity's assets and storage (UnityEngine): sprites and textures (sizes only, no pixels),
// materials, PlayerPrefs kept in a file, Resources read from the folder beside the build, and WWW,
// which reads the maker's web server from a folder of files standing in for it. Audio keeps what it is
// given and says each sound on standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
  public enum FilterMode { Point, Bilinear, Trilinear }
  public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }

  public class Texture : Object {
    public int width;
    public int height;
    public FilterMode filterMode = FilterMode.Bilinear;
  }

  public class Texture2D : Texture {
    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
    }
    public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

    public void ReadPixels(Rect source, int destX, int destY) { }
    public void Apply() { }

    // The size from a PNG's header: width and height are the first fields of IHDR.
    internal static Texture2D FromPNG(byte[] bytes, string name) {
      if (bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return null;
      int w = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
      int h = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
      Texture2D t = new Texture2D(w, h);
      t.name = name;
      return t;
    }
  }

  public class RenderTexture : Texture {
    public static RenderTexture active;
    public int depth;

    public static RenderTexture GetTemporary(int width, int height, int depth) {
      return new RenderTexture { width = width, height = height, depth = depth };
    }
    public static void ReleaseTemporary(RenderTexture t) { }
  }

  public class Sprite : Object {
    public Texture2D texture;
    public Rect rect;
    public Vector2 pivot;
    public float pixelsPerUnit;
    public Bounds bounds;

    // pivot is normalised (0..1 of the rect), as Sprite.Create takes it.
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
      Sprite s = new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
      s.name = texture != null ? texture.name : null;
      s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
      Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0);
      s.bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y, 0), size);
      return s;
    }
  }

  public class Shader : Object {
    static Dictionary<string, int> ids = new Dictionary<string, int>();
    public static Shader Find(string name) { return new Shader { name = name }; }
    public static int PropertyToID(string name) {
      if (!ids.ContainsKey(name)) ids[name] = ids.Count + 1;
      return ids[name];
    }
  }

  public class Material : Object {
    public Shader shader;
    Dictionary<int, float> floats = new Dictionary<int, float>();

    public Material(Shader shader) {
      this.shader = shader;
      name = shader != null ? shader.name : null;
    }

    public void SetFloat(int id, float value) { floats[id] = value; }
    public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
    public bool SetPass(int pass) { return true; }
  }

  public class Font : Object { }

  public class TextAsset : Object {
    public string text;
  }

  public class AudioClip : Object {
    public int samples;
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
      return new AudioClip { name = name, samples = lengthSamples };
    }
  }

  public class AudioSource : Behaviour {
    public AudioClip clip;
    public float volume = 1;
    public bool loop;
    public bool isPlaying;

    public void PlayOneShot(AudioClip clip, float volumeScale) {
      Host.Say("sound: " + clip.name + " (volume " + (volume * volumeScale).ToString("0.00") + ")");
    }

    public void Play() { PlayDelayed(0); }

    public void PlayDelayed(float delay) {
      isPlaying = true;
      Host.Say("music: " + clip.name + (loop ? " (loop)" : ""));
    }

    public void Stop() { isPlaying = false; }
  }

  // Kept in a text file (a line a key) so that progress survives a restart; the path is a setting.
  public static class PlayerPrefs {
    public static string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH")
      ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RustBucket", "prefs.txt");
    static Dictionary<string, string> values;
    static string loadedFrom;

    static Dictionary<string, string> Values() {
      if (values == null || loadedFrom != path) {
        values = new Dictionary<string, string>();
        loadedFrom = path;
        if (File.Exists(path)) {
          foreach (string line in File.ReadAllLines(path)) {
            int tab = line.IndexOf('\t');
            if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
          }
        }
      }
      return values;
    }

    static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
    static string Unescape(string s) { return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\"); }

    static void Set(string key, string value) {
      Values()[key] = value;
      Save();
    }

    public static int GetInt(string key, int defaultValue = 0) {
      string v;
      int n;
      return Values().TryGetValue(key, out v) && int.TryParse(v, out n) ? n : defaultValue;
    }
    public static void SetInt(string key, int value) { Set(key, value.ToString()); }
    public static string GetString(string key, string defaultValue = "") {
      string v;
      return Values().TryGetValue(key, out v) ? v : defaultValue;
    }
    public static void SetString(string key, string value) { Set(key, value); }

    public static void Save() {
      string dir = Path.GetDirectoryName(Path.GetFullPath(path));
      Directory.CreateDirectory(dir);
      File.WriteAllLines(path, Values().Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
    }
  }

  // Assets are the files under the Resources folder beside the build (a setting): a text file is a
  // TextAsset, a PNG a Texture2D or a Sprite; a folder's assets come sorted by name. Missing gives null.
  public static class Resources {
    public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

    public static Object Load(string path) { return Load<Object>(path); }

    public static T Load<T>(string path) where T : Object {
      string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
      if (!Directory.Exists(dir)) return null;
      string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
      return file == null ? null : Asset(file, typeof(T)) as T;
    }

    public static T[] LoadAll<T>(string path) where T : Object {
      string dir = Path.Combine(root, path);
      if (!Directory.Exists(dir)) return new T[0];
      return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
        .OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
        .Select(f => Asset(f, typeof(T)) as T).Where(a => a != null).ToArray();
    }

    static Object Asset(string file, Type type) {
      string name = Path.GetFileNameWithoutExtension(file);
      if (Path.GetExtension(file).ToLowerInvariant() == ".png") {
        Texture2D t = Texture2D.FromPNG(File.ReadAllBytes(file), name);
        if (t != null && type == typeof(Sprite)) return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 1);
        return t;
      }
      if (type == typeof(Font)) return null;
      return new TextAsset { name = name, text = File.ReadAllText(file) };
    }
  }

  // The maker's web server can't be had: http://HOST/PATH is read from ROOT/HOST/PATH (a folder ending
  // in / gives its index.xml; the query is dropped). root is a setting; no root or no file sets error.
  public class WWW {
    public static string root = Environment.GetEnvironmentVariable("WWW_ROOT");
    public string url;
    public string error;
    public byte[] bytes;
    public bool isDone = true;

    public WWW(string url) {
      this.url = url;
      string path = url;
      int q = path.IndexOf('?');
      if (q >= 0) path = path.Substring(0, q);
      int scheme = path.IndexOf("://");
      if (scheme >= 0) path = path.Substring(scheme + 3);
      if (path.EndsWith("/")) path += "index.xml";
      string file = root == null ? null : Path.Combine(root, path);
      if (file == null || !File.Exists(file)) {
        error = root == null ? "Couldn't resolve host" : "404 Not Found";
        return;
      }
      bytes = File.ReadAllBytes(file);
    }

    public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
    public Texture2D texture { get { return bytes == null ? null : Texture2D.FromPNG(bytes, url); } }
  }
}
