/*
 * Tile is the base of every map object: it keeps its place, facing, props and sprite objects, and
 * it holds the direction tables that the rest of the map logic uses. CreateTile reads an id such
 * as "Turret2" and turns it into a subclass, or into a plain Tile with props, where the trailing
 * number gives a facing. Each constructor adds the tile to map.allTiles and builds its sprite,
 * plus a shadow for an Actor, so the static gc and map must be set before any tile is made. Kill
 * undoes this: it drops the tile from allTiles, drops any carried spawn, and pools or fades out
 * its sprites. GetWallShadow and CheckWallShadows keep a shade on each floor that lies just below
 * a wall.
 */
using UnityEngine;
using System.Collections.Generic;

// Base of every grid thing: a floor, a wall or an entity, with its sprite object and its place on the map.
public class Tile {
  /// <summary>
  /// Each side is its own bit and NONE is 0, so a mask can hold several sides at once, as
  /// FLIP_DIR's keys do.
  /// </summary>
  [System.Flags]
  public enum Dir { NONE = 0, UP = 1, RIGHT = 2, DOWN = 4, LEFT = 8 }

  /// <summary>
  /// Tiles carry these as a combined mask, and the code tests one bit with (prop &amp; X) != 0.
  /// </summary>
  [System.Flags]
  public enum Prop {
    NONE = 0,
    WALKABLE = 1 << 0,
    WALL = 1 << 1,
    OIL = 1 << 2,
    STEALTH = 1 << 3,
    NO_SHADOW = 1 << 4,
    NO_AI_FLOOD = 1 << 5,
    MONSTER = 1 << 6,
    HEAVY = 1 << 7,
    PUSH = 1 << 8,
    GOLD = 1 << 9,
    FIRE = 1 << 10,
    FIRE_PROOF = 1 << 11,
    PLAYER_IGNORE = 1 << 12,
    ENEMY_IGNORE = 1 << 13,
    COLLECTIBLE = 1 << 14,
    CRATE = 1 << 15,
    SWAPPABLE = 1 << 16,
    FOLLOWER = 1 << 17,
    FRIEND = 1 << 18,
    GATE = 1 << 19,
    SURVIVE_ROOM = 1 << 20
  }

  public enum Team { NONE, PLAYER }

  /// <summary>
  /// This is the tile size in pixels and drives every position conversion: tile column 3 is centred
  /// at (3 + 0.5) * 16 = 56.
  /// </summary>
  public const int SIZE = 16;
  /// <summary>
  /// CreateDebris picks this many random pieces from its debris array, on top of any set pieces.
  /// </summary>
  public const int DEBRIS_COUNT = 4;
  /// <summary>
  /// Both the fade-out in HandBack and the wall-shadow fade-in in GetWallShadow last this many
  /// frames.
  /// </summary>
  public const int FADE_FRAMES = 8;
  public const float FX_Z = 32f;
  public const float OBJ_Z = 8f;
  public const float ARROW_Z = 2f;
  public const float TELE_TARGET_Z = 1.5f;
  public const float DUST_Z = 1f;

  // Clockwise, so that +1 turns right and +3 turns left.
  public static Dir[] DIRS = { Dir.UP, Dir.RIGHT, Dir.DOWN, Dir.LEFT };
  // The sides a room's gates may take; a shop adds UP.
  public static Dir[] GATE_DIRS = { Dir.RIGHT, Dir.DOWN, Dir.LEFT };
  /// <summary>
  /// The indices follow the order of DIRS, so DIRS[DIR_TO_INT[d]] == d for each of the four sides.
  /// </summary>
  public static Dictionary<Dir, int> DIR_TO_INT = new Dictionary<Dir, int> {
    {Dir.UP, 0}, {Dir.RIGHT, 1}, {Dir.DOWN, 2}, {Dir.LEFT, 3}
  };
  public static Dictionary<Dir, string> DIR_TO_STRING = new Dictionary<Dir, string> {
    {Dir.UP, "up"}, {Dir.RIGHT, "right"}, {Dir.DOWN, "down"}, {Dir.LEFT, "left"}
  };
  /// <summary>
  /// NONE maps to itself, so a tile with no facing can be turned without a missing key; combined
  /// masks are not keys here.
  /// </summary>
  public static Dictionary<Dir, Dir> DIR_LEFT = new Dictionary<Dir, Dir> {
    {Dir.NONE, Dir.NONE}, {Dir.UP, Dir.LEFT}, {Dir.RIGHT, Dir.UP}, {Dir.DOWN, Dir.RIGHT}, {Dir.LEFT, Dir.DOWN}
  };
  public static Dictionary<Dir, Dir> DIR_RIGHT = new Dictionary<Dir, Dir> {
    {Dir.NONE, Dir.NONE}, {Dir.UP, Dir.RIGHT}, {Dir.RIGHT, Dir.DOWN}, {Dir.DOWN, Dir.LEFT}, {Dir.LEFT, Dir.UP}
  };
  /// <summary>
  /// InitFlipDir fills in all 16 masks, so any combination of sides has an entry.
  /// </summary>
  public static Dictionary<Dir, Dir> FLIP_DIR = InitFlipDir();
  /// <summary>
  /// This stays null until InitRotationConstants runs.
  /// </summary>
  public static Dictionary<Dir, Quaternion> DIR_TO_ROT;

  public static Color HIDE_COL = new Color(1, 1, 1, 0);
  public static Color SHOW_COL = new Color(1, 1, 1, 1);
  public static Vector3 PIX_FIX = new Vector3(0.1f, 0.1f, 0f);

  public static GameController gc;
  public static Map map;
  /// <summary>
  /// Each constructor takes the next value for itemNum, so itemNum records the order in which tiles
  /// were made.
  /// </summary>
  static int itemCount;

  /// <summary>
  /// This is the prefix with its trailing digits removed, and idN holds those digits.
  /// </summary>
  public string id;
  public int idN;
  public Pos pos;
  public Dir dir;
  public Team team;
  public Prop prop;
  public int roomId;
  public bool active = true;
  public string layer;
  public SpriteRenderer renderer;
  public DepthSorter depthSorter;
  public SpriteRenderer shadowRender;
  public DepthSorter shadowDepthSorter;
  public SpriteRenderer wallShadowRender;
  public DepthSorter wallShadowDepthSorter;
  public GameObject gameObject;
  public Transform transform;
  public Anim anim;
  public Gfx gfx;
  public SpawnGfx spawnGfx;
  public string spawned;
  public bool fadeKill;
  public bool hitKill;
  public bool lookAt;
  public float zPos;
  public float yPos;
  public int itemNum;

  /// <summary>
  /// pos is set before GetSprite because the sprite is placed with ToVector3, which reads pos.
  /// </summary>
  public Tile(string id, int x, int y, string layer = "entity") {
    this.id = PrefixAndNumber(id, out idN);
    this.layer = layer;
    pos = new Pos(x, y);
    itemNum = itemCount++;
    GetSprite();
    if (this is Actor) GetShadow();
    map.allTiles.Add(this);
  }

  static Dictionary<Dir, Dir> InitFlipDir() {
    Dictionary<Dir, Dir> flip = new Dictionary<Dir, Dir>();
    // i runs over every mask of the four bits; for example UP|LEFT (9) flips to DOWN|RIGHT (6),
    // and NONE stays NONE.
    for (int i = 0; i < 16; i++) {
      Dir d = (Dir)i;
      Dir f = Dir.NONE;
      if ((d & Dir.UP) != 0) f |= Dir.DOWN;
      if ((d & Dir.DOWN) != 0) f |= Dir.UP;
      if ((d & Dir.LEFT) != 0) f |= Dir.RIGHT;
      if ((d & Dir.RIGHT) != 0) f |= Dir.LEFT;
      flip[d] = f;
    }
    return flip;
  }

  // Sprites face up; the others are turned from there.
  public static void InitRotationConstants() {
    // A positive z angle turns counter-clockwise, so RIGHT is -90 and LEFT is 90.
    DIR_TO_ROT = new Dictionary<Dir, Quaternion> {
      {Dir.NONE, Quaternion.identity},
      {Dir.UP, Quaternion.Euler(0, 0, 0)},
      {Dir.RIGHT, Quaternion.Euler(0, 0, -90)},
      {Dir.DOWN, Quaternion.Euler(0, 0, 180)},
      {Dir.LEFT, Quaternion.Euler(0, 0, 90)}
    };
  }

  // "Slime2" gives "Slime" and 2; a name without a number gives 0.
  public static string PrefixAndNumber(string s, out int n) {
    n = 0;
    if (s == null) return null;
    // i walks back over trailing digits: "Wall12" stops at 4, giving "Wall" and 12; "12" alone
    // gives "" and 12.
    int i = s.Length;
    while (i > 0 && char.IsDigit(s[i - 1])) i--;
    // If the digits overflow an int, TryParse fails and n stays 0.
    if (i < s.Length) int.TryParse(s.Substring(i), out n);
    return s.Substring(0, i);
  }

  // The one factory from an id to its class and props.
  public static Tile CreateTile(string id, int x, int y, string layer = "entity") {
    int n;
    string prefix = PrefixAndNumber(id, out n);
    // The number picks a facing from DIRS: "Turret2" faces RIGHT, while 0, a missing number or 5
    // and up give NONE.
    Dir d = n >= 1 && n <= DIRS.Length ? DIRS[n - 1] : Dir.NONE;
    Tile t;
    // Most cases return at once; only the Key and Shield cases break out so that FOLLOWER is added
    // below.
    switch (prefix) {
      case "Skeleton": return new Monster(id, x, y, Monster.Race.SKULL);
      case "SkeletonPush": return new Monster(id, x, y, Monster.Race.SKULL, Prop.PUSH);
      case "SkeletonGold": return new Monster(id, x, y, Monster.Race.SKULL, Prop.GOLD);
      case "Slime": return new Monster(id, x, y, Monster.Race.SLIME);
      case "Turner":
      case "TurnerTough":
      case "TurnerTougher":
      case "TurnerPush":
      case "TurnerGold":
        // A Turner with no valid facing number faces DOWN.
        return new Turner(id, x, y, d == Dir.NONE ? Dir.DOWN : d);
      case "Villager": return new Friend(id, x, y, Friend.Type.STILL);
      case "VillagerKey": return new Friend(id, x, y, Friend.Type.STILL, true);
      case "Runner": return new Friend(id, x, y, Friend.Type.RUNNER);
      case "RunnerKey": return new Friend(id, x, y, Friend.Type.RUNNER, true);
      case "Fighter": return new Friend(id, x, y, Friend.Type.FIGHTER);
      case "Key":
      case "KeyItem":
        t = new Follower(id, x, y, Follower.Type.KEY);
        break;
      case "KeyWood":
        t = new Follower(id, x, y, Follower.Type.KEY_WOOD);
        break;
      case "Shield":
        t = new Follower(id, x, y, Follower.Type.SHIELD);
        break;
      case "ShieldWood":
        t = new Follower(id, x, y, Follower.Type.SHIELD_WOOD);
        break;
      case "Crate": return new Crate(id, x, y);
      case "CrateWood": return new Crate(id, x, y, true);
      case "Breakable":
      case "BreakableLoot":
      case "BreakableTrap":
      case "PotHit":
        return new Breakable(id, x, y);
      case "Bomb": return new Bomb(id, x, y);
      case "Chest": return new Chest(id, x, y);
      case "Mimic": return new Mimic(id, x, y);
      case "Mokujin": return new Mokujin(id, x, y);
      case "King": return new King(id, x, y);
      case "Ghost": return new Ghost(id, x, y);
      case "Hopper": return new Hopper(id, x, y);
      case "Bishop": return new Bishop(id, x, y);
      case "Snake": return new Snake(id, x, y);
      case "Splitter": return new Splitter(id, x, y);
      case "SplitterGold": return new Splitter(id, x, y, Prop.GOLD | Prop.PUSH | Prop.FIRE_PROOF);
      case "Spawner": return new Spawner(id, x, y);
      case "Turret": return new Turret(id, x, y, d);
      case "Flame": return new Flame(id, x, y);
      case "FireBall": return new FireBall(id, x, y, d);
      case "Coin": return new Coin(id, x, y);
      case "Axe":
      case "Bow":
      case "Daggers":
      case "Hammer":
      case "Spear":
      case "Sword":
        return new Weapon(id, x, y);
      case "ShieldShop":
      case "ShieldWoodShop":
        return new Purchasable(id, x, y);
      case "ShopKeeper":
      case "Brick":
        return new Brick(id, x, y);
      case "Door": return new Door(id, x, y);
      case "SoftSwitch":
      case "HardSwitch":
      case "SecretSwitch":
      case "KillSwitch":
      case "AreaSwitch":
        return new Switch(id, x, y);
      case "TelePad": return new TelePad(id, x, y);
      case "Lock": return new Lock(id, x, y);
      case "Checkpoint": return new Checkpoint(id, x, y);
      case "Exit": return new Exit(id, x, y);
      default:
        // "SurpriseSnake" hides a Snake until a switch powers it.
        if (prefix.StartsWith("Surprise")) return new Surprise(id.Substring("Surprise".Length), x, y);
        // Any other id becomes a plain Tile on the given layer. Prefixes are tested in order, so
        // "Floor…" wins over one containing "Wall", and an unmatched prefix keeps prop NONE.
        t = new Tile(id, x, y, layer);
        if (prefix.StartsWith("Floor")) t.prop = Prop.WALKABLE;
        else if (prefix == "Oil") t.prop = Prop.WALKABLE | Prop.OIL;
        else if (prefix == "Stealth") t.prop = Prop.WALKABLE | Prop.STEALTH;
        else if (prefix.Contains("Wall")) t.prop = Prop.WALL;
        return t;
    }
    // Only the Follower cases reach this line.
    t.prop |= Prop.FOLLOWER;
    return t;
  }

  public virtual void GetSprite() {
    // The object starts with a blank sprite at the tile's position, and its sorter is read from
    // DepthSorter.last right after the create call.
    renderer = gc.CreateSpriteObj(Lib.inst.blank, ToVector3(), layer, id);
    depthSorter = DepthSorter.last;
    gameObject = renderer.gameObject;
    transform = renderer.transform;
  }

  public virtual void GetShadow() {
    shadowRender = gc.CreateSpriteObj(Lib.inst.shadow, ToVector3(), "tile", "shadow");
    shadowDepthSorter = DepthSorter.last;
  }

  public virtual void SetSpriteDir(Dir oldDir = Dir.NONE, Dir newDir = Dir.NONE) { }

  public virtual string IdString() {
    return id;
  }

  public virtual void Hit(Tile source, bool fatal = false) { }

  public virtual void ApplyPower(bool power) { }

  public virtual void CheckCovered() { }

  public virtual void RoomInit(Dictionary<Pos, string> plan) { }

  public virtual void SetSpawned(string name) {
    spawned = name;
  }

  // The spawn effect; an actor waits a turn before it acts.
  public virtual Gfx SetSpawn() {
    // An Actor is set to SPAWN; the spawn effect is added to gc.gfxs and returned so that the
    // caller can follow it.
    if (this is Actor) (this as Actor).state = Actor.State.SPAWN;
    spawnGfx = new SpawnGfx(renderer, depthSorter);
    gc.gfxs.Add(spawnGfx);
    return spawnGfx;
  }

  // Leaves what it carried behind, then hands its sprites back (or fades them out).
  public virtual void Kill(bool pool = true) {
    // active is cleared before anything else so that other code can tell the tile is gone.
    active = false;
    map.allTiles.Remove(this);
    if (anim != null) anim.active = false;
    if (spawned != null) {
      // spawned is cleared before the new tile is made, so a second Kill does not spawn it again;
      // a tile carrying "Coin" leaves a Coin with a spawn effect on its square.
      string s = spawned;
      spawned = null;
      CreateTile(s, pos.x, pos.y, "entity").SetSpawn();
    }
    // HandBack skips null renderers, so tiles without a shadow or wall shadow are fine here.
    HandBack(renderer, depthSorter, pool);
    HandBack(shadowRender, shadowDepthSorter, pool);
    HandBack(wallShadowRender, wallShadowDepthSorter, pool);
    // Only the wall shadow reference is cleared, so GetWallShadow sees it as absent.
    wallShadowRender = null;
  }

  void HandBack(SpriteRenderer r, DepthSorter ds, bool pool) {
    if (r == null) return;
    if (fadeKill) {
      // This fades from the renderer's current alpha down to 0 over FADE_FRAMES, starting at once.
      FadeGfx f = new FadeGfx(r, ds, r.color.a, 0, FADE_FRAMES, 0, true);
      gc.gfxs.Add(f);
      // The fade is also listed in Room.fadeOuts, but only when that list exists.
      if (Room.fadeOuts != null) Room.fadeOuts.Add(f);
    } else {
      gc.DestroySpriteObj(r, ds, pool);
    }
  }

  public virtual Vector3 ToVector3(Dir d = Dir.NONE) {
    return Vector3AtTile(pos.Dir(d));
  }

  // Map space: pixels from the top left, y downwards (debris, leaves).
  public Vector3 ToMapVector3(Dir d = Dir.NONE) {
    Pos p = pos.Dir(d);
    // Map space keeps y pointing down and has no height flip: tile (2, 3) maps to (40, 56).
    return new Vector3((p.x + 0.5f) * SIZE, (p.y + 0.5f) * SIZE, 0);
  }

  public Vector3 ToCam(Dir d = Dir.NONE) {
    // The camera aims half a tile above the point that ToVector3 gives.
    return ToVector3(d) + new Vector3(0, SIZE / 2);
  }

  public int DistTo(Tile t) {
    return pos.DistTo(t.pos);
  }

  public static Vector3 Vector3AtTile(Pos p) {
    // y is flipped with gc.height, and x is centred while y sits on the tile's bottom edge: on a
    // map 10 tiles high, row 0 gives y = 9 * 16 = 144, before PIX_FIX is added.
    return new Vector3((p.x + 0.5f) * SIZE, (gc.height - (p.y + 1)) * SIZE) + PIX_FIX;
  }

  public static Vector3 Vector3TileOffset(Pos p, float x, float y) {
    return Vector3AtTile(p) + new Vector3(x * SIZE, y * SIZE);
  }

  public static Vector3 AveragePosition(List<Tile> targets) {
    // An empty list returns the camera's current target, which also avoids dividing by zero.
    if (targets.Count == 0) return gc.camControl.target;
    Vector3 sum = Vector3.zero;
    foreach (Tile t in targets) sum += t.ToCam();
    return sum / targets.Count;
  }

  // setDebris pieces always fly, and a few picked from debris.
  public void CreateDebris(Sprite[] debris, Sprite[] setDebris = null) {
    List<Sprite> pieces = new List<Sprite>();
    if (setDebris != null) pieces.AddRange(setDebris);
    // When debris is null, only the set pieces fly.
    for (int i = 0; debris != null && i < DEBRIS_COUNT; i++) pieces.Add(Rng.Pick(debris));
    foreach (Sprite s in pieces) {
      SpriteRenderer r = gc.CreateSpriteObj(s, ToVector3(), "fx", "debris");
      // Each piece gets a random sideways speed of -2..2 on both axes and a negative z speed of
      // 2..4.
      Vector3 speed = new Vector3(Rng.GetFloat(-2f, 2f), Rng.GetFloat(-2f, 2f), -Rng.GetFloat(2f, 4f));
      gc.gfxs.Add(new DebrisGfx(r, DepthSorter.last, ToMapVector3(), speed, new Vector3(2, 2, 0)));
    }
  }

  public void SetAsWall(string wallId) {
    id = PrefixAndNumber(wallId, out idN);
    // Only WALKABLE is swapped for WALL and the other bits stay, so WALKABLE|OIL becomes OIL|WALL;
    // the sprite is not changed.
    prop = (prop & ~Prop.WALKABLE) | Prop.WALL;
  }

  // A floor under a wall shows the wall's shadow, faded in after delay frames.
  public void GetWallShadow(int delay = 0) {
    Tile above = null;
    map.tiles.TryGetValue(pos.Dir(Dir.UP), out above);
    // A floor is shaded only when it is walkable and the tile directly above it has WALL.
    bool shade = (prop & Prop.WALKABLE) != 0 && above != null && (above.prop & Prop.WALL) != 0;
    // The shadow is created only when absent and removed only when present, so repeated calls
    // change nothing.
    if (shade && wallShadowRender == null) {
      wallShadowRender = gc.CreateSpriteObj(Lib.inst.wallShadow, ToVector3(), "tile", "wallShadow");
      wallShadowDepthSorter = DepthSorter.last;
      // With delay 0 the shadow shows at once; otherwise it fades in from alpha 0 to 1 after delay
      // frames.
      if (delay > 0) gc.gfxs.Add(new FadeGfx(wallShadowRender, wallShadowDepthSorter, 0, 1, FADE_FRAMES, delay));
    } else if (!shade && wallShadowRender != null) {
      gc.DestroySpriteObj(wallShadowRender, wallShadowDepthSorter);
      wallShadowRender = null;
    }
  }

  public void CheckWallShadows() {
    Tile below = null;
    // The tile below is the one whose shade depends on this tile, so it is rechecked whenever this
    // tile changes.
    if (map.tiles.TryGetValue(pos.Dir(Dir.DOWN), out below)) below.GetWallShadow();
  }

  // The walls beside a passage take the passage's edge sprite.
  public void FlankPassage(Pos p, Dir d, Sprite sprite) {
    // For d UP this checks p's left and right neighbours; d must be NONE or a single side, or the
    // lookup fails.
    foreach (Dir side in new Dir[] { DIR_LEFT[d], DIR_RIGHT[d] }) {
      Tile t = null;
      map.tiles.TryGetValue(p.Dir(side), out t);
      // Only wall tiles take the edge sprite, and floors beside the passage are left alone.
      if (t != null && (t.prop & Prop.WALL) != 0) t.renderer.sprite = sprite;
    }
  }
}
