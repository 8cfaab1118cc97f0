/*
 * A fireball moves one cell per turn in a fixed direction and fades in over its first frames.
 * BeginTurn looks for a head-on occupant on its own cell, then for a wall or occupant ahead,
 * before it moves. EndTurn settles collisions after the move and counts its life down. SetDanger
 * marks the cell ahead. A fire-proof occupant stops a fireball without being hit.
 */
using UnityEngine;

public class FireBall : Actor {
    public const float Y_OFFSET = 11f;
    public const float Y_OFFSET_UP = 13f;
    // Length of time a FireBall object lasts if it hasn't hit anything
    public const int LIFE = 30;  

    public bool spawning;
    public float alpha;
    public int life;
    public bool dead;

	public FireBall(string id, int x, int y, Dir dir) : 
		base(id, x, y, false) {
		this.dir = dir;
		map.enemyActors.Add(this);
		spawning = true;
		state = State.WALK;
		prop |= Prop.FIRE;
		transform.localPosition = ToVector3();
		// The fireball is lifted in depth, more so when it travels up. ToVector3 uses the same
		// offsets for its screen position.
		depthSorter.zPos += dir == Dir.UP ? Y_OFFSET_UP : Y_OFFSET;
		anim = map.AddAnim(renderer, depthSorter, Lib.inst.fireBallScenes);
		// The override ignores its arguments and rotates the sprite to face the flipped direction
		// of travel.
		SetSpriteDir();
		alpha = 0f;
		life = LIFE;
		Color col = renderer.color;
		col.a = 0f;
		renderer.color = col;
		stealthDanger = true;
	}    

    public override void SetSpriteDir(Dir oldDir = Dir.NONE, Dir newDir = Dir.NONE) {
        transform.localRotation = DIR_TO_ROT[FLIP_DIR[dir]];
    }

    public override void BeginTurn() {
        Tile target = null;
        if (spawning) {
            // On the first turn after creation the head-on check is skipped. The checks ahead
            // still run.
            spawning = false;
        } else {
            map.occupied.TryGetValue(pos, out target);
            // An occupant of this cell that faces against the travel direction is a head-on
            // meeting. The fireball bursts here, hitting the occupant unless it is fire-proof.
            if (target != null && target.dir == FLIP_DIR[dir]) {
                if ((target.prop & Prop.FIRE_PROOF) == 0) {
                    target.Hit(this);
                }
                Bang();
                Kill(true);
                return;
            }
        }
        Pos forward = pos.Dir(dir);
        map.tiles.TryGetValue(forward, out target);
        if (target != null && (target.prop & Prop.WALL) != 0) {
            Bang();
            Kill(true);
        } else {
            map.occupied.TryGetValue(forward, out target);
            if (target != null) {
                if ((target.prop & Prop.FIRE_PROOF) != 0) {
                    Bang();
                    Kill(true);
                    return;
                } else if (target.team != team) {
                    target.Hit(this);
                    dead = true;
                }
            }
            SetMove(dir);
        }
    }

    public override void Main() {
        if (alpha < 1f) {
            // Alpha goes 0, then 0.5, then 1, so the fade-in takes two Main calls.
            alpha += 0.5f;
            Color col = renderer.color;
            col.a = alpha;
            renderer.color = col;
        }
        base.Main();
    }

    public override void EndTurn() {
        if (dead) {
            Bang();
            Kill(true);
        } else {
			Tile target;
			// An occupant facing against the travel direction on the cell just left is hit. pos is
			// set back to oldPos so that the burst appears there.
			map.occupied.TryGetValue(oldPos, out target);
            if (target != null && 
                (target.prop & Prop.FIRE_PROOF) == 0 && 
                target.dir == FLIP_DIR[dir]) {
                target.Hit(this);
                pos = oldPos;
                Bang();
                Kill(true);
			} else {
				map.occupied.TryGetValue(pos, out target);
                if (target != null) {
                    if ((target.prop & Prop.FIRE_PROOF) == 0) {
                        target.Hit(this);
                    }
                    Bang();
                    Kill(true);
                } else {
                    // With LIFE at 30, a fireball that meets nothing fades out at the end of its
                    // thirtieth turn.
                    life--;
                    if (life <= 0) {
                        fadeKill = true;
                        Kill(true);
                    }
                }
            }
        }
    }

    public override void PlayerDeathPauseBegin() {

    }

    public override void PlayerDeathPauseEnd() {

    }

    public override void SetDanger() {
        Pos forward = pos.Dir(dir);
        map.dangerMap[forward] = true;
        // When the player is right ahead, the fireball's own cell is marked as well.
        if (gc.player.pos == forward) {
            map.dangerMap[pos] = true;
        }
    }

	/// <summary>
	/// Any hit removes the fireball without a burst effect.
	/// </summary>
	public override void Hit(Tile source, bool fatal = false) {
        Kill(true);
    }

    void Bang() {
        SoundManager.QueueDistSound("fireball", gc.player.pos.DistTo(pos));
        map.TempAnim(Vector3AtTile(pos), 
            "bang", Lib.inst.bangScenes, "idle", 0, true, FX_Z);
    }

    public override void Kill(bool pool) {
        // A second Kill on a fireball that is already inactive does nothing.
        if (!active) {
			return;
		}
		DepthSorter.last.zPos = FX_Z;
		base.Kill(pool);
	}

	public override Vector3 ToVector3(Dir d = Dir.NONE) {
        // The position is taken from the neighbouring cell in direction d, and rows are flipped
        // against gc.height. For example, RIGHT uses pos.x + 1.5 cells on the default row, and UP
        // uses row pos.y with Y_OFFSET_UP.
        switch (d) {
		case Dir.UP:
            return new Vector3((pos.x + 0.5f) * SIZE, Y_OFFSET_UP + 
                (gc.height - pos.y) * SIZE) + PIX_FIX;
		case Dir.RIGHT:
            return new Vector3((pos.x + 1.5f) * SIZE, Y_OFFSET + 
                (gc.height - (pos.y + 1)) * SIZE) + PIX_FIX;
		case Dir.DOWN:
            return new Vector3((pos.x + 0.5f) * SIZE, Y_OFFSET + 
                (gc.height - (pos.y + 2)) * SIZE) + PIX_FIX;
		case Dir.LEFT:
            return new Vector3((pos.x - 0.5f) * SIZE, Y_OFFSET + 
                (gc.height - (pos.y + 1)) * SIZE) + PIX_FIX;
		}
        return new Vector3((pos.x + 0.5f) * SIZE, Y_OFFSET + 
            (gc.height - (pos.y + 1)) * SIZE) + PIX_FIX;
	}
}
