/*
 * Segmented enemy made of Snake objects. The head keeps body, whose index 0 is the head itself,
 * and every later segment points back to it through head. Only the head is added to enemyActors,
 * and it drives BeginTurn, Main and EndTurn for all segments. Each segment steps into the spot the
 * segment ahead just left. Hitting a segment cuts off everything behind it and promotes that piece
 * to a new head. A fade kill spreads over the whole snake.
 */
using UnityEngine;
using System.Collections.Generic;

public class Snake : Actor {
    public List<Snake> body;
    public Snake head;
    private bool fadeKillTapped;

    public Snake(string id, int x, int y, Snake head = null) : base(id, x, y, true) {
        this.head = head;
        Map.map.playerTargets.Add(this);
        prop |= Prop.MONSTER | Prop.HEAVY;
        if (head == null) {
            body = new List<Snake> {
                this
            };
            Map.map.enemyActors.Add(this);
        }
        anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.snakeScenes, null, false);
    }

    /// <summary>
    /// Grows the body as a random walk from the head: 2 plus Rng.GetInt(6) extra segments. Each
    /// step tries the neighbours of the last segment from a random starting direction and takes the
    /// first that is free, not reserved in the plan, walkable and not a wall. The walk stops early
    /// when none fits.
    /// </summary>
    public override void RoomInit (Dictionary<Pos, string> plan) {
        int length = 2 + Rng.GetInt(6);
        int offset = 0;
        Pos pos = this.pos;
        while (length > 0) {
            offset = Rng.GetInt(Tile.DIRS.Length);
            int i = 0;
            for (; i < Tile.DIRS.Length; i++) {
                Pos p = pos.Dir(Tile.DIRS[(i + offset) % Tile.DIRS.Length]);
                if (Map.map.occupied.ContainsKey(p)) {
                    continue;
                }
                if (Map.map.reserved.ContainsKey(p)) {
                    continue;
                }
                string text = string.Empty;
                plan.TryGetValue(p, out text);
                if (text == Room.RESERVED) {
                    continue;
                }
                Tile tile = null;
                Map.map.tiles.TryGetValue(p, out tile);
                if (tile != null && (tile.prop & Tile.Prop.WALKABLE) != 0 && (tile.prop & Tile.Prop.WALL) == 0) {
                    body.Add(new Snake(this.id, p.x, p.y, this));
                    pos = p;
                    length--;
                    break;
                }
            }
            if (i == Tile.DIRS.Length) {
                break;
            }
        }
        for (int i = 0; i < body.Count; i++) {
            if (i > 0) {
                body[i].SetSpawn();
            }
            body[i].UpdateGfx(true, false);
        }
        InitBodyRipple();
    }

    public override void BeginTurn() {
        Chase();
        SetTarget(dir);
        bool canWalk = CanWalk(dir);
        SetMove(dir, !canWalk);
        // Only the head moves the body. Segment i turns toward where segment i - 1 was before its
        // move, so each follows the path, and every segment gets the head's blocked flag.
        if (head == null) {
            for (int i = 1; i < body.Count; i++) {
                Tile.Dir dir = body[i].pos.DirTo(body[i - 1].oldPos);
                body[i].SetMove(dir, !canWalk);
            }
        }
        if (target != null && target.team != team) {
            target.Hit(this, false);
            AttackAnim(target);
            state = State.ATTACK;
        } else if (pos == oldPos) {
            state = State.IDLE;
        } else {
            state = Actor.State.WALK;
        }
        Map.map.tiles.TryGetValue(pos, out floor);
        // Segments copy the head's state and refresh their floor so they render and trigger with
        // the head.
        if (head == null) {
            for (int i = 1; i < body.Count; i++) {
                body[i].state = state;
                Map.map.tiles.TryGetValue(body[i].pos, out body[i].floor);
            }
            UpdateGfx(false, false);
        }
    }

    public void UpdateGfx(bool init = false, bool promote = false) {
        if (head != null) {
            // Segments always show the "none" scene; only the head draws a facing.
            anim.SetScene("none", false);
        } else {
            if (init) {
                if (body.Count > 1) {
                    // On init the head faces away from its first segment, or down when alone;
                    // promote adds "Change" to the scene name.
                    dir = body[1].pos.DirTo(body[0].pos);
                } else {
                    dir = Tile.Dir.DOWN;
                }
            }
            if (dir != Tile.Dir.NONE) {
                string sceneStr = Tile.DIR_TO_STRING[dir];
                if (promote) {
                    sceneStr += "Change";
                }
                anim.SetScene(sceneStr, false);
            }
        }
    }

    public override void Main() {
        base.Main();
        if (head == null) {
            for (int i = 1; i < body.Count; i++) {
                body[i].Main();
            }
        }
    }

    public override void EndTurn() {
        base.EndTurn();
        state = State.IDLE;
        // Fires step triggers for every HEAVY segment that changed tile, and hides segment shadows
        // off-floor or on NO_SHADOW tiles.
        for (int i = 1; i < body.Count; i++) {
            Snake s = body[i];
            if ((s.prop & Prop.HEAVY) != 0 && s.pos != s.oldPos && Map.map.stepTriggers.ContainsKey(s.pos)) {
                Map.map.stepTriggers[s.pos].ForEach(c => c(s, true));
            }
            if (s.shadowRender != null) {
                s.shadowHidden = (s.floor == null || (s.floor.prop & Prop.NO_SHADOW) != 0);
            }
        }
    }

    public override void SetDanger() {
        if (head == null) {
            base.SetDanger();
        }
    }

    /// <summary>
    /// Any hit kills this segment. For a middle segment, say body [H, A, B, C, D] with B hit, the
    /// head keeps [H, A] and Splice hands the rest, [C, D], to C as a new head. A hit on the last
    /// segment leaves nothing to split. A hit head with segments passes its remaining body to the
    /// next one.
    /// </summary>
    public override void Hit(Tile source, bool fatal = false) {
        CreateDebris(Lib.inst.snakeDebris);
        SoundManager.QueueDistSound("kill_centipede", Tile.gc.player.pos.DistTo(pos));
        hitKill = true;
        Kill(true);
        if (head != null) {
            int i = head.body.IndexOf(this);
            if (i == -1) {
                Debug.Log("SNAKE BROKEN " + this);
                return;
            }
            head.body.Remove(this);
            if (i < head.body.Count) {
                List<Snake> newBody = head.body.Splice(i, head.body.Count - i);
                newBody[0].Promote(newBody);
                return;
            }
        } else if (body.Count > 1) {
            body.Remove(this);
            body[0].Promote(body);
        }
    }

    /// <summary>
    /// Makes this segment the head of body: it re-points each later segment, joins enemyActors, and
    /// enters SPAWN with the promote scene and a fresh ripple.
    /// </summary>
    public void Promote(List<Snake> body) {
        head = null;
        this.body = body;
        for (int i = 1; i < body.Count; i++) {
            body[i].head = this;
        }
        Map.map.enemyActors.Add(this);
        UpdateGfx(true, true);
        state = State.SPAWN;
        InitBodyRipple();
        SoundManager.QueueDistSound("centipede_upgrade", Tile.gc.player.pos.DistTo(pos));
    }

    /// <summary>
    /// Lays segments along straight runs between path points. It stops at the first pair with no
    /// direction between them, or at a square that has no tile or is occupied or reserved.
    /// </summary>
    public void ParsePath(string str) {
        Pos[] path = Pos.ParsePath(str);
        Pos pos = this.pos;
        for (int i = 1; i < path.Length; i++) {
            Pos p = path[i];
            Tile.Dir dir = pos.DirTo(p);
            if (dir == Tile.Dir.NONE) {
                return;
            }
            do {
                pos = pos.Dir(dir);
                if (!Map.map.tiles.ContainsKey(pos)) {
                    return;
                }
                if (Map.map.occupied.ContainsKey(pos) || Map.map.reserved.ContainsKey(pos)) {
                    return;
                }
                body.Add(new Snake(this.id, pos.x, pos.y, this));
            } while (pos != p);
        }
        for (int i = 0; i < body.Count; i++) {
            body[i].UpdateGfx(true, false);
        }
        InitBodyRipple();
    }

    /// <summary>
    /// Staggers segment animation by 2 frames, counting down from the end and wrapping; with 8
    /// frames the segments get 5, 3, 1, 7, 5 and so on. Every segment uses the frame count of
    /// body[1]'s scene.
    /// </summary>
    private void InitBodyRipple() {
        if (body.Count < 2) {
            return;
        }
        int length = body[1].anim.scene.frames.Length;
        int step = 2;
        int frame = length - 1 - step;
        for (int i = 1; i < body.Count; i++) {
            body[i].anim.frame = frame;
            frame -= step;
            if (frame < 0) {
                frame += length;
            }
        }
    }

    public override void Kill(bool pool) {
        if (!active) {
            return;
        }
        // A fade kill spreads once: a head kills each untapped segment, and a segment kills its
        // head, which then kills the rest. fadeKillTapped stops the recursion from looping.
        if (fadeKill) {
            if (fadeKillTapped) {
                return;
            }
            fadeKillTapped = true;
            if (body != null) {
                for (int i = 0; i < body.Count; i++) {
                    if (!body[i].fadeKillTapped) {
                        body[i].fadeKill = true;
                        body[i].Kill(pool);
                    }
                }
            } else if (head.active && !head.fadeKillTapped) {
                head.fadeKill = true;
                head.Kill(pool);
            }
        }
        base.Kill(pool);
    }
}
