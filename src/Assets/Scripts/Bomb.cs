/*
 * Bombs explode when hit, hitting the eight surrounding cells and setting off chain reactions.
 * Bombs in a chain share one hitMap, which records the chain depth at which each cell was first
 * claimed, so each cell is hit by only one bomb. The depth, held in hitCount, delays each bang
 * animation so the blast visibly spreads outward.
 */
using UnityEngine;
using System.Collections.Generic;
using D = Tile.Dir;

public class Bomb : Tile {
  public int hitCount;
  public Dictionary<Pos, int> hitMap;

  public Bomb(string id, int x, int y, bool solid = true) : base(id, x, y) {
    if (solid) {
      map.occupied[pos] = this;
      map.playerTargets.Add(this);
      anim = map.AddAnim(renderer, depthSorter, Lib.inst.bombScenes, "idle");
    }
    prop |= Prop.FIRE;
  }

  public override void Hit(Tile source, bool fatal) {
    // A bomb explodes only once; later hits in a chain are ignored.
    if (hitCount > 0) return;
    hitCount = (source is Bomb) ? (source as Bomb).hitCount + 1 : 1;
    dir = source.dir;
    List<Pos> ns = pos.GetNeighbours(true);
    if (source is Bomb) hitMap = (source as Bomb).hitMap;
    else hitMap = new Dictionary<Pos, int>();

    int di = 0;
    // The start offset into the neighbour list depends on the direction of the hit; other
    // directions start at 0.
    switch (dir) {
      case D.UP: di = 5; break;
      case D.RIGHT: di = 7; break;
      case D.DOWN: di = 1; break;
      case D.LEFT: di = 3; break;
    }

    for (int i = 0; i < 8; i++) {
      Pos n = ns[(di + i) % 8];
      if (n != source.pos && !hitMap.ContainsKey(n)) {
        hitMap[n] = hitCount;
      }
    }

    int dRange = 3;
    map.TempAnim(
      ToVector3(D.NONE), "bang", Lib.inst.bangScenes, "idle",
      hitCount - 1, true, FX_Z, "tile"
    );
    for (int i = 0; i < 8; i++) {
      Pos n = ns[(di + i) % 8];
      // Cells claimed by an earlier bomb in the chain are skipped.
      if (n == source.pos || hitMap[n] != hitCount) continue;

      Tile t = map.GetEntity(n);
      if (t != null) t.Hit(this);

      Tile ot = map.GetEntity(n);
      // If GetEntity returns a different tile after the first hit, that one is hit too.
      if (ot != null && ot != t) ot.Hit(this);

      map.tiles.TryGetValue(n, out t);
      if (t != null && (t.prop & Prop.WALL) == 0) {
        map.TempAnim(
          Vector3AtTile(n), "bang", Lib.inst.bangScenes, "idle",
          dRange * 2 + hitCount, true, FX_Z, "tile"
        );
      }

      // Per visited neighbour this gives delays of 6, 4, 2, 0, 2, 4, 6 and 8, each plus hitCount.
      if (i < 3) dRange--;
      else dRange++;
    }

    hitKill = true;
    gc.camControl.ShakeDist(pos, gc.player.pos, 10, 6);
    Kill(true);
    SoundManager.QueueDistSound("bomb_explode", gc.player.pos.DistTo(pos), string.Empty);
  }

  public override void Kill(bool pool) {
    map.occupied.Remove(pos);
    base.Kill(pool);
  }
}
