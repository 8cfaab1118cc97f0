// Stand-in for the Unity player loop (UnityEngine): Host runs a frame as Unity would: Start for new
// behaviours, Update, coroutines and invokes, LateUpdate, then rendering (OnBecameVisible and
// OnBecameInvisible as renderers appear and go, OnPostRender on each camera's scripts), then the
// destroys and the scene load asked for during the frame. There are no pixels and no speaker: what a
// person would see or hear (a scene loaded, a sound played, a URL opened) is one line on standard output.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public static class Host {
    public static List<GameObject> objects = new List<GameObject>();
    public static List<string> said = new List<string>();
    public static int frameCount;
    public static bool inFrame;
    internal static List<Component> rendering = new List<Component>();
    internal static List<Object> pendingDestroys = new List<Object>();
    internal static List<Coroutine> coroutines = new List<Coroutine>();
    internal static List<Invocation> invokes = new List<Invocation>();
    static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

    internal class Invocation {
      public MonoBehaviour owner;
      public string method;
      public int frames;
      public Invocation(MonoBehaviour owner, string method, int frames) {
        this.owner = owner;
        this.method = method;
        this.frames = frames;
      }
    }

    // One line of what a person would see or hear.
    public static void Say(string line) {
      said.Add(line);
      Console.WriteLine(line);
    }

    internal static int FrameRate() {
      return Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
    }

    // Sends a message by name, as Unity does: any instance method of that name with no parameters.
    public static void Send(Component c, string message) {
      Type t = c.GetType();
      string key = t.FullName + "." + message;
      MethodInfo m;
      if (!messages.TryGetValue(key, out m)) {
        for (Type s = t; s != null && m == null; s = s.BaseType) {
          m = s.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
        }
        messages[key] = m;
      }
      if (m == null) return;
      try {
        m.Invoke(c, null);
      } catch (TargetInvocationException e) {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
      }
    }

    static List<MonoBehaviour> Live() {
      List<MonoBehaviour> live = new List<MonoBehaviour>();
      foreach (GameObject g in objects.ToList()) {
        if (!g.activeInHierarchy) continue;
        foreach (Component c in g.components) {
          MonoBehaviour b = c as MonoBehaviour;
          if (b != null && b.enabled && !b.destroyed) live.Add(b);
        }
      }
      return live;
    }

    static void SendAll(List<MonoBehaviour> behaviours, string message) {
      foreach (MonoBehaviour b in behaviours) {
        if (b != null && b.enabled && b.gameObject.activeInHierarchy) Send(b, message);
      }
    }

    public static void Frame() {
      inFrame = true;
      frameCount++;
      List<MonoBehaviour> live = Live();
      foreach (MonoBehaviour b in live) {
        if (b != null && !b.started) {
          b.started = true;
          Send(b, "Start");
        }
      }
      SendAll(live, "Update");
      foreach (Coroutine c in coroutines.ToList()) {
        if (!c.Step()) coroutines.Remove(c);
      }
      foreach (Invocation i in invokes.ToList()) {
        if (--i.frames > 0) continue;
        invokes.Remove(i);
        if (i.owner != null) Send(i.owner, i.method);
      }
      SendAll(Live(), "LateUpdate");
      Render();
      inFrame = false;
      foreach (Object o in pendingDestroys.ToList()) Object.DestroyImmediate(o);
      pendingDestroys.Clear();
      Input.EndFrame();
      SceneManagement.SceneManager.LoadPending();
    }

    public static void Frames(int n) {
      for (int i = 0; i < n; i++) Frame();
    }

    static void Render() {
      GL.batches.Clear();
      foreach (Component c in rendering.ToList()) {
        Renderer r = c as Renderer;
        if (r == null || r.destroyed) continue;
        bool visible = r.enabled && r.gameObject.activeInHierarchy;
        if (visible == r.visible) continue;
        r.visible = visible;
        foreach (Component o in r.gameObject.components.ToList()) {
          if (o is MonoBehaviour) Send(o, visible ? "OnBecameVisible" : "OnBecameInvisible");
        }
      }
      foreach (Component c in rendering.ToList()) {
        Camera cam = c as Camera;
        if (cam == null || cam.destroyed || !cam.isActiveAndEnabled) continue;
        foreach (Component o in cam.gameObject.components.ToList()) {
          if (o is MonoBehaviour && ((MonoBehaviour)o).enabled) Send(o, "OnPostRender");
        }
      }
    }

    // Destroys every object, kept or not, and forgets what was pending: a clean start.
    public static void Reset() {
      foreach (GameObject g in objects.ToList()) Object.DestroyImmediate(g);
      objects.Clear();
      rendering.Clear();
      pendingDestroys.Clear();
      coroutines.Clear();
      invokes.Clear();
      said.Clear();
      Input.EndFrame();
    }
  }

  public enum KeyCode {
    None = 0, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119,
    UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    Joystick1Button4 = 354, Joystick1Button5 = 355, Joystick1Button6 = 356, Joystick1Button7 = 357
  }

  // The host presses keys for one frame; the arrow keys and WASD drive the two axes, as Unity's defaults do.
  public static class Input {
    static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

    public static void PressKey(KeyCode key) { pressed.Add(key); }
    internal static void EndFrame() { pressed.Clear(); }

    public static bool anyKey { get { return pressed.Count > 0; } }
    public static bool GetKey(KeyCode key) { return pressed.Contains(key); }
    public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }

    public static float GetAxisRaw(string axis) {
      switch (axis) {
        case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
        case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
      }
      return 0;
    }

    static float Axis(KeyCode a, KeyCode b) { return pressed.Contains(a) || pressed.Contains(b) ? 1 : 0; }
  }

  public static class Screen {
    public static int width = 640;
    public static int height = 1136;
  }

  public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }

  public static class Application {
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    public static int targetFrameRate = -1;
    public static void OpenURL(string url) { Host.Say("open URL: " + url); }
  }

  public static class QualitySettings {
    public static int vSyncCount;
  }

  public static class LayerMask {
    static string[] BUILT_IN = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
    public static int NameToLayer(string name) { return Array.IndexOf(BUILT_IN, name); }
  }

  // Unity's log: kept off standard output (the player doesn't see it); UNITY_LOG=1 shows it on standard error.
  public static class Debug {
    public static bool toConsole = Environment.GetEnvironmentVariable("UNITY_LOG") == "1";
    public static void Log(object message) {
      if (toConsole) Console.Error.WriteLine(message);
    }
  }

  // Drawing calls keep what they are given: each Begin..End is a batch, cleared as a frame renders.
  public static class GL {
    public const int LINES = 1;
    public const int QUADS = 7;

    public class Batch {
      public int mode;
      public Color color;
      public List<Vector3> vertices = new List<Vector3>();
    }

    public static List<Batch> batches = new List<Batch>();
    static Batch current;

    public static void Begin(int mode) { current = new Batch { mode = mode }; }
    public static void Color(Color c) { current.color = c; }
    public static void Vertex(Vector3 v) { current.vertices.Add(v); }
    public static void End() { batches.Add(current); current = null; }
    public static void PushMatrix() { }
    public static void PopMatrix() { }
    public static void LoadProjectionMatrix(Matrix4x4 m) { }
  }

  public static class Gizmos {
    public static Color color;
    public static void DrawWireCube(Vector3 center, Vector3 size) { }
  }
}
