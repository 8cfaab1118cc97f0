using UnityEngine;
using System.Collections.Generic;

// The Main scene's controller: builds the map (a level, or endless mode's first room) and the player,
// then runs each frame: the turn, the anims, the gfxs, the camera, the depth sort and the sound queue.
// A turn is the player's phase then the enemies' phase, each Actor.MOVE_FRAMES frames long.
public class GameController : MonoBehaviour {
  public enum Mode { MAIN, TUTORIAL, ENDLESS }
  public enum State { NORMAL, PLAYER_TURN, ENEMY_TURN, CHECKPOINT, GAME_OVER, WIN }

  public const int DEATH_PAUSE = 25;
  public const int RESTART_DELAY = 45;
  public const int WIN_DELAY = 60;
  public const int CONTINUE_PRICE = 10;

  public static Mode mode = Mode.TUTORIAL;
  public static TextAsset selectedLevel;
  public static int selectedLevelN;
  public static int coins;
  public static int roomScore;
  public static bool paidGame;
  public static SavedNumber coinsBest;
  public static SavedNumber roomBest;
  public static SavedNumber roomPaidBest;
  public static SavedNumber totalCoins;

  public Camera cam;
  public GameUI gameUI;
  public GameObject popUpHolder;
  public GameObject backAnchor;

  public Player player;
  public Map map;
  public CameraControl camControl;
  public List<Gfx> gfxs = new List<Gfx>();
  public int height;
  public State state;
  public State phase; // the phase under way: a checkpoint met in it hands the turn back to it
  public int turnCount;
  public int actionCount;
  public int moveCount;
  public int deathPause;
  public int countdown;
  Stack<SpriteRenderer> spritePool = new Stack<SpriteRenderer>();

  public static void InitScores() {
    coinsBest = new SavedNumber("coinsBest");
    roomBest = new SavedNumber("roomBest");
    roomPaidBest = new SavedNumber("roomPaidBest");
    totalCoins = new SavedNumber("totalCoins");
  }

  // Pays from the run's coins when there are enough.
  public static bool BuyWithGold(int price) {
    // coins never goes below zero here.
    if (coins < price) return false;
    coins -= price;
    Tile.gc.UpdateScoreText();
    return true;
  }

  void Start() {
    InitGame.Go(TransitionCanvas.prefab);
    Tile.gc = Gfx.gc = Anim.gc = Room.gc = LevelButton.gc = this;
    map = Map.map = Tile.map = Room.map = new Map();
    camControl = new CameraControl(cam, false, false);
    Achievements.InitSession();
    if (mode == Mode.ENDLESS) {
      coins = roomScore = 0;
      Room.Create(new Pos(), new Pos(), map.tiles);
      player = new Player(0, 0, Tile.Dir.DOWN);
    } else {
      map.Load(selectedLevel);
      player = new Player(Map.playerStart.x, Map.playerStart.y, Map.startDir);
    }
    camControl.setTarget(player.ToCam());
    camControl.SkipPan();
    // Back at a checkpoint, the camera pans over from where the player fell.
    if (Map.loadCheckpoint) camControl.real = Map.camStart;
    UpdateScoreText();
    UpdateDanger();
    state = State.NORMAL;
  }

  void Update() {
    // During the death pause no turn runs, but anims, gfxs, the camera and sound carry on.
    if (deathPause > 0) {
      if (--deathPause == 0) {
        // Copied, since actors may leave the list in these calls.
        foreach (Actor a in map.enemyActors.ToArray()) a.PlayerDeathPauseEnd();
        player.DeathAnim();
      }
    } else {
      Turn();
    }
    map.RunAnims();
    RunGfxs();
    camControl.Main();
    DepthSorter.Sort();
    SoundManager.Main();
    player.UpdateDangerMap();
  }

  void Turn() {
    switch (state) {
      case State.NORMAL:
        if (!player.active) {
          BeginGameOver();
        } else if (camControl.lookAts.Count == 0) {
          player.LoadInput();
          // Checked again, since loading input may end the player.
          if (player.active && player.input != Tile.Dir.NONE && !player.Stupid()) BeginPhase(State.PLAYER_TURN);
        }
        break;
      case State.PLAYER_TURN:
      case State.ENEMY_TURN:
        if (moveCount > 0) {
          MovePhase();
        } else if (camControl.lookAts.Count == 0) {
          if (state == State.ENEMY_TURN) {
            UpdateDanger();
            state = State.NORMAL;
          } else if (player.active) {
            BeginPhase(State.ENEMY_TURN);
          } else {
            BeginGameOver();
          }
        }
        break;
      case State.CHECKPOINT:
        // The checkpoint is saved, then the interrupted phase goes on.
        PlayerPrefs.SetString("checkpointStart", Map.playerStart.ToString());
        state = phase;
        break;
      case State.GAME_OVER:
        if (countdown > 0 && --countdown == 0) LevelSelectUI.PlayLevel(selectedLevelN, true);
        break;
      case State.WIN:
        if (countdown > 0 && --countdown == 0) {
          if (LevelSelectUI.CompleteLevel(selectedLevel.name)) TransitionCanvas.ToScene("Congrats");
          else LevelSelectUI.NextLevel();
        }
        break;
    }
  }

  List<Actor> PhaseActors() {
    // A copy, so actors added or removed mid-phase do not disturb the loop.
    return new List<Actor>(state == State.PLAYER_TURN ? map.playerActors : map.enemyActors);
  }

  void BeginPhase(State phase) {
    state = this.phase = phase;
    // actionCount counts every phase; turnCount counts only player phases.
    actionCount++;
    moveCount = Actor.MOVE_FRAMES;
    if (phase == State.PLAYER_TURN) {
      turnCount++;
      if (mode == Mode.ENDLESS) map.awakeRect = Room.rooms[Room.rooms.Count - 1];
      player.BeginTurn();
    } else if (player.stealthed == 0) {
      map.FloodWalkDist(player.pos);
    } else {
      // Hidden in the grass: the chasers lose the player.
      map.walkDist.Clear();
    }
    foreach (Actor a in PhaseActors()) {
      // Actors still spawning sit this phase out.
      if (a.active && a.state != Actor.State.SPAWN) a.BeginTurn();
    }
  }

  // moveCount runs MOVE_FRAMES..1 while the actors move.
  void MovePhase() {
    bool playerPhase = state == State.PLAYER_TURN;
    if (playerPhase) player.Main();
    foreach (Actor a in PhaseActors()) {
      if (a.active) a.Main();
    }
    if (--moveCount > 0) return;
    // A checkpoint or the exit may change the state as the player ends the turn.
    List<Actor> actors = PhaseActors();
    if (playerPhase && player.active) player.EndTurn();
    foreach (Actor a in actors) {
      if (a.active) a.EndTurn();
    }
    foreach (Tile t in map.coverable.ToArray()) {
      if (t.active) t.CheckCovered();
    }
    TriggerKillSwitches();
    // Inactive entries are dropped only after all end-turns and kill switches have run.
    map.enemyActors.RemoveAll(a => !a.active);
    map.playerActors.RemoveAll(a => !a.active);
    map.enemyTargets.RemoveAll(t => !t.active);
    map.playerTargets.RemoveAll(t => !t.active);
    map.coverable.RemoveAll(t => !t.active);
  }

  // A kill switch fires when the last monster has fallen.
  void TriggerKillSwitches() {
    if (map.enemyActors.Exists(a => a.active && (a.prop & Tile.Prop.MONSTER) != 0)) return;
    foreach (Tile t in map.allTiles.ToArray()) {
      Switch s = t as Switch;
      // A covered kill switch does not fire.
      if (s != null && s.mode == Switch.Mode.KILL && !s.covered) s.Trigger();
    }
  }

  // The danger marks: what the enemies threaten next turn. A hidden player only fears flames and shots.
  void UpdateDanger() {
    map.dangerMap.Clear();
    foreach (Actor a in map.enemyActors.ToArray()) {
      if (a.active && (player.stealthed == 0 || a.stealthDanger)) a.SetDanger();
    }
  }

  void RunGfxs() {
    // Count is read again each pass, so gfxs added during Main also run this frame.
    for (int i = 0; i < gfxs.Count; i++) {
      if (gfxs[i].active) gfxs[i].Main();
    }
    // Walks backwards, so RemoveAt does not skip entries.
    for (int i = gfxs.Count - 1; i >= 0; i--) {
      if (gfxs[i].active) continue;
      Gfx g = gfxs[i];
      gfxs.RemoveAt(i);
      g.Kill(true);
    }
  }

  // Called as the player dies: the turn stops for the death pause, then the player bursts.
  public void GameOver() {
    deathPause = DEATH_PAUSE;
    foreach (Actor a in map.enemyActors.ToArray()) {
      if (a.active) a.PlayerDeathPauseBegin();
    }
  }

  // A level starts again at its last checkpoint; an endless run may go on for coins.
  void BeginGameOver() {
    state = State.GAME_OVER;
    if (mode != Mode.ENDLESS) {
      countdown = RESTART_DELAY;
      return;
    }
    player.CreateRespawnAnim();
    PopUp p = PopUp.CreatePopUp(PopUp.ID.CONTINUE, popUpHolder.transform);
    p.SetPrice(CONTINUE_PRICE, coins < CONTINUE_PRICE);
    p.yesButton.onClick.AddListener(Continue);
    p.noButton.onClick.AddListener(EndRun);
  }

  public void Continue() {
    // Too few coins ends the run.
    if (!BuyWithGold(CONTINUE_PRICE)) {
      EndRun();
      return;
    }
    PopUp.activePopUp.Close();
    player.Revive();
    UpdateDanger();
    state = State.NORMAL;
  }

  // The run is over: the bests and the total are saved, then the Fail screen.
  public void EndRun() {
    if (PopUp.activePopUp != null) PopUp.activePopUp.Close();
    SavedNumber best = paidGame ? roomPaidBest : roomBest;
    // Paid and unpaid runs keep separate room bests; every run adds to the total.
    if (roomScore > best.n) best.Set(roomScore);
    if (coins > coinsBest.n) coinsBest.Set(coins);
    totalCoins.Set(totalCoins.n + coins);
    TransitionCanvas.ToScene("Fail");
  }

  // Reached the exit: once the balloon has gone, the level is saved complete and the game goes on.
  public void Win() {
    state = State.WIN;
    countdown = WIN_DELAY;
  }

  public void UpdateScoreText() {
    gameUI.coins.value = coins;
    gameUI.rooms.value = roomScore;
  }

  public bool OnScreen(float x, float y, float margin) {
    Vector3 c = cam.transform.localPosition;
    return Mathf.Abs(x - c.x) <= CameraControl.HALF_WIDTH + margin && Mathf.Abs(y - c.y) <= CameraControl.HALF_HEIGHT + margin;
  }

  // A sprite object, from the pool when one is free; sorted ones get a DepthSorter (DepthSorter.last).
  public SpriteRenderer CreateSpriteObj(Sprite sprite, Vector3 pos, string layer, string name,
    Transform parent = null, bool sorted = true) {
    SpriteRenderer r;
    // A pooled object is reset, since its last user may have changed its colour, material,
    // rotation or scale.
    if (spritePool.Count > 0) {
      r = spritePool.Pop();
      r.gameObject.SetActive(true);
      r.gameObject.name = name;
      r.color = Tile.SHOW_COL;
      r.material = Lib.inst.spriteMaterial;
      r.transform.localRotation = Quaternion.identity;
      r.transform.localScale = Vector3.one;
    } else {
      r = new GameObject(name).AddComponent<SpriteRenderer>();
    }
    r.transform.SetParent(parent, false);
    r.transform.localPosition = pos;
    r.sprite = sprite;
    r.sortingLayerName = layer;
    // DepthSorter.Awake sets DepthSorter.last, so callers read it right after this returns.
    if (sorted) r.gameObject.AddComponent<DepthSorter>();
    return r;
  }

  public void DestroySpriteObj(SpriteRenderer r, DepthSorter sorter, bool pool = true) {
    // An inactive object is already pooled, so a second call does nothing and it is never pushed
    // twice.
    if (r == null || !r.gameObject.activeSelf) return;
    if (sorter != null) sorter.active = false;
    DepthSorter own = r.GetComponent<DepthSorter>();
    if (own != null) {
      own.active = false;
      // Removed at once, so that reuse adds a fresh DepthSorter to a clean object.
      DestroyImmediate(own);
    }
    if (pool) {
      r.gameObject.SetActive(false);
      spritePool.Push(r);
    } else {
      Destroy(r.gameObject);
    }
  }

  // Leaves blown about v (map space).
  public void CreateLeafDebris(Vector3 v, Sprite[] sprites, float spread, int count) {
    for (int i = 0; i < count; i++) {
      SpriteRenderer r = CreateSpriteObj(Rng.Pick(sprites), Vector3.zero, "fx", "leaf");
      // The z offset is never positive.
      Vector3 offset = new Vector3(Rng.GetFloat(-spread, spread), Rng.GetFloat(-spread, spread), -Rng.GetFloat(spread));
      gfxs.Add(new LeafDebrisGfx(r, DepthSorter.last, v + offset));
    }
  }

  // A thing falling into a pit.
  public void CreateFallDebris(Tile t) {
    SpriteRenderer r = CreateSpriteObj(t.renderer.sprite, t.ToVector3(), "tile", "fall", null, false);
    gfxs.Add(new GravityGfx(r, t.ToVector3(), Vector3.zero, Vector3.one, new Vector3(0, -0.5f, 0)));
  }
}
