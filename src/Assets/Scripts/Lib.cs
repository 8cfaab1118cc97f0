/*
 * Builds, in Awake, the materials, sprites and anim scene tables that other scripts read through
 * the static inst. BuildSprites fills every sprite field from textures made by Blank. BuildScenes
 * then turns short spec strings into name-to-AnimScene dictionaries through Table, Add and Each,
 * with frames from Frames. BuildSprites must run first, because Frames copies blank, which is null
 * until then. Anything reading Lib.inst or its fields has to run after this Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class Lib : MonoBehaviour {
  // The Main scene's asset library. The art is missing, so every sprite is a
  // blank placeholder and every anim scene is a run of blank frames.

  public static Lib inst;
  /// <summary>
  /// Looked up once in Awake from the property name "_FlashAmount"; this is the int key for that
  /// shader property.
  /// </summary>
  public static int flashAmountId;
  public Material flashMaterial, spriteMaterial;

  const int TILE_SIZE = 16;
  const int DEBRIS_SIZE = 4;
  const int DEBRIS_PIECES = 3;
  const int DIGIT_W = 5;
  const int DIGIT_H = 7;
  const int DIGIT_COUNT = 10;

  // Tile.DIR_TO_STRING, Weapon.SLASH, Turner suffixes, Friend / ShopKeeper ids.
  static readonly string[] DIRS = { "up", "right", "down", "left" };
  /// <summary>
  /// Used by both slashScenes and weaponEquipScenes, so each weapon name here gets a slash scene
  /// and its equip and break scenes.
  /// </summary>
  static readonly string[] SLASHES = { "player", "axe", "bow", "daggers", "hammer", "spear" };
  /// <summary>
  /// The empty suffix gives the plain names: "" yields "up*4" and "uptoright:3&gt;right", while
  /// "Gold" yields "upGold*4" and "uptorightGold:3&gt;rightGold".
  /// </summary>
  static readonly string[] PIG_SUFFIXES = { "", "Gold", "Push", "Tough", "Tougher" };
  static readonly string[] IDS = { "0", "1", "2", "3" };

  public Sprite blank, shadow, airShadow, wallShadow, gateFace, gateSide, telepadTarget;
  public Sprite axe, bow, daggers, hammer, spear, sword, price3, price5, price10;

  public Sprite[] arrowUp, checkpointLight, dangerCross, dangerCrossOutline, friendBalloon,
    ghostHide, procBorder, procFloor, leaves;

  public Sprite[] batDebris, batSetDebris, bishopDebris, crateDebris, crateWoodDebris,
    fighterDebris, fighterSetDebris, gateDebris, gateSetDebris, goldDebris, goldGateDebris,
    goldGateSetDebris, kingDebris, kingSetDebris, mimicDebris, mimicSetDebris, mokujinDebris,
    pigDebris, pigSetDebris, pigToughDebris, pigTougherDebris, playerDebris, playerSetDebris,
    pot1Debris, pot2Debris, potHitDebris, skeletonDebris, slimeDebris, snakeDebris,
    spawnerDebris, stoneDebris, villagerDebris, villagerSetDebris;

  public List<Sprite> roomDigits;

  public Dictionary<string, AnimScene> playerScenes, dangerCrossScenes, respawnMarkerScenes,
    balloonScenes, slashScenes, weaponEquipScenes, stepDustScenes, bangScenes;
  public Dictionary<string, AnimScene> coinScenes, checkpointScenes, softSwitchScenes,
    hardSwitchScenes, telepadScenes, doorScenes, lockScenes, bombScenes, chestScenes,
    flameScenes, fireBallScenes, turretScenes, goldGateScenes, arrowScenes;
  public Dictionary<string, AnimScene> spawnerScenes, spawnerIconScenes, spawnerSignScenes,
    skeletonScenes, slimeScenes, splitterScenes, splitterGoldScenes, pigScenes, batScenes,
    ghostScenes, kingScenes, bishopScenes, mimicScenes, mokujinScenes, snakeScenes;
  public Dictionary<string, AnimScene> keyScenes, keyWoodScenes, shieldScenes,
    shieldWoodScenes, fighterScenes, runnerScenes, villagerScenes, shopKeeperScenes;

  void Awake() {
    inst = this;
    flashAmountId = Shader.PropertyToID("_FlashAmount");
    flashMaterial = new Material(Shader.Find("Sprites/Flash"));
    spriteMaterial = new Material(Shader.Find("Sprites/Default"));
    BuildSprites();
    BuildScenes();
  }

  void BuildSprites() {
    blank = Blank(TILE_SIZE, TILE_SIZE);
    // Every one of these fields refers to the same blank sprite object.
    shadow = airShadow = wallShadow = gateFace = gateSide = telepadTarget = blank;
    axe = bow = daggers = hammer = spear = sword = price3 = price5 = price10 = blank;

    arrowUp = Frames(2);
    checkpointLight = Frames(2);
    dangerCross = Frames(2);
    dangerCrossOutline = Frames(2);
    friendBalloon = Frames(2);
    ghostHide = Frames(2);
    procBorder = Frames(2);
    procFloor = Frames(2);
    leaves = Pieces();

    batDebris = Pieces(); batSetDebris = Pieces(); bishopDebris = Pieces();
    crateDebris = Pieces(); crateWoodDebris = Pieces(); fighterDebris = Pieces();
    fighterSetDebris = Pieces(); gateDebris = Pieces(); gateSetDebris = Pieces();
    goldDebris = Pieces(); goldGateDebris = Pieces(); goldGateSetDebris = Pieces();
    kingDebris = Pieces(); kingSetDebris = Pieces(); mimicDebris = Pieces();
    mimicSetDebris = Pieces(); mokujinDebris = Pieces(); pigDebris = Pieces();
    pigSetDebris = Pieces(); pigToughDebris = Pieces(); pigTougherDebris = Pieces();
    playerDebris = Pieces(); playerSetDebris = Pieces(); pot1Debris = Pieces();
    pot2Debris = Pieces(); potHitDebris = Pieces(); skeletonDebris = Pieces();
    slimeDebris = Pieces(); snakeDebris = Pieces(); spawnerDebris = Pieces();
    stoneDebris = Pieces(); villagerDebris = Pieces(); villagerSetDebris = Pieces();

    roomDigits = new List<Sprite>();
    // One digit sprite is made and added ten times, so all ten entries are the same instance.
    Sprite digit = Blank(DIGIT_W, DIGIT_H);
    for (int i = 0; i < DIGIT_COUNT; i++) roomDigits.Add(digit);
  }

  // Spec syntax (comma separated): "name*N" loops N frames, "name:N" plays N
  // frames once and holds the last one (a Map.TempAnim effect ends there),
  // "name:N>next" plays once and then segues to scene "next".
  void BuildScenes() {
    // Each returns a single comma-joined string, "up*4,right*4,down*4,left*4", which Add later
    // splits back into four scenes.
    playerScenes = Table(Each(DIRS, "#*4"), "surprise:6,exit*4");
    dangerCrossScenes = Table("idle*4,outline*4");
    respawnMarkerScenes = Table("idle*4");
    balloonScenes = Table("idle*4");
    // Besides the two named scenes, this adds "player:4" through "spear:4", then "spear1:4",
    // "spear2:4" and "bow1:4" to "bow4:4".
    slashScenes = Table("enemy:4,hammerBig:5", Each(SLASHES, "#:4"),
      Each(new[] { "1", "2" }, "spear#:4"), Each(new[] { "1", "2", "3", "4" }, "bow#:4"));
    // For each weapon this gives a pair such as "axe:6,axeBreak:6".
    weaponEquipScenes = Table(Each(SLASHES, "#:6", "#Break:6"));
    stepDustScenes = Table("idle:4");
    bangScenes = Table("idle:6");

    coinScenes = Table("idle*6,spawn:6>idle,collect:6");
    checkpointScenes = Table("idle*4,on*4,onLight*4");
    softSwitchScenes = Table("up*2,down*2");
    hardSwitchScenes = Table("up*2,down*2");
    telepadScenes = Table("idle*4,out:6,in:6");
    doorScenes = Table("up*2,down*2,toUp:4,toDown:4");
    lockScenes = Table("up*2,open:6");
    bombScenes = Table("idle*4");
    chestScenes = Table("open:6");
    // Flame starts on phase idN - 1, which is -1 for a plain "Flame".
    flameScenes = Table("-1*4,0*4,1*4,2*4");
    fireBallScenes = Table("idle*4");
    turretScenes = Table(Each(DIRS, "#*2", "#Ready*4"));
    goldGateScenes = Table(Each(DIRS, "#*4"));
    arrowScenes = Table(Each(DIRS, "#*4"));

    spawnerScenes = Table("idle*4,create:6>idle");
    // "in" alone covers a spawner that was never given anything to spawn.
    spawnerIconScenes = Table("hidden*2,in:4,out:4>hidden",
      Each(new List<string>(Room.SPAWNER_LEGAL.Keys).ToArray(), "in#:4"));
    spawnerSignScenes = Table("hidden*2,in:4,out:4>hidden");
    skeletonScenes = Table("idle*4");
    slimeScenes = Table("idle*4,attack*4");
    splitterScenes = Table("idle*4,attack*4");
    splitterGoldScenes = Table("idle*4,attack*4");
    pigScenes = Table();
    // For each suffix there are 4 facing loops and 4 × 3 = 12 turns, so 16 scenes per suffix and
    // 80 in all.
    foreach (string s in PIG_SUFFIXES) {
      Add(pigScenes, Each(DIRS, "#" + s + "*4"));
      foreach (string a in DIRS) {
        foreach (string b in DIRS) {
          if (a != b) Add(pigScenes, a + "to" + b + s + ":3>" + b + s);
        }
      }
    }
    // A jump segues to the air loop and a landing back to the ground loop, e.g. "upJump:3>upAir"
    // and "upLand:3>up".
    batScenes = Table(Each(DIRS, "#*4", "#Jump:3>#Air", "#Land:3>#", "#Air*4"));
    ghostScenes = Table("idle*4,hide*4,death:8");
    kingScenes = Table("idle*4,in:4>idle,out:6");
    bishopScenes = Table("idle*4,in:4>idle,out:6");
    mimicScenes = Table("wait*4,open:6");
    mokujinScenes = Table("idle*4,ready*4,wake:4>idle,sleep:4,death:8");
    snakeScenes = Table("none*8", Each(DIRS, "#*4", "#Change:4>#"));

    keyScenes = Table("down*4,up*4,toDown:4>down,unlock:6");
    keyWoodScenes = Table("down*4,up*4,toDown:4>down,burn:8");
    shieldScenes = Table("down*4,up*4,toDown:4>down");
    shieldWoodScenes = Table("down*4,up*4,toDown:4>down,burn:8");
    fighterScenes = Table(Each(DIRS, "#*4"));
    runnerScenes = Table(Each(IDS, "#*4", "#collect:4", "#lift*4"));
    villagerScenes = Table(Each(IDS, "#*4", "#collect:4", "#lift*4"));
    // "yay#:6>#" becomes, for id "0", "yay0:6>0", which plays once and returns to the idle loop
    // "0".
    shopKeeperScenes = Table(Each(IDS, "#*4", "yay#:6>#"));
  }

  Dictionary<string, AnimScene> Table(params string[] specs) {
    Dictionary<string, AnimScene> table = new Dictionary<string, AnimScene>();
    // Each argument may hold several comma-separated specs; a name seen again overwrites the
    // earlier scene.
    foreach (string spec in specs) Add(table, spec);
    return table;
  }

  void Add(Dictionary<string, AnimScene> table, string specs) {
    foreach (string spec in specs.Split(',')) {
      string s = spec.Trim();
      string segue = null;
      // The segue is cut off first, so the frame count parse never sees ">next".
      int arrow = s.IndexOf('>');
      if (arrow >= 0) {
        segue = s.Substring(arrow + 1);
        s = s.Substring(0, arrow);
      }
      // Trace "spawn:6>idle": segue is "idle", s is "spawn:6", the mark is ':' at index 5, so loop
      // is false, count is 6 and the key is "spawn".
      int mark = s.LastIndexOfAny(new[] { '*', ':' });
      bool loop = s[mark] == '*';
      int count = int.Parse(s.Substring(mark + 1));
      // Assignment, not Add, so a duplicate name replaces the scene instead of throwing.
      table[s.Substring(0, mark)] = new AnimScene(Frames(count), loop, null, segue);
    }
  }

  // Repeats the specs once per value, with every '#' replaced by the value.
  static string Each(string[] values, params string[] specs) {
    List<string> parts = new List<string>();
    foreach (string v in values) {
      foreach (string spec in specs) parts.Add(spec.Replace("#", v));
    }
    return string.Join(",", parts);
  }

  /// <summary>
  /// All frames are the same blank sprite, so a scene differs from another only in its length.
  /// </summary>
  Sprite[] Frames(int count) {
    Sprite[] frames = new Sprite[count];
    for (int i = 0; i < count; i++) frames[i] = blank;
    return frames;
  }

  /// <summary>
  /// Each call makes one new 4×4 texture and shares that single sprite across all three pieces.
  /// </summary>
  Sprite[] Pieces() {
    Sprite piece = Blank(DEBRIS_SIZE, DEBRIS_SIZE);
    Sprite[] pieces = new Sprite[DEBRIS_PIECES];
    for (int i = 0; i < DEBRIS_PIECES; i++) pieces[i] = piece;
    return pieces;
  }

  /// <summary>
  /// The pivot is bottom centre and 1 pixel per unit, so a 16×16 sprite spans 16 world units and
  /// stands on its position.
  /// </summary>
  static Sprite Blank(int w, int h) {
    return Sprite.Create(new Texture2D(w, h), new Rect(0, 0, w, h), new Vector2(0.5f, 0f), 1f);
  }
}
