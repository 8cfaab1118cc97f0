using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

// The grid and the lists every Tile reads and writes; loads a level from its YAML.
public class Map {
  public delegate void StepTrigger(Tile t, bool entering);

  // A level file: rows of floor and walls, the player's start, and the things with their links.
  public class Level {
    public List<int> start;
    public string dir;
    public List<string> rows;
    public List<Thing> things = new List<Thing>();
  }

  public class Thing {
    public string id;
    public List<int> at;
    public bool lookAt;
    public List<List<int>> targets;
    public List<int> master;
    public List<List<int>> area;
    public List<int> target;
    public string path;
    public int delay;
  }

  // Level rows: a wall, a floor, oil, stealth grass; a space is a pit.
  public static Dictionary<char, string> FLOORS = new Dictionary<char, string> {
    {'#', "Wall"}, {'.', "Floor"}, {'~', "Oil"}, {',', "Stealth"}
  };

  public static Map map;
  public static Pos playerStart;
  public static Tile.Dir startDir;
  public static Vector3 camStart;
  public static bool firstPlay = true;
  public static bool loadCheckpoint;

  public Dictionary<Pos, Tile> tiles = new Dictionary<Pos, Tile>();
  public Dictionary<Pos, Tile> occupied = new Dictionary<Pos, Tile>();
  public Dictionary<Pos, Tile> reserved = new Dictionary<Pos, Tile>();
  public Dictionary<Pos, Tile> airOccupied = new Dictionary<Pos, Tile>();
  public Dictionary<Pos, int> walkDist = new Dictionary<Pos, int>();
  public Dictionary<Pos, bool> dangerMap = new Dictionary<Pos, bool>();
  public Dictionary<Pos, List<StepTrigger>> stepTriggers = new Dictionary<Pos, List<StepTrigger>>();

  public List<Tile> allTiles = new List<Tile>();
  public List<Actor> enemyActors = new List<Actor>();
  public List<Actor> playerActors = new List<Actor>();
  public List<Tile> enemyTargets = new List<Tile>();
  public List<Tile> playerTargets = new List<Tile>();
  public List<Tile> coverable = new List<Tile>();
  public List<Action> purchaseListeners = new List<Action>();
  public List<Anim> anims = new List<Anim>();
  public Room awakeRect;

  public float pixelHeight {
    get { return Tile.gc.height * Tile.SIZE; }
  }

  public Anim AddAnim(SpriteRenderer renderer, DepthSorter depthSorter, Dictionary<string, AnimScene> scenes,
    string scene = null, bool randomStart = true) {
    Anim a = new Anim(renderer, depthSorter, scenes, scene);
    if (scene != null && randomStart) a.frame = Rng.GetInt(a.scene.frames.Length);
    anims.Add(a);
    return a;
  }

  // A one-off effect, destroyed when its scene ends; sorted says whether it gets a DepthSorter.
  public Anim TempAnim(Vector3 v, string name, Dictionary<string, AnimScene> scenes, string scene,
    int delay = 0, bool sorted = true, float zPos = 0, string layer = "tile") {
    SpriteRenderer r = Tile.gc.CreateSpriteObj(Lib.inst.blank, v, layer, name, null, sorted);
    DepthSorter ds = sorted ? DepthSorter.last : null;
    if (ds != null) ds.zPos = zPos;
    Anim a = AddAnim(r, ds, scenes);
    if (delay > 0) a.DelayScene(delay, scene);
    else a.SetScene(scene);
    a.destroyOnFinish = true;
    return a;
  }

  // Anims without a scene yet wait for one.
  public void RunAnims() {
    foreach (Anim a in anims.ToArray()) {
      if (a.active && a.scene != null) a.Main();
    }
    anims.RemoveAll(a => !a.active);
  }

  // A trigger may remove itself while its list runs, so the lists are replaced, never changed.
  public void AddStepTrigger(Pos p, StepTrigger trigger) {
    List<StepTrigger> list = stepTriggers.ContainsKey(p) ? new List<StepTrigger>(stepTriggers[p]) : new List<StepTrigger>();
    list.Add(trigger);
    stepTriggers[p] = list;
  }

  public void RemoveStepTrigger(Pos p, StepTrigger trigger) {
    if (!stepTriggers.ContainsKey(p)) return;
    List<StepTrigger> list = new List<StepTrigger>(stepTriggers[p]);
    list.Remove(trigger);
    if (list.Count > 0) stepTriggers[p] = list;
    else stepTriggers.Remove(p);
  }

  // Breadth first from start over the tiles in within; visit says whether to go on through a tile.
  // Returns the greatest distance reached.
  public int FloodTiles(List<Tile> start, Func<Tile, int, bool> visit, Dictionary<Pos, Tile> within) {
    HashSet<Pos> seen = new HashSet<Pos>();
    Queue<Tile> q = new Queue<Tile>();
    start.ForEach(t => { seen.Add(t.pos); q.Enqueue(t); });
    int dist = 0;
    int maxDist = 0;
    while (q.Count > 0) {
      int count = q.Count;
      while (count-- > 0) {
        Tile t = q.Dequeue();
        if (!visit(t, dist)) continue;
        maxDist = dist;
        foreach (Tile.Dir d in Tile.DIRS) {
          Pos p = t.pos.Dir(d);
          Tile n = null;
          if (!seen.Contains(p) && within.TryGetValue(p, out n)) {
            seen.Add(p);
            q.Enqueue(n);
          }
        }
      }
      dist++;
    }
    return maxDist;
  }

  // Walking distances from p, which the chasers follow: through floors that aren't walled, blocked by
  // objects, or kept from the AI; monsters and the player's side don't block.
  public void FloodWalkDist(Pos p) {
    walkDist.Clear();
    Tile start = null;
    if (!tiles.TryGetValue(p, out start)) return;
    FloodTiles(new List<Tile> { start }, (t, d) => {
      if (d > 0) {
        if ((t.prop & Tile.Prop.WALKABLE) == 0 || (t.prop & (Tile.Prop.WALL | Tile.Prop.NO_AI_FLOOD)) != 0) return false;
        Tile o = null;
        occupied.TryGetValue(t.pos, out o);
        if (o != null && o.team != Tile.Team.PLAYER && (o.prop & Tile.Prop.MONSTER) == 0) return false;
      }
      walkDist[t.pos] = d;
      return true;
    }, tiles);
  }

  // What stands at p: a solid thing, else one in the air, else one that is there without being solid.
  public Tile GetEntity(Pos p) {
    Tile t = null;
    if (occupied.TryGetValue(p, out t)) return t;
    if (airOccupied.TryGetValue(p, out t)) return t;
    if (reserved.TryGetValue(p, out t) && t.pos == p) return t;
    return null;
  }

  // Inside a wall or over a pit.
  public bool Hidden(Pos p) {
    Tile t = null;
    return !tiles.TryGetValue(p, out t) || (t.prop & Tile.Prop.WALL) != 0;
  }

  public void Purchase() {
    purchaseListeners.ForEach(l => l());
  }

  public void Load(TextAsset asset) {
    Level level = new DeserializerBuilder().Build().Deserialize<Level>(asset.text);
    Tile.gc.height = level.rows.Count;
    for (int y = 0; y < level.rows.Count; y++) {
      for (int x = 0; x < level.rows[y].Length; x++) {
        string id = null;
        if (FLOORS.TryGetValue(level.rows[y][x], out id)) tiles[new Pos(x, y)] = Tile.CreateTile(id, x, y, "tile");
      }
    }

    if (!loadCheckpoint) {
      playerStart = ToPos(level.start);
      startDir = Tile.Dir.NONE;
      foreach (KeyValuePair<Tile.Dir, string> d in Tile.DIR_TO_STRING) {
        if (d.Value == level.dir) startDir = d.Key;
      }
      if (firstPlay) PlayerPrefs.SetString("checkpointStart", playerStart.ToString());
    }

    Dictionary<Pos, Tile> placed = new Dictionary<Pos, Tile>();
    List<Tile> made = new List<Tile>();
    foreach (Thing thing in level.things) {
      Tile t = Tile.CreateTile(thing.id, thing.at[0], thing.at[1], "entity");
      t.lookAt = thing.lookAt;
      if (!placed.ContainsKey(t.pos)) placed[t.pos] = t;
      made.Add(t);
    }

    for (int i = 0; i < made.Count; i++) {
      Thing thing = level.things[i];
      Tile t = made[i];
      Switch s = t as Switch;
      if (thing.targets != null) thing.targets.ForEach(p => s.targets.Add(TileAt(placed, ToPos(p))));
      if (thing.master != null) s.Enslave(placed[ToPos(thing.master)] as Switch);
      if (thing.area != null) thing.area.ForEach(p => s.AddTrigger(ToPos(p)));
      if (thing.delay > 0 && s != null) {
        s.mode = Switch.Mode.TIMER;
        s.delay = thing.delay;
      }
      if (thing.delay > 0 && t is Turret) (t as Turret).SetDelay(thing.delay);
      if (thing.target != null) (t as TelePad).SetTarget(TileAt(placed, ToPos(thing.target)));
      if (thing.path != null && t is Snake) (t as Snake).ParsePath(thing.path);
      if (thing.path != null && t is Surprise) (t as Surprise).pathData = thing.path;
    }

    foreach (Tile t in tiles.Values) t.GetWallShadow();
  }

  static Pos ToPos(List<int> xy) {
    return new Pos(xy[0], xy[1]);
  }

  // The thing placed at p, else the floor there.
  Tile TileAt(Dictionary<Pos, Tile> placed, Pos p) {
    return placed.ContainsKey(p) ? placed[p] : tiles[p];
  }
}
