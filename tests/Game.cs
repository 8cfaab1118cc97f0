using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game afresh for a test as the example does (its scenes, its commands), with a new save
// file, the stand-in server beside the build and a fixed seed.
public static class Game {
  public static void Start(string scene, GameController.Mode mode = GameController.Mode.TUTORIAL, uint seed = 1) {
    // A fresh save file per test; the unique name keeps runs apart.
    PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "rustbucket-test-" + Guid.NewGuid() + ".txt");
    WWW.root = Path.Combine(AppContext.BaseDirectory, "server");
    Restart(scene, mode, seed);
  }

  // As the game is started again on the same machine: the save file and the server stay.
  public static void Restart(string scene, GameController.Mode mode = GameController.Mode.TUTORIAL, uint seed = 1) {
    // Every test runs in one process, so all static state is reset here; tests don't run in
    // parallel for the same reason.
    Host.Reset();
    Scenes.Init();
    InitGame.initialized = false;
    AdsManager.instance = null;
    CrossPromotion.instance = null;
    TransitionCanvas.current = null;
    PopUp.activePopUp = null;
    GameServices.achievements.Clear();
    GameController.mode = mode;
    GameController.selectedLevel = null;
    GameController.selectedLevelN = 0;
    GameController.coins = GameController.roomScore = 0;
    Map.firstPlay = true;
    Map.loadCheckpoint = false;
    Room.weaponDrop = 0;
    SceneManager.LoadScene(scene);
    Rng.Init(seed);
  }

  // A level of the test's own, started in the Main scene as the level select would.
  public static void Level(string yaml, string name = "ann1 basic movement") {
    Start("Title");
    TextAsset level = new TextAsset { name = name, text = yaml };
    // The yaml is registered under name, which must already be in NUM_LOOKUP.
    LevelSelectUI.DATA_LOOKUP[name] = level;
    LevelSelectUI.PlayLevel(LevelSelectUI.NUM_LOOKUP[name]);
    // Waits out two transition slides and two more frames.
    Host.Frames(2 * TransitionCanvas.SLIDE_FRAMES + 2);
  }

  // A 5x4 room for the tests' own levels; the player starts at (2,4) facing up, the exit is at (5,1).
  public const string ROOM = @"
start: [2, 4]
dir: up
rows:
  - '#######'
  - '#.....#'
  - '#.....#'
  - '#.....#'
  - '#.....#'
  - '#######'
things:
  - {id: Exit, at: [5, 1]}
";

  // The thing of type T standing at (x, y).
  public static T At<T>(int x, int y) where T : Tile {
    // Returns null when no T stands there.
    return gc.map.allTiles.OfType<T>().FirstOrDefault(t => t.pos == new Pos(x, y));
  }

  public static void Run(params string[] commands) {
    foreach (string c in commands) Program.Run(c);
  }

  public static GameController gc { get { return Tile.gc; } }
  public static Player player { get { return Tile.gc.player; } }
  public static string scene { get { return SceneManager.GetActiveScene().name; } }

  public static T Find<T>(string name) where T : Component {
    // First throws if no object of that name has a T.
    return Host.objects.Where(g => g.name == name).Select(g => g.GetComponent<T>()).First(c => c != null);
  }

  public static bool Said(string line) {
    // A prefix match, so "sound: thud_" matches any such sound.
    return Host.said.Any(s => s.StartsWith(line));
  }
}
