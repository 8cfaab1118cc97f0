/*
 * Actors are the grid pieces that move, swap, push, chase, flee and attack, keeping map.occupied
 * and the map's step triggers in sync with their positions. A turn runs BeginTurn, then Main,
 * which plays the ease animation and the shadow fade, then EndTurn, which applies floor effects
 * such as triggers, stealth and oil. Movers vacate map.occupied, fire "leaving" step triggers,
 * step pos and re-register, and EndTurn later fires the "entering" triggers. actionTaken and
 * pushCount are compared with gc.actionCount so an actor acts or is pushed at most once per
 * action.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using D = Tile.Dir;

public class Actor : Tile {
  /// <summary>
  /// Frames each move or bump animation lasts; it also sets the size of the FADE_IN and FADE_OUT
  /// tables.
  /// </summary>
  public const int MOVE_FRAMES = 3;

  public enum State {
    IDLE, NOPE, ATTACK, TURN, WALK, JUMPING, SLIDING, SPAWN, BLINK, SWAP
  };

  /// <summary>
  /// Orders actors by Manhattan distance to the static target, farthest first, with higher itemNum
  /// first on ties. For example, with target (0,0), an actor at (1,2) (distance 3) sorts before one
  /// at (0,1) (distance 1), because Compare returns -1 for it.
  /// </summary>
  public class ActorSorter : IComparer<Actor> {
    public static Pos target;
    public int Compare(Actor a, Actor b) {
      int dax = a.pos.x - target.x;
      int day = a.pos.y - target.y;
      if (dax < 0) dax = -dax;
      if (day < 0) day = -day;
      int da = dax + day;
      int dbx = b.pos.x - target.x;
      int dby = b.pos.y - target.y;
      if (dbx < 0) dbx = -dbx;
      if (dby < 0) dby = -dby;
      int db = dbx + dby;
      if (da < db) return 1;
      if (da > db) return -1;
      if (a.itemNum < b.itemNum) return 1;
      if (a.itemNum > b.itemNum) return -1;
      return 0;
    }
  }

  public State state;
  public Tile target;
  public Pos oldPos;

  public bool solid;
  public bool shadowHidden;
  public Tile floor;
  public Follower follower;
  public int actionTaken;

  public bool surprise;
  public int pushCount;

  /// <summary>
  /// Counts down after leaving a stealth floor: 2 while on it, and the normal colour returns when
  /// it drops to 1.
  /// </summary>
  public int stealthed;
  public bool stealthDanger;
  public static Dictionary<int, Color> FADE_OUT;
  public static Dictionary<int, Color> FADE_IN;
  public static Color STEALTH_COL = new Color(1, 1, 1, 0.5f);

  /// <summary>
  /// Solid actors claim their cell in map.occupied at once; non-solid ones never enter it.
  /// </summary>
  public Actor(string id, int x, int y, bool solid = true) : base(id, x, y) {
    oldPos = pos;
    this.solid = solid;
    if (solid) {
      map.occupied[pos] = this;
    }
  }

  // Can an actor move in a given direction, without blocking?
  public virtual bool CanWalk(D d) {
    // An actor that already acted during this gc.actionCount cannot walk again, which also stops a
    // pushed actor from being pushed twice.
    if (actionTaken == gc.actionCount) return false;
    Tile t = null;
    map.tiles.TryGetValue(pos.Dir(d), out t);
    if (t != null && (t.prop & Prop.WALKABLE) != 0) {
      if (!map.occupied.ContainsKey(t.pos)) {
        // Enemies can't move on the player's reserved space.
        if (team == Team.PLAYER) {
          Tile r = null;
          map.reserved.TryGetValue(t.pos, out r);
          // Only blocks when the reserving tile actually stands on that cell.
          if (r != null && t.pos == r.pos) return false;
        }
        return true;
      } else if ((prop & Prop.PUSH) != 0) {  // Pushes can attack things.
        Actor o = map.occupied[t.pos] as Actor;
        if (
          o != null &&  // Can't attack items or mimics.
          o.team != team && (o.prop & Prop.PUSH) == 0  // Can't attack pushes.
        ) return true;
      }
    }
    return false;
  }

  // What directions can the actor move in, without blocking?
  public virtual D CanMove(bool walk = false) {
    D possible = D.NONE;
    Tile t = null;
    for (int i = 0; i < DIRS.Length; i++) {
      Pos p = pos.Dir(DIRS[i]);
      map.tiles.TryGetValue(p, out t);
      if (t != null && (t.prop & Prop.WALKABLE) != 0) {
        map.occupied.TryGetValue(p, out t);

        // Empty tiles are possibilities.
        if (t == null) {
          possible |= DIRS[i];

        } else if ((t.prop & Prop.CRATE) != 0) {  // Crates may move.
          if ((t as Actor).CanWalk(DIRS[i])) possible |= DIRS[i];
        } else {
          // Can't move on to coins or mimics or player ignore stuff.
          if ((t.prop & (Prop.PLAYER_IGNORE | Prop.PUSH)) == 0) {
            // Can't walk on non-swappable items like jars.
            if (!walk || (t.prop & Prop.SWAPPABLE) != 0) possible |= DIRS[i];
          }
        }
      }
    }
    return possible;
  }

  /// <summary>
  /// Returns true when there is nothing to attack in direction d. In the player's mimic case it
  /// also returns true with target set, so callers must check target and not only the result.
  /// </summary>
  public virtual bool SetTarget(D d) {
    Pos targetPos = pos.Dir(d);
    map.occupied.TryGetValue(targetPos, out target);

    // Mimics want to attack the player anyways (for the bonus kill).
    if (team == Team.PLAYER) {
      Tile rt = null;
      map.reserved.TryGetValue(targetPos, out rt);
      if (
        rt != null && (rt.prop & Prop.MONSTER) != 0 &&
        (rt.prop & (Prop.PLAYER_IGNORE | Prop.PUSH)) == 0 &&
        targetPos == rt.pos
      ) {
        target = rt;
        return true;
      }

      // Player can't attack coins.
      if (target != null && (target.prop & (Prop.PLAYER_IGNORE | Prop.PUSH)) != 0) target = null;
    } else {
      // Enemies can't attack coins.
      if (target != null && (target.prop & (Prop.ENEMY_IGNORE | Prop.PUSH)) != 0) target = null;
    }

    return target == null;
  }

  // Can this chase without trying to attack an ally.
  public virtual void Chase() {
    int dist = int.MaxValue;
    D bestDir = D.NONE;
    for (int i = 0; i < DIRS.Length; i++) {
      Tile t = null;
      D d = DIRS[(gc.turnCount + i) % DIRS.Length];
      Pos p = pos.Dir(d);
      map.tiles.TryGetValue(p, out t);
      if (t != null && map.walkDist.ContainsKey(p) && !map.reserved.ContainsKey(p)) {
        if (!map.occupied.ContainsKey(p) || map.occupied[p].team != team) {
          int pDist = map.walkDist[p];
          if (pDist < dist || (pDist == dist && dir == d)) {
            dist = pDist;
            bestDir = d;
          }
        }
      }
    }
    dir = bestDir;
  }

  /// <summary>
  /// Mirror of Chase that maximises walkDist instead. Because dist starts at 0, a neighbour at
  /// distance 0 is taken only when it matches the current dir.
  /// </summary>
  public virtual void Flee() {
    int dist = 0;
    D bestDir = D.NONE;
    for (int i = 0; i < DIRS.Length; i++) {
      Tile t = null;
      D d = DIRS[(gc.turnCount + i) % DIRS.Length];
      Pos p = pos.Dir(d);
      map.tiles.TryGetValue(p, out t);
      if (t != null && map.walkDist.ContainsKey(p) && !map.reserved.ContainsKey(p)) {
        if (!map.occupied.ContainsKey(p) || map.occupied[p].team != team) {
          int pDist = map.walkDist[p];
          if (pDist > dist || (pDist == dist && dir == d)) {
            dist = pDist;
            bestDir = d;
          }
        }
      }
    }
    dir = bestDir;
  }

  /// <summary>
  /// With attack set, the actor only plays an out-and-back Nope ease and keeps its cell. Otherwise
  /// it moves one cell, and a pusher first tries to shove its target.
  /// </summary>
  public virtual void SetMove(D d, bool attack = false) {
    if (spawnGfx != null) {
      if (spawnGfx.active) spawnGfx.Release();
      spawnGfx = null;
    }
    oldPos = pos;
    yPos = transform.localPosition.y;
    if (attack) {
      gfx = new EaseGfx(
        gameObject,
        ToVector3(D.NONE), ToVector3(d),
        Easing.Nope, MOVE_FRAMES, EaseGfx.Transit.POSITION
      );
    } else {
      // Pushes can move in response to damage.
      if ((prop & Prop.PUSH) != 0 && target is Actor) {
        Actor t = target as Actor;
        // The target was already pushed during this action, so the mover only bumps and stays put.
        if (t.pushCount == gc.actionCount) {
          gfx = new EaseGfx(
            gameObject,
            ToVector3(D.NONE), ToVector3(d),
            Easing.Nope, MOVE_FRAMES, EaseGfx.Transit.POSITION
          );
          return;
        } else if (!t.Push(d)) {
          // A target that cannot be pushed further is hit fatally and the mover advances into the
          // freed cell.
          target.Hit(this, true);
          target = null;
        } else {
          // Marks both the pusher and the pushed as done for this action, so neither moves again
          // and the target cannot be pushed twice.
          actionTaken = t.actionTaken = t.pushCount = gc.actionCount;
        }
      }

      gfx = new EaseGfx(
        gameObject,
        ToVector3(D.NONE), ToVector3(d),
        Easing.Linear, MOVE_FRAMES, EaseGfx.Transit.POSITION
      );

      // The cell is vacated and the "leaving" triggers fired before pos changes, so they act on
      // the old cell; the "entering" triggers wait for EndTurn.
      if (solid) map.occupied.Remove(pos);

      if ((prop & Prop.HEAVY) != 0 && map.stepTriggers.ContainsKey(pos)) {
        map.stepTriggers[pos].ForEach(c => c(this, false));
      }

      pos.Step(d);

      if (solid) map.occupied[pos] = this;
    }
  }

  /// <summary>
  /// Exchanges cells with swapee in one step, or turns into a NOPE bump if either side already
  /// acted this action.
  /// </summary>
  public virtual void SetSwap(D d, Actor swapee) {
    if (swapee.actionTaken == gc.actionCount || actionTaken == gc.actionCount) {
      SetMove(dir, true);
      state = State.NOPE;
      return;
    }

    if (spawnGfx != null) {
      if (spawnGfx.active) spawnGfx.Release();
      spawnGfx = null;
    }
    if (swapee.spawnGfx != null) {
      if (swapee.spawnGfx.active) swapee.spawnGfx.Release();
      swapee.spawnGfx = null;
    }

    // Both actors leave map.occupied before either re-registers. If this actor registered at
    // swapee's old cell first, swapee's later Remove would erase it.
    if (solid) map.occupied.Remove(pos);
    if (swapee.solid) map.occupied.Remove(swapee.pos);

    D sD = FLIP_DIR[d];
    gfx = new EaseGfx(
      gameObject,
      ToVector3(D.NONE), ToVector3(d),
      Easing.Linear, MOVE_FRAMES, EaseGfx.Transit.POSITION
    );
    swapee.gfx = new EaseGfx(
      swapee.gameObject,
      swapee.ToVector3(D.NONE), swapee.ToVector3(sD),
      Easing.Linear, MOVE_FRAMES, EaseGfx.Transit.POSITION
    );

    if ((prop & Prop.HEAVY) != 0 && map.stepTriggers.ContainsKey(pos)) {
      map.stepTriggers[pos].ForEach(c => c(this, false));
    }
    if ((swapee.prop & Prop.HEAVY) != 0 && map.stepTriggers.ContainsKey(swapee.pos)) {
      map.stepTriggers[swapee.pos].ForEach(c => c(swapee, false));
    }

    oldPos = pos;
    swapee.oldPos = swapee.pos;
    pos.Step(d);
    swapee.pos.Step(sD);

    if (solid) map.occupied[pos] = this;
    if (swapee.solid) map.occupied[swapee.pos] = swapee;

    // A follower swapped with starts following this actor.
    if (swapee is Follower) {
      (swapee as Follower).BeginFollowing(this);
    }

    state = Actor.State.SWAP;
    swapee.state = Actor.State.SWAP;
    actionTaken = swapee.actionTaken = gc.actionCount;
    SoundManager.QueueDistSound(
      "footstep_" + Rng.GetInt1(2), gc.player.pos.DistTo(pos), string.Empty, 1.5f
    );
  }

  public virtual void BeginTurn() { }

  public virtual void Main() {
    switch (state) {
      case State.ATTACK:
      case State.SWAP:
      case State.NOPE:
      case State.JUMPING:
      case State.WALK:
        if (gfx.active) gfx.Main();

        // Raise actor above walls if they are going upwards.
        if (
          gfx is EaseGfx && (
            (gfx as EaseGfx).ease == new EaseGfx.Ease(Easing.Nope) ||
            (gfx as EaseGfx).ease == new EaseGfx.Ease(Easing.Stab)
          )
        ) {
          if ((dir & D.UP) != 0) {
            // For Nope and Stab eases, vertical travel is added to the depth value so the actor
            // draws above walls while moving up or down.
            depthSorter.zPos = zPos + (transform.localPosition.y - yPos);
          } else if ((dir & D.DOWN) != 0) {
            depthSorter.zPos = zPos + (yPos - transform.localPosition.y);
          }
        } else if (shadowRender != null) {
          shadowRender.transform.localPosition = gfx.transform.localPosition;
        }
        break;
    }

    // Shadow alpha comes from the fade tables indexed by gc.moveCount, which must lie between 1
    // and MOVE_FRAMES. shadowHidden is the state at the start of the move, and EndTurn updates it.
    if (shadowRender != null) {
      Color c = shadowRender.color;
      if (floor == null || (floor.prop & (Prop.WALL | Prop.NO_SHADOW)) != 0) {  // Fade out.
        if (!shadowHidden) {
          c.a = FADE_OUT[gc.moveCount].a;
          shadowRender.color = c;
        }
      } else if (shadowHidden) {  // Fade in.
        c.a = FADE_IN[gc.moveCount].a;
        shadowRender.color = c;
      }
    }
  }

  public virtual void EndTurn() {
    // Entering triggers fire only if the actor really changed cells this turn.
    if ((prop & Prop.HEAVY) != 0 && pos != oldPos && map.stepTriggers.ContainsKey(pos)) {
      map.stepTriggers[pos].ForEach(c => c(this, true));
    }
    if (shadowRender != null) {
      shadowHidden = floor == null || (floor.prop & (Prop.WALL | Prop.NO_SHADOW)) != 0;
    }

    // On a stealth floor the actor turns half transparent. After leaving, the count drops 2→1 at
    // the first EndTurn, which restores SHOW_COL, and then reaches 0.
    if (floor != null && (floor.prop & Prop.STEALTH) != 0) {
      stealthed = 2;
      renderer.color = STEALTH_COL;
    } else if (stealthed > 0) {
      if (--stealthed == 1) renderer.color = SHOW_COL;
    }

    // An oil floor forces sliding, which SetDanger then treats as a single fixed direction.
    if (floor != null && (floor.prop & Prop.OIL) != 0) {
      state = State.SLIDING;
    }
  }

  public virtual void SetDanger() {
    // A sliding actor threatens only the next cell in its dir; otherwise every DIRS neighbour is
    // marked except cells whose tile is a stealth floor.
    if (state == State.SLIDING) {
      map.dangerMap[pos.Dir(dir)] = true;
    } else {
      for (int i = 0; i < DIRS.Length; i++) {
        Pos p = pos.Dir(DIRS[i]);
        if (map.tiles.ContainsKey(p) && (map.tiles[p].prop & Prop.STEALTH) != 0) continue;
        map.dangerMap[p] = true;
      }
    }
  }

  /// <summary>
  /// Moves the actor one cell in d if CanWalk allows it. This ends any following, refreshes floor
  /// for the new cell and returns false without effect otherwise.
  /// </summary>
  public bool Push(D d) {
    if (CanWalk(d)) {
      if (follower != null) follower.EndFollowing();
      dir = d;
      SetMove(d, false);
      map.tiles.TryGetValue(pos, out floor);
      state = State.WALK;
      string snd = "push" + Rng.GetInt1(2);
      if (id == "Crate") snd = "push_crate";
      SoundManager.QueueDistSound(snd, gc.player.pos.DistTo(pos), string.Empty);
      return true;
    }
    return false;
  }

  public override void GetShadow() {
    base.GetShadow();
    map.tiles.TryGetValue(pos, out floor);

    // Hide the shadow on certain floors.
    shadowHidden = floor == null || (floor.prop & Prop.NO_SHADOW) != 0;
    if (shadowHidden) {
      Color c = shadowRender.color;
      c.a = 0;
      shadowRender.color = c;
    }
  }

  /// <summary>
  /// Frees the cell and fires the "leaving" triggers before the base removal, so plates under a
  /// heavy actor release.
  /// </summary>
  public override void Kill(bool pool) {
    if (solid) map.occupied.Remove(pos);
    if ((prop & Prop.HEAVY) != 0 && map.stepTriggers.ContainsKey(pos)) {
      map.stepTriggers[pos].ForEach(c => c(this, false));
    }
    base.Kill(pool);
  }

  /// <summary>
  /// Builds alpha tables keyed 1 to MOVE_FRAMES. With 3 frames and baseA 0.5, FADE_IN alphas are 0,
  /// 0.5 and 1 for keys 3, 2 and 1, and FADE_OUT alphas are 1, 0.5 and 0.
  /// </summary>
  public static void InitFade() {
    FADE_OUT = new Dictionary<int, Color>();
    FADE_IN = new Dictionary<int, Color>();
    float baseA = 0.5f;
    for (int i = MOVE_FRAMES; i > 0; i--) {
      FADE_IN[i] = new Color(1, 1, 1, 1 - (baseA * (i - 1)));
      FADE_OUT[i] = new Color(1, 1, 1, baseA * (i - 1));
    }
  }

  public virtual void AttackAnim(Tile target) {
    int delay = 0;
    // Attacks on the player delay the slash and its sound by DEATH_PAUSE.
    if (target == gc.player) {
      delay = GameController.DEATH_PAUSE;
      SoundManager.QueueDelaySound("enemy_attack", 1, delay);
    } else {
      SoundManager.QueueDistSound("enemy_attack", gc.player.pos.DistTo(pos), string.Empty);
    }

    Anim a = map.TempAnim(
      Vector3TileOffset(pos, 0, -0.5f), "enemySlash", Lib.inst.slashScenes, "enemy",
      delay, false, 0, "fx"
    );
    a.transform.localRotation = DIR_TO_ROT[dir];
    a.renderer.sortingLayerName = "fx";
  }

  /// <summary>
  /// Whatever occupies dest is hit fatally, with a camera shake, before the actor jumps there
  /// without animation and the shadow is re-evaluated for the new floor.
  /// </summary>
  public virtual void Teleport(Pos dest) {
    Tile destEnt = null;
    map.occupied.TryGetValue(dest, out destEnt);
    if (destEnt != null) {
      destEnt.Hit(this, true);
      gc.camControl.ShakeDist(pos, gc.player.pos, 10, 6);
    }

    map.occupied.Remove(pos);
    oldPos = pos;
    pos = dest;
    transform.localPosition = ToVector3(D.NONE);
    if (shadowRender != null) {
      shadowRender.transform.localPosition = ToVector3(D.NONE);
      map.tiles.TryGetValue(pos, out floor);

      shadowHidden = floor == null || (floor.prop & Prop.NO_SHADOW) != 0;
      if (shadowHidden) {
        Color c = shadowRender.color;
        c.a = 0;
        shadowRender.color = c;
      }
    }
    map.occupied[pos] = this;
  }

  public virtual void PlayerDeathPauseBegin() { }

  public virtual void PlayerDeathPauseEnd() { }
}
