/*
 * Builds each scene's objects when SceneManager reports a load. Init hooks Build to sceneLoaded
 * and makes the persistent, inactive transition prefab, so it has to run before the first
 * LoadScene. Build makes a camera. For any scene but Intro, if InitGame has not run yet, it does
 * the game's setup and adds the services. It then picks a builder by scene name; a name with no
 * case gets only the camera. Builders make objects through Add, which fills fields while the
 * object is inactive. The small helpers make children, buttons, digit displays and blank sprites
 * of given sizes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// Unity's part for the game's scenes (the scene files are engine files and not written): when a scene
// loads, its objects are built with what the inspector would have filled in: the scripts' fields, the
// buttons' onClick, and blank placeholder sprites for the missing art.
public static class Scenes {
  public static GameObject transitionPrefab;
  public static Camera camera;

  static bool hooked;

  public static void Init() {
    // The hooked flag stops a second Init from subscribing Build again, which would build every
    // scene twice; the prefab is still remade on each call.
    if (!hooked) SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
    hooked = true;
    transitionPrefab = Obj("TransitionCanvas", null);
    // Deactivated before TransitionCanvas is added, as Add does, so the prefab's own script does
    // not wake.
    transitionPrefab.SetActive(false);
    transitionPrefab.AddComponent<TransitionCanvas>();
    UnityEngine.Object.DontDestroyOnLoad(transitionPrefab);
  }

  public static void Build(string name) {
    // Every load makes a new orthographic camera at z -10, and the static camera field moves to
    // it; MainScene passes that one to GameController.
    GameObject c = new GameObject("Main Camera");
    c.tag = "MainCamera";
    c.transform.localPosition = new Vector3(0, 0, -10);
    camera = c.AddComponent<Camera>();
    camera.orthographic = true;
    // Started past the Intro, the game is set up as the Intro would have done.
    if (name != "Intro" && !InitGame.initialized) {
      // Intro adds the services itself, so starting past Intro is the only way they are added
      // here.
      InitGame.Go(transitionPrefab);
      Services();
    }
    switch (name) {
      case "Intro": Intro(); break;
      case "Title": Button("playButton", null, () => TransitionCanvas.ToScene("ModeSelect")); break;
      case "ModeSelect":
        // The levels button sets TUTORIAL and goes to LevelSelect; the endless button sets ENDLESS
        // and goes straight to Main.
        Button("levelsButton", null, InMode(GameController.Mode.TUTORIAL, () => TransitionCanvas.ToScene("LevelSelect")));
        Button("endlessButton", null, InMode(GameController.Mode.ENDLESS, () => TransitionCanvas.ToScene("Main")));
        Button("backButton", null, () => TransitionCanvas.ToScene("Title"));
        break;
      case "LevelSelect": LevelSelect(); break;
      case "Main": MainScene(); break;
      case "Congrats": Congrats(); break;
      case "Fail": Fail(); break;
      case "Settings": Settings(); break;
    }
  }

  // A button that chooses the game mode before it goes on (the levels are TUTORIAL, as in SegueLevel).
  static UnityAction InMode(GameController.Mode mode, UnityAction then) {
    // The mode is set before then runs, so a scene load that then starts sees the new mode.
    return () => {
      GameController.mode = mode;
      then();
    };
  }

  static void Intro() {
    Add<IntroUI>("IntroUI", null, ui => {
      ui.transitionCanvas = transitionPrefab;
      ui.ralnozoButton = Button("ralnozoButton", ui.transform, ui.OnPressRalnozo);
    });
    Services();
  }

  // The ads and cross promotion singletons, kept across scenes.
  static void Services() {
    Add<AdsManager>("AdsManager", null, null);
    Add<CrossPromotion>("CrossPromotion", null, null);
  }

  static void LevelSelect() {
    Add<LevelSelectUI>("LevelSelectUI", null, ui => {
      // Ten digit sprites of 5 by 7, and three 24 by 24 sprites each for the up and over states.
      ui.numberSprites = Sprites(10, 5, 7);
      ui.upSprites = Sprites(3, 24, 24);
      ui.overSprites = Sprites(3, 24, 24);
      ui.locked = Blank(24, 24);
      ui.cogButton = Button("cogButton", ui.transform, ui.OnPressCog);
      ui.backButton = Button("backButton", ui.transform, ui.OnPressBack);
      ui.googleServicesButton = Button("googleButton", ui.transform, null);
      ui.carousel = Add<Carousel>("carousel", ui.transform, null);
      ui.levels = new List<LevelButton>();
      // One LevelButton per LEVELS entry, named level1, level2 and so on under the carousel; its
      // Image, Button and num are added inside fill so they exist before it wakes.
      for (int i = 0; i < LevelSelectUI.LEVELS.Length; i++) {
        ui.levels.Add(Add<LevelButton>("level" + (i + 1), ui.carousel.transform, b => {
          b.gameObject.AddComponent<Image>();
          b.button = b.gameObject.AddComponent<Button>();
          b.num = Score("num", b.transform);
        }));
      }
    });
  }

  static void MainScene() {
    // Reaching Main outside ENDLESS with no level chosen, as when the run starts at Main, selects
    // the first entry of LEVELS.
    if (GameController.mode != GameController.Mode.ENDLESS && GameController.selectedLevel == null) {
      GameController.selectedLevel = LevelSelectUI.DATA_LOOKUP[LevelSelectUI.LEVELS[0]];
    }
    // Each Add activates its object at once, so Lib, the HUD and the swipe plate are awake before
    // GameController is created and filled.
    Add<Lib>("Lib", null, null);
    GameUI hud = Add<GameUI>("GameUI", null, ui => {
      ui.weaponPanel = Image("weaponPanel", ui.transform);
      ui.weaponIcon = Image("weaponIcon", ui.weaponPanel.transform);
      ui.charges = Score("charges", ui.weaponPanel.transform);
      ui.coins = Score("coins", ui.transform);
      ui.rooms = Score("rooms", ui.transform);
    });
    Add<SwipePlate>("SwipePlate", null, null);
    Add<GameController>("GameController", null, gc => {
      gc.cam = camera;
      gc.gameUI = hud;
      gc.popUpHolder = Obj("popUpHolder", null);
      // backAnchor hangs under the camera, while popUpHolder sits at the root.
      gc.backAnchor = Obj("backAnchor", camera.transform);
    });
  }

  static void Congrats() {
    Add<CongratsUI>("CongratsUI", null, ui => {
      ui.backPanel = Image("backPanel", ui.transform);
      ui.altPanelSprite = Blank(160, 284);
      ui.nextButton = Button("nextButton", ui.transform, ui.OnPressNext);
      // The share button is wired but not stored on the UI.
      Button("shareButton", ui.transform, ui.OnPressShare);
    });
  }

  static void Fail() {
    Add<FailUI>("FailUI", null, ui => {
      ui.shareButton = Button("shareButton", ui.transform, ui.OnPressShare);
      ui.retryButton = Button("retryButton", ui.transform, ui.OnPressRetry);
      ui.removeAdsButton = Button("removeAdsButton", ui.transform, ui.OnPressRemoveAds);
      ui.ralnozoButton = Button("ralnozoButton", ui.transform, ui.OnPressRalnozo);
      ui.backButton = Button("backButton", ui.transform, ui.OnPressBack);
      ui.cogButton = Button("cogButton", ui.transform, ui.OnPressCog);
      ui.leaderboardButton = Button("leaderboardButton", ui.transform, null);
      // Sets TUTORIAL before OnPressLevelSelect runs.
      Button("levelSelectButton", ui.transform, InMode(GameController.Mode.TUTORIAL, ui.OnPressLevelSelect));
      ui.roomScore = Score("roomScore", ui.transform);
      ui.roomBest = Score("roomBest", ui.transform);
      ui.coinScore = Score("coinScore", ui.transform);
      ui.coinBest = Score("coinBest", ui.transform);
      ui.totalCoins = Score("totalCoins", ui.transform);
      ui.roomScoreGoldNums = Sprites(10, 5, 7);
      ui.googleShareUp = Blank(24, 24);
      ui.googleShareOver = Blank(24, 24);
    });
  }

  static void Settings() {
    Add<SettingsUI>("SettingsUI", null, ui => ui.backButton = Button("backButton", ui.transform, ui.OnPressBack));
    Add<AchievementsButton>("achievementsButton", null, b => {
      b.gameObject.AddComponent<Image>();
      b.gameObject.AddComponent<Button>();
    });
  }

  // An object whose scripts wake once its fields are filled, as a scene's objects do.
  public static T Add<T>(string name, Transform parent, Action<T> fill) where T : Component, new() {
    GameObject obj = Obj(name, parent);
    // Kept inactive while the component is added and fill sets fields and adds children;
    // SetActive(true) then wakes them all together. If fill throws, the object stays inactive.
    obj.SetActive(false);
    T c = obj.AddComponent<T>();
    if (fill != null) fill(c);
    obj.SetActive(true);
    return c;
  }

  static GameObject Obj(string name, Transform parent) {
    GameObject obj = new GameObject(name);
    // Every object gets a RectTransform; SetParent with false keeps the local position, and a null
    // parent leaves it at the root.
    obj.AddComponent<RectTransform>();
    obj.transform.SetParent(parent, false);
    return obj;
  }

  static Image Image(string name, Transform parent) {
    Image image = Obj(name, parent).AddComponent<Image>();
    // Every Image starts with a 16 by 16 blank sprite.
    image.sprite = Blank(16, 16);
    return image;
  }

  static Button Button(string name, Transform parent, UnityAction onClick) {
    Image image = Image(name, parent);
    Button b = image.gameObject.AddComponent<Button>();
    // A null onClick gives a button with no listener.
    if (onClick != null) b.onClick.AddListener(onClick);
    return b;
  }

  static ScoreUI Score(string name, Transform parent) {
    ScoreUI s = Obj(name, parent).AddComponent<ScoreUI>();
    // Ten sprites, one for each digit 0 to 9.
    s.sprites = Sprites(10, 5, 7);
    return s;
  }

  static Sprite Blank(int width, int height) {
    // Centre pivot at 1 pixel per unit, so a 24 by 24 sprite spans 24 units.
    return Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1);
  }

  static Sprite[] Sprites(int count, int width, int height) {
    Sprite[] sprites = new Sprite[count];
    for (int i = 0; i < count; i++) sprites[i] = Blank(width, height);
    return sprites;
  }
}
