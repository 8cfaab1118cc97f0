// Stand-in for Unity's object model (UnityEngine): objects, game objects, components, transforms,
// behaviours and the renderers the game adds. Written from the game's calls, not from Unity's sources.
// A destroyed object compares equal to null and converts to false, as in Unity. AddComponent calls
// Awake at once on an active object (an inactive one wakes when activated); Host (UnityHost.cs) sends
// the other messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public class Object {
    public string name;
    internal bool destroyed;

    public static bool operator ==(Object a, Object b) {
      bool aNull = ReferenceEquals(a, null) || a.destroyed;
      bool bNull = ReferenceEquals(b, null) || b.destroyed;
      if (aNull || bNull) return aNull && bNull;
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) { return !(a == b); }
    public static implicit operator bool(Object o) { return o != null; }
    public override bool Equals(object o) { return o is Object && this == (Object)o; }
    public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
    /// <summary>
    /// Returns only the name; Unity's Object.ToString also adds the type in parentheses.
    /// </summary>
    public override string ToString() { return name; }

    // Unity destroys at the end of the frame; outside a frame it happens at once.
    public static void Destroy(Object o) {
      if (o == null) return;
      if (Host.inFrame) Host.pendingDestroys.Add(o);
      else DestroyImmediate(o);
    }

    public static void DestroyImmediate(Object o) {
      if (o == null) return;
      if (o is GameObject) (o as GameObject).DestroyTree();
      else if (o is Component) (o as Component).Detach();
      else o.destroyed = true;
    }

    public static void DontDestroyOnLoad(Object o) {
      GameObject g = o is Component ? (o as Component).gameObject : o as GameObject;
      if (g != null) g.keep = true;
    }

    public static T Instantiate<T>(T original) where T : Object {
      GameObject source = original is Component ? (original as Component).gameObject : original as GameObject;
      Dictionary<object, object> clones = new Dictionary<object, object>();
      GameObject copy = Clone(source, null, clones);
      copy.name = source.name + "(Clone)";
      foreach (KeyValuePair<object, object> pair in clones.ToList()) {
        if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, clones);
      }
      if (copy.activeInHierarchy) copy.AwakeTree();
      return (T)clones[original];
    }

    static GameObject Clone(GameObject source, Transform parent, Dictionary<object, object> clones) {
      GameObject copy = new GameObject(source.name);
      if (source.transform is RectTransform) copy.MakeRectTransform();
      copy.tag = source.tag;
      copy.layer = source.layer;
      copy.SetActive(source.activeSelf);
      if (parent != null) copy.transform.SetParent(parent, false);
      copy.transform.localPosition = source.transform.localPosition;
      copy.transform.localRotation = source.transform.localRotation;
      copy.transform.localScale = source.transform.localScale;
      if (source.transform is RectTransform) {
        (copy.transform as RectTransform).sizeDelta = (source.transform as RectTransform).sizeDelta;
      }
      clones[source] = copy;
      clones[source.transform] = copy.transform;
      foreach (Component c in source.components) {
        if (c is Transform) continue;
        Component n = (Component)Activator.CreateInstance(c.GetType());
        copy.Attach(n);
        clones[c] = n;
      }
      foreach (Transform child in source.transform) Clone(child.gameObject, copy.transform, clones);
      return copy;
    }

    // Copies a component's own fields, pointing references inside the copied tree at their copies.
    static void CopyFields(object from, object to, Dictionary<object, object> clones) {
      // Copies every instance field, private and unserialized ones included, and shares any
      // referenced object outside the copied tree; Unity's Instantiate copies only serialized
      // fields and duplicates nested serializable objects.
      for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType) {
        // Fields of Behaviour are skipped, so the clone of a disabled behaviour comes out enabled
        // here, whereas Unity keeps the original's enabled state.
        if (t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
          object v = f.GetValue(from);
          if (v is IList && (v is Array || v.GetType().IsGenericType)) {
            IList list = (IList)v;
            IList copy = v is Array ? (IList)Array.CreateInstance(v.GetType().GetElementType(), list.Count) : (IList)Activator.CreateInstance(v.GetType());
            for (int i = 0; i < list.Count; i++) {
              object e = list[i] != null && clones.ContainsKey(list[i]) ? clones[list[i]] : list[i];
              if (copy is Array) copy[i] = e; else copy.Add(e);
            }
            v = copy;
          } else if (v != null && clones.ContainsKey(v)) {
            v = clones[v];
          }
          f.SetValue(to, v);
        }
      }
    }
  }

  public sealed class GameObject : Object {
    internal List<Component> components = new List<Component>();
    internal bool keep;
    bool active = true;
    public Transform transform;
    public string tag = "Untagged";
    public int layer;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) {
      this.name = name;
      transform = new Transform();
      Attach(transform);
      Host.objects.Add(this);
    }

    public GameObject gameObject { get { return this; } }
    public bool activeSelf { get { return active; } }
    public bool activeInHierarchy {
      get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    // Scripts on an inactive object wake when it is made active, as in Unity.
    public void SetActive(bool value) {
      active = value;
      if (activeInHierarchy) AwakeTree();
    }

    internal void AwakeTree() {
      foreach (Component c in components.ToList()) {
        MonoBehaviour b = c as MonoBehaviour;
        if (b != null && !b.awoken && !b.destroyed) {
          b.awoken = true;
          Host.Send(b, "Awake");
        }
      }
      foreach (Transform child in transform) {
        if (child.gameObject.activeSelf) child.gameObject.AwakeTree();
      }
    }

    internal void Attach(Component c) {
      c.gameObject = this;
      components.Add(c);
      if (c is Renderer || c is Camera) Host.rendering.Add(c);
    }

    // UI components live on a RectTransform, as in Unity.
    internal void MakeRectTransform() {
      if (transform is RectTransform) return;
      RectTransform r = new RectTransform();
      r.CopyFrom(transform);
      components[components.IndexOf(transform)] = r;
      r.gameObject = this;
      transform.destroyed = true;
      transform = r;
    }

    public T AddComponent<T>() where T : Component, new() {
      return (T)AddComponent(typeof(T));
    }

    public Component AddComponent(Type type) {
      if (type == typeof(RectTransform)) {
        MakeRectTransform();
        return transform;
      }
      if (typeof(UI.Graphic).IsAssignableFrom(type) || typeof(UI.Selectable).IsAssignableFrom(type) || type == typeof(Canvas)) {
        MakeRectTransform();
      }
      Component c = (Component)Activator.CreateInstance(type);
      Attach(c);
      if (c is MonoBehaviour && activeInHierarchy) {
        ((MonoBehaviour)c).awoken = true;
        Host.Send(c, "Awake");
      }
      return c;
    }

    public T GetComponent<T>() {
      foreach (Component c in components) {
        if (c is T && !c.destroyed) return (T)(object)c;
      }
      return default(T);
    }

    /// <summary>
    /// Includes components on inactive children, unlike Unity's parameterless overload, which skips
    /// inactive objects.
    /// </summary>
    public T[] GetComponentsInChildren<T>() {
      List<T> found = new List<T>();
      foreach (Component c in components) if (c is T && !c.destroyed) found.Add((T)(object)c);
      foreach (Transform child in transform) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
      return found.ToArray();
    }

    internal void DestroyTree() {
      if (destroyed) return;
      foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree();
      foreach (Component c in components) {
        c.destroyed = true;
        Host.rendering.Remove(c);
      }
      transform.SetParent(null, false);
      destroyed = true;
      Host.objects.Remove(this);
    }
  }

  public class Component : Object {
    internal GameObject owner;
    public GameObject gameObject { get { return owner; } internal set { owner = value; } }
    public Transform transform { get { return owner.transform; } }
    public new string name { get { return owner.name; } set { owner.name = value; } }
    public string tag { get { return owner.tag; } set { owner.tag = value; } }
    public T GetComponent<T>() { return owner.GetComponent<T>(); }
    public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }

    internal void Detach() {
      destroyed = true;
      owner.components.Remove(this);
      Host.rendering.Remove(this);
    }
  }

  public class Transform : Component, IEnumerable {
    internal List<Transform> children = new List<Transform>();
    Transform parentTransform;
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    internal void CopyFrom(Transform t) {
      localPosition = t.localPosition;
      localRotation = t.localRotation;
      localScale = t.localScale;
      children = t.children;
      foreach (Transform c in children) c.parentTransform = this;
      parentTransform = t.parentTransform;
      if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(t)] = this;
    }

    public Transform parent {
      get { return parentTransform; }
      set { SetParent(value, true); }
    }

    public void SetParent(Transform p) { SetParent(p, true); }

    public void SetParent(Transform p, bool worldPositionStays) {
      Vector3 world = position;
      if (parentTransform != null) parentTransform.children.Remove(this);
      parentTransform = p;
      if (p != null) p.children.Add(this);
      // Only the world position is kept; in Unity, worldPositionStays also keeps the world
      // rotation and scale.
      if (worldPositionStays) position = world;
    }

    public Quaternion rotation {
      get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
    }

    public Vector3 lossyScale {
      get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
    }

    public Vector3 position {
      get {
        if (parentTransform == null) return localPosition;
        return parentTransform.position + parentTransform.rotation * Vector3.Scale(parentTransform.lossyScale, localPosition);
      }
      set {
        if (parentTransform == null) {
          localPosition = value;
          return;
        }
        Vector3 s = parentTransform.lossyScale;
        Quaternion r = parentTransform.rotation;
        Vector3 v = new Quaternion(-r.x, -r.y, -r.z, r.w) * (value - parentTransform.position);
        localPosition = new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
      }
    }

    public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
  }

  public class RectTransform : Transform {
    public Vector2 sizeDelta = new Vector2(100, 100);
  }

  public class Behaviour : Component {
    public bool enabled = true;
    public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
  }

  public class MonoBehaviour : Behaviour {
    internal bool awoken;
    internal bool started;

    public Coroutine StartCoroutine(IEnumerator routine) {
      Coroutine c = new Coroutine(this, routine);
      if (c.Step()) Host.coroutines.Add(c);
      return c;
    }

    // Runs the named method after that many seconds, counted in frames at the target rate.
    public void Invoke(string method, float seconds) {
      Host.invokes.Add(new Host.Invocation(this, method, Mathf.CeilToInt(seconds * Host.FrameRate())));
    }
  }

  public class Coroutine {
    MonoBehaviour owner;
    IEnumerator routine;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
      this.owner = owner;
      this.routine = routine;
    }

    // One step; false once the routine has ended or its behaviour is gone.
    internal bool Step() {
      // A coroutine here keeps running while its object is inactive; Unity stops it when the
      // object is deactivated.
      if (owner == null) return false;
      WWW waiting = routine.Current as WWW;
      if (waiting != null && !waiting.isDone) return true;
      // Any yielded value other than an unfinished WWW resumes on the next step, so WaitForSeconds
      // or a nested coroutine does not make it wait as it would in Unity.
      return routine.MoveNext();
    }
  }

  public class Renderer : Component {
    public bool enabled = true;
    public string sortingLayerName = "Default";
    public int sortingOrder;
    public Material material;
    internal bool visible;
  }

  public class SpriteRenderer : Renderer {
    public Sprite sprite;
    public Color color = Color.white;
  }

  public class MeshRenderer : Renderer { }

  public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

  public class Camera : Behaviour {
    public bool orthographic;
    public float orthographicSize = 5;
    public Color backgroundColor;
    public int cullingMask = -1;
    public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    public Rect rect = new Rect(0, 0, 1, 1);
    public RenderTexture targetTexture;

    public static Camera main {
      get {
        foreach (Component c in Host.rendering) {
          Camera cam = c as Camera;
          if (cam != null && cam.tag == "MainCamera" && cam.isActiveAndEnabled) return cam;
        }
        return null;
      }
    }

    /// <summary>
    /// Always an all-zero matrix, unlike Unity, which returns the camera's real projection.
    /// </summary>
    public Matrix4x4 projectionMatrix { get { return new Matrix4x4(); } }

    // No pixels: the target keeps its size.
    public void Render() { }
  }

  public class Canvas : Behaviour { }

  public class Animator : Behaviour {
    public RuntimeAnimatorController runtimeAnimatorController;
  }

  public class RuntimeAnimatorController : Object {
    public AnimationClip[] animationClips = new AnimationClip[0];
  }

  public class AnimationClip : Object {
    public float length;
  }

  [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class SpaceAttribute : Attribute {
    /// <summary>
    /// The argument is dropped here and in HeaderAttribute below; Unity stores the height and the
    /// header text in public fields.
    /// </summary>
    public SpaceAttribute(float height) { }
  }
  [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute {
    public HeaderAttribute(string header) { }
  }
  [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
}
