// Stand-in for Unity's UI, events, pointer events and scene management (UnityEngine.UI,
// UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.SceneManagement), with the members the
// game calls. Buttons keep their listeners and run them on a click; LoadScene destroys what isn't kept,
// says the scene on standard output and raises sceneLoaded, where the host builds the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events {
  public delegate void UnityAction();
  public delegate void UnityAction<T0, T1>(T0 a, T1 b);

  public class UnityEvent {
    List<UnityAction> listeners = new List<UnityAction>();
    public void AddListener(UnityAction call) { listeners.Add(call); }
    public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
  }
}

namespace UnityEngine.EventSystems {
  public class PointerEventData {
    public Vector2 position;
  }

  public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData data); }
  public interface IPointerExitHandler { void OnPointerExit(PointerEventData data); }
  public interface IPointerDownHandler { void OnPointerDown(PointerEventData data); }
  public interface IPointerUpHandler { void OnPointerUp(PointerEventData data); }
}

namespace UnityEngine.UI {
  using UnityEngine.Events;

  public class Graphic : Behaviour {
    public Color color = Color.white;
    public RectTransform rectTransform { get { return transform as RectTransform; } }
  }

  public class Image : Graphic {
    public Sprite sprite;
  }

  public class Text : Graphic {
    public string text;
    public Font font;
    public int fontSize = 14;
  }

  public struct SpriteState {
    public Sprite highlightedSprite;
    public Sprite pressedSprite;
  }

  public class Selectable : Behaviour {
    public bool interactable = true;
    public SpriteState spriteState;
    public Image image { get { return GetComponent<Image>(); } }
  }

  public class Button : Selectable {
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new ButtonClickedEvent();

    // A person's click: only an enabled, interactable button on a live object answers.
    public void Click() {
      if (interactable && isActiveAndEnabled) onClick.Invoke();
    }
  }

  public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.SceneManagement {
  using UnityEngine.Events;

  public enum LoadSceneMode { Single, Additive }

  public struct Scene {
    public string name;
  }

  public static class SceneManager {
    static Scene active;
    static string pending;
    public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

    public static Scene GetActiveScene() { return active; }

    // As in Unity, a load asked for during a frame happens when the frame ends.
    public static void LoadScene(string name) {
      pending = name;
      if (!Host.inFrame) LoadPending();
    }

    internal static void LoadPending() {
      if (pending == null) return;
      string name = pending;
      pending = null;
      foreach (GameObject g in Host.objects.ToList()) {
        if (g.transform.parent == null && !g.keep) Object.DestroyImmediate(g);
      }
      active = new Scene { name = name };
      Host.Say("scene: " + name);
      if (sceneLoaded != null) sceneLoaded(active, LoadSceneMode.Single);
    }
  }
}
