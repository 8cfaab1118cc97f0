using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Plays Unity's part: `dotnet run --project example [-- SCENE [MODE]]` loads SCENE (default Intro), with
// GameController.mode set to MODE if given, then reads commands from standard input, one a line, and
// runs frames after each. What a player would see or hear is printed by the stand-in, a line each.
public static class Program {
  public const int FRAMES_PER_COMMAND = 30;
  public const float SWIPE_LENGTH = 40f;

  static GameObject hovered;
  static PopUp shownPopUp;

  public static int Main(string[] args) {
    if (WWW.root == null) WWW.root = Path.Combine(AppContext.BaseDirectory, "server");
    Scenes.Init();
    if (args.Length > 1) GameController.mode = (GameController.Mode)Enum.Parse(typeof(GameController.Mode), args[1], true);
    SceneManager.LoadScene(args.Length > 0 ? args[0] : "Intro");
    Host.Frame(); // the scene's first frame (its Awake and Start) runs before any input, as in Unity
    string line;
    while ((line = Console.ReadLine()) != null) {
      if (line.Trim() != "") Run(line.Trim());
    }
    return 0;
  }

  // One command: up, down, left, right, space, escape, any (a key for one frame), click NAME (a
  // button), hover NAME (the pointer moves over it), swipe DIR (on the screen), frames N.
  public static void Run(string command) {
    string[] words = command.Split(new[] { ' ' }, 2);
    string arg = words.Length > 1 ? words[1] : "";
    int frames = FRAMES_PER_COMMAND;
    switch (words[0]) {
      case "up": Input.PressKey(KeyCode.UpArrow); break;
      case "down": Input.PressKey(KeyCode.DownArrow); break;
      case "left": Input.PressKey(KeyCode.LeftArrow); break;
      case "right": Input.PressKey(KeyCode.RightArrow); break;
      case "space": Input.PressKey(KeyCode.Space); break;
      case "escape": Input.PressKey(KeyCode.Escape); break;
      case "any": Input.PressKey(KeyCode.Return); break;
      case "click": Click(arg); break;
      case "hover": Hover(arg); break;
      case "swipe": Swipe(arg); break;
      case "frames": frames = int.Parse(arg); break;
      default:
        Console.WriteLine("unknown command: " + command);
        return;
    }
    Host.Frames(frames);
    if (PopUp.activePopUp != shownPopUp) {
      shownPopUp = PopUp.activePopUp;
      if (shownPopUp != null) {
        string buttons = string.Join(", ", shownPopUp.GetComponentsInChildren<Button>().Select(b => b.name));
        Console.WriteLine("popup: " + shownPopUp.id + " (" + buttons + ")");
      }
    }
  }

  static GameObject Find(string name) {
    return Host.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
  }

  static void Click(string name) {
    GameObject obj = Find(name);
    Button b = obj == null ? null : obj.GetComponent<Button>();
    if (b == null) Console.WriteLine("no button: " + name);
    else b.Click();
  }

  static void Hover(string name) {
    PointerEventData data = new PointerEventData();
    if (hovered != null) {
      foreach (IPointerExitHandler h in hovered.GetComponentsInChildren<IPointerExitHandler>()) h.OnPointerExit(data);
    }
    hovered = Find(name);
    if (hovered == null) Console.WriteLine("nothing called: " + name);
    else foreach (IPointerEnterHandler h in hovered.GetComponentsInChildren<IPointerEnterHandler>()) h.OnPointerEnter(data);
  }

  static void Swipe(string dir) {
    Vector2 to = dir == "up" ? new Vector2(0, 1) : dir == "down" ? new Vector2(0, -1)
      : dir == "left" ? new Vector2(-1, 0) : new Vector2(1, 0);
    foreach (SwipePlate plate in Host.objects.SelectMany(g => g.GetComponentsInChildren<SwipePlate>()).ToList()) {
      plate.OnPointerDown(new PointerEventData { position = Vector2.zero });
      plate.OnPointerUp(new PointerEventData { position = to * SWIPE_LENGTH });
    }
  }
}
