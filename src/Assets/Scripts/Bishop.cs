/*
 * Bishops are diagonal-moving monsters that teleport one diagonal cell per turn toward the lowest
 * map.walkDist. BeginTurn picks the diagonal with Chase, resolves the occupant there with
 * SetTarget, hits an opposing occupant and blinks onto that cell at once, leaving an echo
 * animation. EndTurn resets the state to IDLE, and any hit destroys the bishop.
 */
using UnityEngine;
using System.Collections.Generic;
using D = Tile.Dir;

public class Bishop : Actor {
  public static BDir[] BDIRS = {BDir.NE, BDir.SE, BDir.SW, BDir.NW};

  [System.Flags]
  public enum BDir {
    NONE = 0,
    NE = 3,
    SE = 6,
    SW = 12,
    NW = 9
  };

  public BDir bDir;

  public Bishop(string id, int x, int y) : base(id, x, y) {
    map.enemyActors.Add(this);
    map.playerTargets.Add(this);
    prop |= Prop.MONSTER | Prop.HEAVY;
    anim = map.AddAnim(renderer, depthSorter, Lib.inst.bishopScenes, "idle");
  }

  /// <summary>
  /// The direction argument is ignored; the target is always the cell along bDir, so Chase must run
  /// first.
  /// </summary>
  public override bool SetTarget(Dir d) {
    Pos targetPos = pos.BDir(bDir);
    map.occupied.TryGetValue(targetPos, out target);

    // Bishops can attack mimics, but not coins.
    if (target != null && (target.prop & (Prop.ENEMY_IGNORE | Prop.PUSH)) != 0) target = null;

    return target == null;
  }

  public override void BeginTurn() {
    Chase();
    SetTarget(dir);

    // With bDir NONE the bishop stays put and only refreshes its floor.
    if (bDir != BDir.NONE) {
      if (target != null && target.team != team) target.Hit(this, true);

      state = State.BLINK;

      if (spawnGfx != null) {
        if (spawnGfx.active) spawnGfx.Release();
        spawnGfx = null;
      }
      oldPos = pos;
      yPos = transform.localPosition.y;

      // Show echo.
      map.TempAnim(
        ToVector3(D.NONE), "bishopEcho", Lib.inst.bishopScenes, "out", 0,
        true, DUST_Z, "tile"
      );

      if (solid) map.occupied.Remove(pos);

      if ((prop & Prop.HEAVY) != 0 && map.stepTriggers.ContainsKey(pos)) {
        map.stepTriggers[pos].ForEach(c => c(this, false));
      }

      // The position changes instantly, with no ease, and the "in" scene plays at the new cell.
      pos.BStep(bDir);

      if (solid) map.occupied[pos] = this;

      transform.localPosition = ToVector3(D.NONE);
      if (shadowRender != null) shadowRender.transform.localPosition = transform.localPosition;
      anim.SetScene("in");
    }

    map.tiles.TryGetValue(pos, out floor);
  }

  public override void EndTurn() {
    base.EndTurn();
    state = State.IDLE;
  }

  public override void PlayerDeathPauseBegin() {
    if (target == gc.player) {
      anim.DelayScene(GameController.DEATH_PAUSE, "in");
    }
  }

  /// <summary>
  /// Marks the four diagonal cells as dangerous, skipping cells whose tile is a stealth floor.
  /// </summary>
  public override void SetDanger() {
    for (int i = 0; i < BDIRS.Length; i++) {
      Pos p = pos.BDir(BDIRS[i]);
      if (map.tiles.ContainsKey(p) && (map.tiles[p].prop & Prop.STEALTH) != 0) continue;
      map.dangerMap[p] = true;
    }
  }

  public override void Hit(Tile source, bool fatal) {
    hitKill = true;
    CreateDebris(Lib.inst.bishopDebris);
    SoundManager.QueueDistSound("kill_squid", gc.player.pos.DistTo(pos), string.Empty);
    Kill(true);
  }

  /// <summary>
  /// Same selection as Actor.Chase over the four diagonals, rotating the start by turnCount and
  /// keeping the current bDir on ties.
  /// </summary>
  public override void Chase() {
    int dist = int.MaxValue;
    BDir bestDir = BDir.NONE;
    for (int i = 0; i < BDIRS.Length; i++) {
      Tile t = null;
      BDir d = BDIRS[(gc.turnCount + i) % BDIRS.Length];
      Pos p = pos.BDir(d);
      map.tiles.TryGetValue(p, out t);
      if (t != null && map.walkDist.ContainsKey(p) && !map.reserved.ContainsKey(p)) {
        if (!map.occupied.ContainsKey(p) || map.occupied[p].team != team) {
          int pDist = map.walkDist[p];
          if (pDist < dist || (pDist == dist && bDir == d)) {
            dist = pDist;
            bestDir = d;
          }
        }
      }
    }
    bDir = bestDir;
  }
}
