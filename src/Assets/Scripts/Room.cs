/*
 * Builds each room of a procedural dungeon. The tiles are laid out on a shared tile dictionary,
 * and static state carries the difficulty from one room to the next. Create with Tile.Dir.NONE
 * resets that state and places the first room centred on the origin. Later calls attach a new room
 * to a door of the current one and keep at most two rooms. The constructor places the border and
 * floor tiles, picks gates, and fills a string plan of the interior with walls, holes, reserved
 * paths, loot, threats and utilities. It then turns the plan into tiles and fades the new tiles in
 * from the entrance. IncrementRoom raises the difficulty for the next room.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Room {

  public const int INIT_WIDTH = 9;
  public const int INIT_HEIGHT = 11;
  public const int MAX_WIDTH = 16;
  public const int MAX_HEIGHT = 18;
  /// <summary>
  /// When a grown side reaches its maximum, it shrinks by this amount. For example, a width of 15
  /// plus 2 gives 17, which is at least 16, so the width becomes 12.
  /// </summary>
  public const int MAX_BOUNCE = 5;
  /// <summary>
  /// Room ids are single bits inside this three-bit mask. A tile's roomId ORs the bits of every
  /// room that shares it, so a wall between two rooms carries two bits.
  /// </summary>
  public const int RANGE_MASK = 7;

  public const float WALL_RATIO_INIT = .2f;
  public const float WALL_RATIO_INC = .005f;
  public const float WALL_RATIO_MAX = .3f;

  public const float THREAT_RATIO_INIT = .18f;
  public const float THREAT_RATIO_INC = .005f;
  public const float THREAT_RATIO_MAX = .3f;

  public const float UTIL_RATIO_INIT = .12f;
  public const float UTIL_RATIO_INC = .005f;
  public const float UTIL_RATIO_MAX = .15f;

  public const float WEAPON_DROP_INIT = 0f;
  public const float WEAPON_DROP_INC = .1f;
  public const float WEAPON_DROP_MAX = 1f;

  public const int SHOP_WIDTH = 7;
  public const int SHOP_HEIGHT = 7;
  public const int SHOP_INTERVAL = 4;

  /// <summary>
  /// Plan marker for cells that must stay plain floor: paths, the area around the junction and
  /// respawn cells. GetFree walks through these cells but never offers them for placement.
  /// </summary>
  public const string RESERVED = "X";

  /// <summary>
  /// Both must be set before Create is called; the constructor reads gc.gfxs and map.allTiles.
  /// </summary>
  public static GameController gc;
  public static Map map;

  /// <summary>
  /// Bit id of this room within RANGE_MASK, chosen in the constructor.
  /// </summary>
  public int id;
  public int x;
  public int y;
  public int width;
  public int height;

  /// <summary>
  /// Only the border and floor tiles laid down by this room's own constructor, unlike the shared
  /// tiles dictionary.
  /// </summary>
  public Dictionary<Pos, Tile> roomTiles;
  public Closet closet;

  /// <summary>
  /// Rooms cleared so far, advanced by IncrementRoom. It selects the floor group (roomCount / 3,
  /// capped at 4) and the number of loot items.
  /// </summary>
  public static int roomCount = 0;
  public static int idsUsed = 0;

  /// <summary>
  /// Set by IncrementRoom and consumed by the next room's constructor, so each room after a cleared
  /// one gets loot.
  /// </summary>
  public static bool bling = false;

  /// <summary>
  /// Working copies of the *_WEIGHT_INIT arrays. IncrementRoom raises them every room, so the
  /// negative entries only become drawable after enough rooms.
  /// </summary>
  public static float[] threatWeights;
  public static float[] utilWeights;
  public static float[] lootWeights;

  /// <summary>
  /// Fractions of interior cells (walls) or free reachable cells (threats, utils) to fill. Each
  /// rises by its INC per room up to its MAX.
  /// </summary>
  public static float wallRatio = 0f;
  public static float threatRatio = 0f;
  public static float utilRatio = 0f;

  /// <summary>
  /// After Create this holds at most two rooms: the current one and the newest.
  /// </summary>
  public static List<Room> rooms;
  /// <summary>
  /// RiseGfx effects started by AddToSpawns. The next room's constructor deactivates them and
  /// removes every inactive gfx from gc.gfxs.
  /// </summary>
  public static List<Gfx> fadeIns;
  public static List<Gfx> fadeOuts;
  public static bool shoppingTime = false;
  public static float weaponDrop = 0f;

  /// <summary>
  /// Index-aligned with THREATS, as are THREAT_WEIGHT_DECAY and THREAT_MAX. For example,
  /// TurnerTough starts at -1, is 0 after one IncrementRoom and 1 after two, and only then can it
  /// be drawn.
  /// </summary>
  public static float[] THREAT_WEIGHT_INIT =
    new float[] { 2,1,0,0,-1,-2,-3,-4,-5,-5,-6,-7,-8,-11,-4,-10,-9,-12 };

  public static float[] UTIL_WEIGHT_INIT =
    new float[] { 2,-2,-3 };

  public static float[] LOOT_WEIGHT_INIT =
    new float[] { 1,0,-2,-2,-3,-4,-5,-6,-7 };

  /// <summary>
  /// Subtracted from a threat's working weight each time GetItem picks it within one room, clamped
  /// at zero. A 0 means no decay.
  /// </summary>
  public static float[] THREAT_WEIGHT_DECAY =
    new float[] { 0,0,0,0,0, 1,0,0,     1.5f,1.5f,1.5f,1f,1f,1.5f,1f,  1f,1f,1 };

  public static float[] UTIL_WEIGHT_DECAY =
    new float[] { 0, .5f, 1f };

  /// <summary>
  /// Per-room cap on picks of each threat; 0 means no cap. GetItem zeroes the weight once counts +
  /// 1 exceeds the cap. So with a cap of 2, the second pick gives 3 &gt; 2 and ends further picks.
  /// </summary>
  public static int[] THREAT_MAX =
    new int[] { 0,0,0,0,0, 4,0,0, 2,2,2,2,2, 0,0, 3,4,4 };

  public static string[] THREATS = new string[] {
    "Slime", "Turner", "Skeleton", "Flame", "TurnerTough", "TurnerPush",
    "Hopper", "Bishop", "Spawner", "Turret", "Ghost", "Snake", "SkeletonPush", "BreakableTrap",
    "Splitter", "Mokujin", "King", "TurnerTougher"
  };

  public static string[] UTILS =
    new string[] { "Breakable", "Bomb", "Fighter" };

  public static string[] LOOT =
    new string[] { "Coin", "BreakableLoot", "Runner", "Villager", "Chest", "Mimic",
      "SplitterGold", "TurnerGold", "SkeletonGold" };

  /// <summary>
  /// Only these names may be rolled as the contents of a Spawner or BreakableTrap (see RollSpawn).
  /// </summary>
  public static Dictionary<string, bool> SPAWNER_LEGAL = new Dictionary<string, bool> {
    {"Slime", true},
    {"Turner", true},
    {"Skeleton", true},
    {"TurnerTough", true},
    {"TurnerPush", true},
    {"SkeletonPush", true},
    {"Ghost", true},
    {"Hopper", true},
    {"Bishop", true}
  };

  /// <summary>
  /// Items in this set are placed on wall cells found by GetFree, not on free floor cells.
  /// </summary>
  public static Dictionary<string, bool> WALL_ENTITY = new Dictionary<string, bool> {
    {"Chest", true},
    {"Turret", true},
  };

  public static string[] MERCH = new string[] {
    "Axe", "Bow", "Daggers", "Hammer", "Spear", "ShieldShop", "ShieldWoodShop"
  };

  // expands over time.
  public static Dictionary<int, float[]> WALL_WEIGHTS =
    new Dictionary<int, float[]> {
      {0, new float[] {0, 1,1,1,1, 2,2,2,2}},
      {1, new float[] {0, 1,1,1,1, 2,2,2,2}},
      {2, new float[] {0, 1,1,1,1, 2,2,2,2,2}},
      {3, new float[] {0, 1,1,1,1, 2,2,2,2}},
      {4, new float[] {0, 1,1,1,1, 2,2,2,2,2}},
    };

  // expands over time.
  public static Dictionary<int, float[]> FLOOR_WEIGHTS =
    new Dictionary<int, float[]> {
      {0, new float[] {0,20,17,1,2,2,2,1}},
      {1, new float[] {0,20,17,1,2,2,2,1}},
      {2, new float[] {0,20,17,1,2,2,2,1}},
      {3, new float[] {0,20,17,1,2,2,2,1}},
      {4, new float[] {0,20,17,1,1,2,2,2}},
    };

  /// <summary>
  /// Indexed by floorType; the letter is spliced into floor and wall tile names.
  /// </summary>
  public static string[] GROUP_NAMES = new string[] { "A", "B", "C", "D", "E" };

  /// <summary>
  /// Name of the most recent item placed by PlantItem, in any room.
  /// </summary>
  public static string lastPlant = null;

  /// <summary>
  /// player is the position used to find the player's current room bits; entrance is the door being
  /// passed through. Tiles already in the dictionary are reused where this room overlaps them. The
  /// steps must run in order: clean up old rooms, lay tiles, gates, plan, placement, then fade-in.
  /// </summary>
  public Room(Pos player, Pos entrance, int width, int height,
    Dictionary<Pos, Tile> tiles,
    Tile.Dir dir = Tile.Dir.NONE,
    Room current = null) {

    this.width = width;
    this.height = height;

    Tile t = null;
    Pos p = new Pos();  // tmp for binding

    roomTiles = new Dictionary<Pos, Tile>();

    int reservedId = 0;
    int safeId = 0;

    bool fades = false;

    // Any fade effects from the previous room are stopped here, and inactive gfx are killed back
    // to front so that RemoveAt does not shift unvisited indices.
    if (fadeIns.Count > 0 || fadeOuts.Count > 0) {
      fadeIns.ForEach(f => { f.active = false; });
      fadeOuts.ForEach(f => { f.active = false; });
      fadeIns.Clear();
      fadeOuts.Clear();
      for (int i = gc.gfxs.Count - 1; i > -1; i--) {
        if (!gc.gfxs[i].active) {
          gc.gfxs[i].Kill(true);
          gc.gfxs.RemoveAt(i);
        }
      }
    }

    // center
    if (dir == Tile.Dir.NONE) {
      id = 1;
      idsUsed |= id;
    }
    else if (rooms.Count == 1) {
      id = 2;
      idsUsed |= id;
    }
    else {
      // Takes the bits no room currently holds. Example: idsUsed 3 (rooms 1 and 2) gives id 4. If
      // the player's tile has roomId 2, idsUsed becomes 6 and safeId becomes 1. safeId marks the
      // old room, which is neither the player's nor the new one.
      id = (~idsUsed) & RANGE_MASK;

      tiles.TryGetValue(player, out t);
      if (t != null) {
        reservedId |= t.roomId;
      }
      else {
        Debug.Log("player floor tile not found:" + player);
      }

      idsUsed = reservedId | id;
      safeId = RANGE_MASK & (~idsUsed);
    }

    if (dir == Tile.Dir.NONE) {
      this.x = -width / 2;
      this.y = -height / 2;
    }
    // attach to door
    else {
      fades = true;

      switch (dir) {
        case Tile.Dir.UP:
          // Places the new room beyond the entrance, with the entrance on its border row, and
          // shifts it at random along that wall. With width 9 and an offset of 0, the entrance
          // lands at column x + 7, which is width - 2.
          this.x = entrance.x - (width - 2) + Rng.GetInt(width - 2);
          this.y = entrance.y - (height - 1);
          break;
        case Tile.Dir.RIGHT:
          this.x = entrance.x;
          this.y = entrance.y - (height - 2) + Rng.GetInt(height - 2);
          break;
        case Tile.Dir.DOWN:
          this.x = entrance.x - (width - 2) + Rng.GetInt(width - 2);
          this.y = entrance.y;
          break;
        case Tile.Dir.LEFT:
          this.x = entrance.x - (width - 1);
          this.y = entrance.y - (height - 2) + Rng.GetInt(height - 2);
          break;
      }

      // remove older rooms (max 2).
      if (rooms.Count > 1) {

        // The list is reduced to the current room before Create adds the new one. The old room's
        // tiles are then removed.
        rooms.Clear();
        rooms.Add(current);

        // remove tiles that link to older rooms.
        Dictionary<Pos, bool> removes = new Dictionary<Pos, bool>();
        List<Tile> linked = tiles.Values.ToList();
        for (int i = 0; i < linked.Count; i++) {
          t = linked[i];
          // Tiles owned only by the old room are faded out and removed. Tiles shared with a
          // remaining room only lose the old room's bit, so shared walls and doors survive.
          if ((t.roomId & safeId) != 0) {
            if (t.roomId == safeId) {
              p = t.pos;
              t.fadeKill = true;
              t.Kill(true);
              tiles.Remove(p);
              removes[p] = true;
            }
            else {
              t.roomId &= ~safeId;
            }
          }
        }

        // remove unlinked tiles that overlap.
        for (int i = map.allTiles.Count - 1; i > -1; i--) {
          // Re-checks the index on each pass, because the list can be shorter than when the loop
          // started.
          if (i >= map.allTiles.Count)
            continue;

          t = map.allTiles[i];
          if (removes.ContainsKey(t.pos) && (t.prop & Tile.Prop.SURVIVE_ROOM) == 0) {
            t.fadeKill = true;
            t.spawned = null;
            t.Kill(true);
          }
        }
      }
    }

    // Rooms 0 to 2 use group A and variant table 0; rooms 3 to 5 use group B; from room 12 on,
    // group E.
    int floorType = Mathf.Min(roomCount / 3, 4);

    // temporary floor render staging for doors.
    Dictionary<Pos, Tile> holdUps = new Dictionary<Pos, Tile>();

    // walkable area.
    string s = string.Empty;
    // Lays the full rectangle, borders included. Tiles created while fading are staged in holdUps
    // so they can rise in later.
    for (int j = y; j < y + height; j++) {
      for (int i = x; i < x + width; i++) {
        p = new Pos(i, j);

        // border walls.
        if (j == y || j == y + (height - 1) || i == x || i == x + (width - 1)) {
          // A border cell that already exists, such as the shared wall with the current room, is
          // kept as is, and this room's bit is added to it below.
          tiles.TryGetValue(p, out t);

          if (t == null) {
            s = "WallBorder";

            // Corners get variant 1, left and right sides get 4, and top and bottom get 3.
            if (i == x || i == x + (width - 1)) {
              if (j == (y + (height - 1)) || j == y) {
                s += "1";
              }
              else {
                s += "4";
              }
            }
            else {
              s += "3";
            }
            t = Tile.CreateTile(s, i, j, "tile");

            if (fades) {
              holdUps[p] = t;
            }
          }
        }
        // floors
        else {
            int variant = Rng.GetWeighted(FLOOR_WEIGHTS[floorType]);
            t = Tile.CreateTile("Floor" + GROUP_NAMES[floorType] + "Proc" + variant, i, j, "tile");
            if (fades) {
              holdUps[p] = t;
            }
        }

        tiles[p] = t;
        roomTiles[p] = t;
        // Shared tiles end up with two bits here, which the old-room cleanup in a later room
        // depends on.
        t.roomId |= id;
      }
    }

    // do dir list, i.e., for shopping avoid spawners.
    List<Tile.Dir> gates = new List<Tile.Dir>(Tile.GATE_DIRS);

    // subtractMask keeps gates and the junction this many cells away from the corners. A shop room
    // adds a third gate, a wider margin and an extra UP candidate.
    int gateCount = 2;
    int subtractMask = 2;
    if (shoppingTime) {
      gateCount++;
      subtractMask++;
      gates.Add(Tile.Dir.UP);
    }

    // gates, actual location.
    List<Pos> gatePos = new List<Pos>();
    Pos bestGatePos = new Pos();

    int bestDist = 0;

    Pos gate = new Pos();
    Pos fakeGate = new Pos();
    int shopDist = int.MaxValue;
    Tile.Dir shopDir = Tile.Dir.NONE;
    // Draws random sides without repeats. The side opposite the travel direction (the entrance
    // wall) is discarded rather than counted.
    while (gateCount > 0) {
      int r = Rng.GetInt(gates.Count);
      Tile.Dir gdir = gates[r];
      if (gdir == Tile.FLIP_DIR[dir]) {
        gates.RemoveAt(r);
        continue;
      }

      int x = 0;
      int y = 0;
      switch (gdir) {
        case Tile.Dir.UP:
          // With width 9 and a margin of 2, x = this.x + 2 + Rng.GetInt(5), which keeps the gate
          // off the corners.
          x = this.x + subtractMask + Rng.GetInt(width - subtractMask * 2);
          y = this.y;
          break;
        case Tile.Dir.RIGHT:
          x = this.x + (width - 1);
          y = this.y + subtractMask + Rng.GetInt(height - subtractMask * 2);
          break;
        case Tile.Dir.DOWN:
          x = this.x + subtractMask + Rng.GetInt(width - subtractMask * 2);
          y = this.y + (height - 1);
          break;
        case Tile.Dir.LEFT:
          x = this.x;
          y = this.y + subtractMask + Rng.GetInt(height - subtractMask * 2);
          break;
      }

      Pos proposed = new Pos(x, y);
      int dist = proposed.DistTo(entrance);
      // The gate farthest from the entrance is remembered and marked advanced below. Ties keep the
      // earlier one.
      if (dist > bestDist) {
        bestGatePos = proposed;
        bestDist = dist;
      }

      // On a shop room, the gate nearest the entrance becomes the shop closet instead of a door.
      if (shoppingTime && dist < shopDist) {
        fakeGate = proposed;
        shopDist = dist;
        shopDir = gdir;
      }

      gatePos.Add(proposed);

      gateCount--;
      gates.RemoveAt(r);
    }

    // A gate is built only where a tile exists at that position. Border tiles were all placed
    // above, so every proposed position qualifies.
    for (int i = 0; i < gatePos.Count; i++) {
      Pos gp = gatePos[i];
      tiles.TryGetValue(gp, out t);
      if (t != null) {
        if (shoppingTime && gp == fakeGate) {
          closet = new Closet(Closet.Type.SHOP, gp, SHOP_WIDTH, SHOP_HEIGHT,
            tiles, shopDir, this, FLOOR_WEIGHTS[floorType], GROUP_NAMES[floorType]);
          shoppingTime = false;
        }
        else {
          // The flag is false only for the first room.
          Gate door = Gate.Create(t, this, dir != Tile.Dir.NONE);
          if (gp == bestGatePos) {
            door.SetAdvanced();
          }
        }
      }
    }

    // all tiles.
    Dictionary<Pos, string> plan = InitStringMap();
    // The plan covers only interior cells, which start as empty strings. With 9 by 11, there are 7
    // × 9 = 63 cells, and at a wallRatio of .2, ceil(12.6) gives 13 walls.
    List<Pos> allKeys = plan.Keys.ToList();
    List<Pos> wallList = new List<Pos>();

    // walls.
    float[] wallWeights = WALL_WEIGHTS[floorType];
    int wallCount = Mathf.CeilToInt(allKeys.Count * wallRatio);
    for (int i = 0; i < wallCount; i++) {
      int r = Rng.GetInt(allKeys.Count);
      p = allKeys[r];
      allKeys.RemoveAt(r);

      int variant = Rng.GetWeighted(wallWeights);
      plan[p] = "Wall" + GROUP_NAMES[floorType] + "Proc" + variant;
    }

    // open space.
    wallCount = Rng.GetInt(3);
    // Zero to two rectangles are set to null. GetFree treats null as impassable, and the final
    // pass kills the floor tile there.
    for (int i = 0; i < wallCount; i++) {
      int w = 1 + Rng.GetInt1(3);
      int h = 1 + Rng.GetInt1(2);

      // block pieces must be inside tiles (have a border).
      p = new Pos(x + Rng.GetInt1(width - (2 + w)), y + Rng.GetInt1(height - (2 + h)));
      for (int dy = p.y; dy < p.y + h; dy++) {
        for (int dx = p.x; dx < p.x + w; dx++) {
          plan[new Pos(dx, dy)] = null;
        }
      }
    }

    // junction where all walkable points meet.
    Pos junction = new Pos();
    // The first room keeps the junction at the default Pos. Since that room is centred on the
    // origin, the junction lies inside it.
    if (dir != Tile.Dir.NONE) {
      junction = new Pos(
        this.x + subtractMask + Rng.GetInt(width - subtractMask * 2),
        this.y + subtractMask + Rng.GetInt(height - subtractMask * 2));
    }

    for (int i = 0; i < gatePos.Count; i++) {
      // trying to get around some spawners and towards the middle of room.
      p = entrance;
      Pos gp = gatePos[i];

      Tile.Dir currentDir = Tile.Dir.NONE;
      // The first step direction points inward from whichever border the entrance lies on. This
      // start bias steers the walk into the room.
      if (p.x == this.x) {
        currentDir = Tile.Dir.RIGHT;
      }
      if (p.y == this.y) {
        currentDir = Tile.Dir.DOWN;
      }
      if (p.x == this.x + width - 1) {
        currentDir = Tile.Dir.LEFT;
      }
      if (p.y == this.y + height - 1) {
        currentDir = Tile.Dir.UP;
      }

      // Each gate gets a reserved path from the entrance to the junction, then on to a cell next
      // to the gate. This guarantees a walkable route; each leg gives up after about 200 steps.
      int stepCount = Rng.GetInt(4);
      int guard = 0;
      while (p.DistTo(junction) > 0) {
        p = WalkTo(p, junction, stepCount, ref currentDir);
        plan[p] = RESERVED;
        stepCount++;
        if (guard++ > 200) {
          break;
        }
      }
      guard = 0;
      while (p.DistTo(gp) > 1) {
        p = WalkTo(p, gp, stepCount, ref currentDir);
        plan[p] = RESERVED;
        stepCount++;
        if (guard++ > 200) {
          break;
        }
      }
    }

    // junk.
    int buffer = (dir == Tile.Dir.NONE) ? 2 : 1;
    // Reserves a square around the junction: 5 × 5 in the first room and 3 × 3 otherwise. It may
    // overwrite walls or holes placed earlier.
    for (int j = junction.y - buffer; j <= junction.y + buffer; j++) {
      for (int i = junction.x - buffer; i <= junction.x + buffer; i++) {
        p.x = i;
        p.y = j;
        plan[p] = RESERVED;
      }
    }

    // plus-offset respawn coupling to junction point (guarantted no monster).
    Tile.Dir walkDir = Rng.Pick(Tile.DIRS);
    // Reserves two cells two steps from the junction, in a random direction and the next one in
    // DIRS order, so those spots hold no monster.
    p = junction.Dir(walkDir, 2);
    plan[p] = RESERVED;
    walkDir = Tile.DIRS[(Tile.DIR_TO_INT[walkDir] + 1) % Tile.DIRS.Length];
    p = junction.Dir(walkDir, 2);
    plan[p] = RESERVED;

    // Placement spots are limited to cells reachable from the junction, with walls adjoining that
    // region as candidates for wall entities.
    allKeys = GetFree(junction, plan, out wallList);
    // Rooms after the third get two loot rolls. A Villager or Runner brings one more roll. Loot
    // weights are not decayed, so repeats are possible.
    if (bling) {
      bling = false;
      float[] weights = PositiveArrayCopy(lootWeights);
      int count = (roomCount > 3) ?  2 : 1;
      for (int i = 0; i < count; i++) {
        string item = LOOT[Rng.GetWeighted(weights)];
        if (WALL_ENTITY.ContainsKey(item)) {
          PlantItem(wallList, item, plan);
        }
        else {
          PlantItem(allKeys, item, plan);
        }

        // one to drop, one to make something happen.
        if (item == "Villager" || item == "Runner") {
          item = LOOT[Rng.GetWeighted(weights)];
          if (WALL_ENTITY.ContainsKey(item)) {
            PlantItem(wallList, item, plan);
          }
          else {
            PlantItem(allKeys, item, plan);
          }
        }
      }
    }

    // threats.
    wallCount = Mathf.CeilToInt(allKeys.Count * threatRatio);
    // The count uses the free cells left after loot. For example, 40 free cells at .18 give
    // ceil(7.2) = 8 threats. Weights are copied with negatives clamped to zero, then decayed and
    // capped per pick.
    float[] threatUsedWeights = PositiveArrayCopy(threatWeights);
    int[] counts = new int[threatWeights.Length];
    for (int i = 0; i < wallCount; i++) {
      string v = GetItem(THREATS, threatUsedWeights, THREAT_WEIGHT_DECAY, counts, THREAT_MAX);
      if (WALL_ENTITY.ContainsKey(v)) {
        PlantItem(wallList, v, plan);
      }
      else {
        PlantItem(allKeys, v, plan);
      }
    }

    // utils.
    wallCount = Mathf.CeilToInt(allKeys.Count * utilRatio);
    // Utilities decay but have no cap; a utility is only placed while free cells remain.
    float[] utilUsedWeights = PositiveArrayCopy(utilWeights);
    for (int i = 0; i < wallCount; i++) {
      string v = GetItem(UTILS, utilUsedWeights, UTIL_WEIGHT_DECAY);
      if (WALL_ENTITY.ContainsKey(v)) {
        PlantItem(wallList, v, plan);
      }
      else {
        PlantItem(allKeys, v, plan);
      }
    }

    // expand on free spaces (plant things now that we have the full picture,
    // and prepare items that need rooms).
    allKeys = plan.Keys.ToList();
    List<Tile> spawns = new List<Tile>();
    // Turns the plan into tiles. Reserved cells keep their floor, wall names convert the floor
    // tile, and other names create an entity on the "entity" layer.
    for (int i = 0; i < allKeys.Count; i++) {
      p = allKeys[i];

      int stringNum = 0;
      string tileId = plan[p];
      string prefix = Tile.PrefixAndNumber(tileId, out stringNum);

      tiles.TryGetValue(p, out t);
      if (t != null) {

        if (prefix == Room.RESERVED) {
          continue;
        }

        // A null plan cell (an open-space hole) removes its floor tile and drops it from the
        // fade-in staging.
        if (prefix == null) {
          t.Kill(false);
          tiles.Remove(p);
          holdUps.Remove(p);
          continue;
        }

        if (prefix.Contains("Wall")) {
          t.SetAsWall(tileId);
        }
        else {
          Tile next = Tile.CreateTile(tileId, p.x, p.y, "entity");

          if (tileId == "Spawner" || tileId == "BreakableTrap") {

            // The contents are drawn from threat weights as this room's threat placement left
            // them, so decayed or capped threats are less likely.
            string spawned = RollSpawn(threatUsedWeights);
            next.SetSpawned(spawned);

            if (tileId == "Spawner") {
              switch (spawned) {
                case "SkeletonPush":
                case "TurnerPush":
                case "TurnerTough":
                  (next as Spawner).SetDelay(6);
                  break;
              }
            }
          }

          // Entities in later rooms are marked with SetSpawn; the first room's are not.
          if (dir != Tile.Dir.NONE) {
            next.SetSpawn();
          }
          spawns.Add(next);
        }
      }
    }

    // Runs only after every entity exists, so each RoomInit sees the full plan.
    spawns.ForEach(i => { i.RoomInit(plan); } );

    if (closet != null) {
      closet.Create();
    }

    int entranceDepth = 0;
    if (holdUps.Values.Count > 0) {
      Tile entranceTile = null;
      // Flooding starts from the tile one step past the entrance and runs through staged tiles
      // only. Each reached tile rises with a delay tied to its distance. The returned value plus 3
      // becomes the shadow depth for staged walkable tiles.
      holdUps.TryGetValue(entrance.Dir(dir, 1), out entranceTile);
      if (entranceTile != null) {
        List<Tile> trash = new List<Tile>();
        trash.Add(entranceTile);
        entranceDepth = 3 + map.FloodTiles(trash, AddToSpawns, holdUps);
      }
      else {
        Debug.Log("ERROR: new room inaccessible at " + entrance.Dir(dir, 1));
      }
    }

    // Walkable tiles not staged for fading, such as reused ones, get shadow depth 0.
    List<Tile> all = tiles.Values.ToList();
    foreach (Tile i in all) {
      if ((i.prop & Tile.Prop.WALKABLE) != 0) {
        holdUps.TryGetValue(i.pos, out t);
        if (t == null)
          i.GetWallShadow(0);
        else
          i.GetWallShadow(entranceDepth);
      }
    }

  }

  public static void Create(Pos player, Pos entrance, Dictionary<Pos, Tile> tiles,
    Tile.Dir dir = Tile.Dir.NONE, Room current = null) {

    // Each new room grows by 2 in one random dimension from the current size. A width of 9 goes
    // 11, 13, 15 and then to 12 after the bounce.
    int width = INIT_WIDTH;
    int height = INIT_HEIGHT;

    if (current != null) {
      width = current.width;
      height = current.height;
      if (Rng.CoinFlip()) {
        width += 2;
        if (width >= MAX_WIDTH)
          width -= MAX_BOUNCE;
      }
      else {
        height += 2;
        if (height >= MAX_HEIGHT)
          height -= MAX_BOUNCE;
      }
    }

    // Must be the first call, since it creates the rooms and fade lists that the constructor reads
    // and resets all difficulty progress.
    if (dir == Tile.Dir.NONE) {
      idsUsed = 0;
      roomCount = 0;
      weaponDrop = WEAPON_DROP_INIT;

      rooms = new List<Room>();
      fadeIns = new List<Gfx>();
      fadeOuts = new List<Gfx>();

      threatWeights = new float[THREAT_WEIGHT_INIT.Length];
      System.Array.Copy(THREAT_WEIGHT_INIT, threatWeights, THREAT_WEIGHT_INIT.Length);

      utilWeights = new float[UTIL_WEIGHT_INIT.Length];
      System.Array.Copy(UTIL_WEIGHT_INIT, utilWeights, UTIL_WEIGHT_INIT.Length);

      lootWeights = new float[LOOT_WEIGHT_INIT.Length];
      System.Array.Copy(LOOT_WEIGHT_INIT, lootWeights, LOOT_WEIGHT_INIT.Length);

      wallRatio = WALL_RATIO_INIT;
      threatRatio = THREAT_RATIO_INIT;
      utilRatio = UTIL_RATIO_INIT;
    }

    Room next = new Room(player, entrance, width, height, tiles, dir, current);
    rooms.Add(next);
  }

  /// <summary>
  /// Call once per cleared room, before the next Create. It feeds the next room's weights, ratios,
  /// loot flag and shop flag.
  /// </summary>
  public static void IncrementRoom() {
    roomCount++;
    GameController.roomScore++;
    gc.UpdateScoreText();

    for (int i = 0; i < threatWeights.Length; i++) {
      threatWeights[i]++;
    }

    // Coin, at index 0, stays at its starting weight while every other loot entry grows.
    for (int i = 1; i < lootWeights.Length; i++) {
      lootWeights[i]++;
    }

    for (int i = 0; i < utilWeights.Length; i++) {
      utilWeights[i]++;
    }

    wallRatio += WALL_RATIO_INC;
    if (wallRatio > WALL_RATIO_MAX) {
      wallRatio = WALL_RATIO_MAX;
    }

    threatRatio += THREAT_RATIO_INC;
    if (threatRatio > THREAT_RATIO_MAX) {
      threatRatio = THREAT_RATIO_MAX;
    }

    utilRatio += UTIL_RATIO_INC;
    if (utilRatio > UTIL_RATIO_MAX) {
      utilRatio = UTIL_RATIO_MAX;
    }

    bling = true;
    // Every fourth cleared room (4, 8, …) makes the next room a shop room.
    if (roomCount > 0 && (roomCount % SHOP_INTERVAL) == 0) {
      shoppingTime = true;
    }

    if (weaponDrop < WEAPON_DROP_MAX) {
      weaponDrop += WEAPON_DROP_INC;
    }

    // These counts match the rooms where floorType moves to the next group.
    if (roomCount == 3) {
      Achievements.Unlock(Achievements.ID.ROCKYS);
    }
    else if (roomCount == 6) {
      Achievements.Unlock(Achievements.ID.FACTORY);
    }
    else if (roomCount == 9) {
      Achievements.Unlock(Achievements.ID.GRAVEYARD);
    }
    else if (roomCount == 12) {
      Achievements.Unlock(Achievements.ID.CASTLE);
    }
  }

  /// <summary>
  /// Draws without decay, so the passed weights are not changed. After 101 non-legal draws, it
  /// falls back to Slime.
  /// </summary>
  public string RollSpawn(float[] _threatWeights) {
    int guard = 0;
    string next = string.Empty;
    while (!SPAWNER_LEGAL.ContainsKey(next)) {
      next = GetItem(THREATS, _threatWeights);
      if (guard++ > 100) {
        next = "Slime";
        break;
      }
    }
    return next;
  }

  /// <summary>
  /// Takes a random spot out of the list so that it cannot be reused. With an empty list, nothing
  /// is placed.
  /// </summary>
  public void PlantItem(List<Pos> spaces, string item, Dictionary<Pos, string> plan) {
    if (spaces.Count > 0) {
      int s = Rng.GetInt(spaces.Count);
      Pos stored = spaces[s];
      spaces.RemoveAt(s);
      plan[stored] = item;
      lastPlant = item;
    }
  }

  /// <summary>
  /// Changes the caller's weights array, which is why callers pass copies. limits is read only when
  /// counts is given, so it must then be non-null and of the same length.
  /// </summary>
  public string GetItem(string[] names, float[] weights, float[] decay = null, int[] counts = null,
    int[] limits = null) {
    int index = Rng.GetWeighted(weights);
    if (decay != null) {
      weights[index] -= decay[index];
      if (weights[index] < 0) {
        weights[index] = 0;
      }
    }
    if (counts != null) {
      counts[index]++;
      if ((limits[index] > 0) && (counts[index] + 1 > limits[index])) {
        weights[index] = 0f;
      }
    }
    return names[index];
  }

  /// <summary>
  /// The callback for FloodTiles: the rise delay doubles the flood distance, and the effect is
  /// registered for cleanup by the next room.
  /// </summary>
  public static bool AddToSpawns(Tile t, int dist) {
    RiseGfx rise = new RiseGfx(t.renderer, t.depthSorter, dist * 2, true);
    gc.gfxs.Add(rise);
    fadeIns.Add(rise);
    return true;
  }

  /// <summary>
  /// Tries the four directions starting at a rotating offset, and skips steps onto or past the
  /// border. It keeps the nearest to dest, with ties going to currentDir. If every neighbour is
  /// skipped, it returns a default Pos and sets currentDir to NONE.
  /// </summary>
  public Pos WalkTo(Pos p, Pos dest, int stepCount, ref Tile.Dir currentDir) {
    int d = System.Int32.MaxValue;
    Pos n = new Pos();
    Tile.Dir dir = Tile.Dir.NONE;
    for (int i = 0; i < Tile.DIRS.Length; i++) {
      Tile.Dir nextDir = Tile.DIRS[(stepCount + i) % Tile.DIRS.Length];
      Pos nextP = p.Dir(nextDir, 1);

      // skip outer walls.
      if (nextP.x <= x || nextP.y <= y || nextP.x >= x + (width - 1) || nextP.y >= y + (height - 1)) {
        continue;
      }

      int dist = nextP.DistTo(dest);
      if (dist < d || (dist == d && nextDir == currentDir)) {
        d = dist;
        n = nextP;
        dir = nextDir;
      }
    }
    currentDir = dir;
    return n;
  }

  /// <summary>
  /// Keys are interior cells only; the border is excluded, so GetFree never walks out of the room.
  /// </summary>
  public Dictionary<Pos, string> InitStringMap() {
    Dictionary<Pos, string> m = new Dictionary<Pos, string>();
    Pos p = new Pos();
    for (int j = y + 1; j < y + (height - 1); j++) {
      for (int i = x + 1; i < x + (width - 1); i++) {
        p.x = i;
        p.y = j;
        m[p] = string.Empty;
      }
    }
    return m;
  }

  /// <summary>
  /// Breadth-first search over the plan. Null cells and walls stop it; wall cells within the room
  /// bounds are collected. Reachable cells not marked RESERVED are returned, excluding the junction
  /// itself.
  /// </summary>
  public List<Pos> GetFree(Pos junction, Dictionary<Pos, string> tiles,
    out List<Pos> walls) {

    List<Pos> found = new List<Pos>();
    walls = new List<Pos>();

    Dictionary<Pos, bool> visited = new Dictionary<Pos, bool>() { { junction, true } };
    Queue<Pos> q = new Queue<Pos>();
    q.Enqueue(junction);
    Pos p = new Pos();
    string val = null;

    while (q.Count > 0) {
      int count = q.Count;
      while (count-- > 0) {
        Pos v = q.Dequeue();
        for (int i = 0; i < Tile.DIRS.Length; i++) {
          p = v.Dir(Tile.DIRS[i], 1);
          tiles.TryGetValue(p, out val);
          if (val == null || visited.ContainsKey(p)) {
            continue;
          }
          visited[p] = true;
          if (val.IndexOf("Wall") != -1) {
            if (p.x > x && p.y > y && p.x < x + width && p.y < y + height) {
              // walls specifically for containers / perhaps particular items.
              walls.Add(p);
            }
            continue;
          }
          q.Enqueue(p);
          if (val != Room.RESERVED) {
            found.Add(p);
          }
        }
      }
    }
    return found;
  }

  /// <summary>
  /// Includes the border, with half-open bounds on the far sides.
  /// </summary>
  public bool Contains(Pos p) {
    return (p.x >= x) && (p.y >= y) && (p.x < x + width) && (p.y < y + height);
  }

  /// <summary>
  /// True when the rectangles overlap by at least one cell. Rooms that only touch edges do not
  /// count.
  /// </summary>
  public bool Intersects(Room r) {
    return (r.x < x + width) && (r.y < y + height) &&
      (r.x + r.width > x) && (r.y + r.height > y);
  }

  public override string ToString() {
    return "(" + x + "," + y + "," + width + "," + height + ")";
  }

  /// <summary>
  /// Clamps negative weights to zero, so entries still below zero carry no weight in a draw.
  /// </summary>
  public static float[] PositiveArrayCopy(float[] source) {
    float[] copy = new float[source.Length];
    for (int i = 0; i < source.Length; i++) {
      copy[i] = (source[i] > 0) ? source[i] : 0;
    }
    return copy;
  }

}
