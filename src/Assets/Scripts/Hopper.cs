/*
 * A monster that moves in two-square jumps spread over two turns. On an IDLE turn it takes off: it
 * advances one square into airOccupied, leaves occupied, and reserves the landing square two away
 * from where it started. On the JUMPING turn it advances again and lands. It hits any enemy found
 * on the landing square, and EndTurn checks that square again. There an enemy is hit, a same-team
 * or ENEMY_IGNORE tile breaks the hopper, and a square with no floor makes it fall. The
 * player-death pause handlers swap between air and ground scenes and shadows depending on the jump
 * phase.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Hopper : Monster {
	public bool landing;

	public Hopper(string id, int x, int y) :
			base(id, x, y, Race.NONE, Tile.Prop.NONE) {
		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.batScenes, "down");
		stealthDanger = true;
	}

	public override void BeginTurn() {
		switch (state) {
			case State.IDLE:
				Chase();
				// Chase leaves dir as NONE when no landing square qualifies, and the hopper then
				// stays idle this turn.
				if (dir != Tile.Dir.NONE) {
					gfx = new EaseGfx(gameObject, ToVector3(Tile.Dir.NONE), ToVector3(dir), new EaseGfx.Ease(Easing.Linear), MOVE_FRAMES, EaseGfx.Transit.POSITION);
					Tile.map.occupied.Remove(pos);
					oldPos = pos;
					// pos moves only one square here. The second step happens in the JUMPING case.
					pos.Step(dir, 1);
					Tile.map.airOccupied[pos] = this;
					// The landing square is reserved at takeoff so no other actor can claim it
					// during the jump.
					Tile.map.reserved[pos.Dir(dir, 1)] = this;
					shadowRender.sprite = Lib.inst.airShadow;
					state = State.JUMPING;
					anim.SetScene(Tile.DIR_TO_STRING[dir] + "Jump");
				}
				break;
			case State.JUMPING:
				// The airborne entry is cleared before pos moves again, because it is keyed by the
				// midpoint square.
				Tile.map.airOccupied.Remove(pos);
				gfx = new EaseGfx(gameObject, ToVector3(Tile.Dir.NONE), ToVector3(dir), new EaseGfx.Ease(Easing.Linear), MOVE_FRAMES, EaseGfx.Transit.POSITION);
				oldPos = pos;
				pos.Step(dir, 1);
				landing = true;
				shadowRender.sprite = Lib.inst.shadow;
				anim.SetScene(Tile.DIR_TO_STRING[dir] + "Land");
				// target is read from occupied at the new pos. EndTurn reads it again and hits
				// once more if an enemy is still there.
				Tile.map.occupied.TryGetValue(pos, out target);
				if (target != null && target.team != team && (target.prop & Tile.Prop.ENEMY_IGNORE) == 0) {
					target.Hit(this);
				}
				break;
		}
		// get floor to receive hit which powers me up
		Tile.map.tiles.TryGetValue(pos, out floor);
	}

	public override void EndTurn() {
		// shadow not getting created in constructor, so it's null
		if (shadowRender != null) {
			// The shadow is hidden when there is no floor or when the floor is a wall or has
			// NO_SHADOW.
			shadowHidden = floor == null || ((floor.prop & (Tile.Prop.WALL | Tile.Prop.NO_SHADOW)) != 0);
		}
		if (landing) {
			// This releases the reservation made at takeoff.
			Tile.map.reserved.Remove(pos);
			Tile.map.occupied.TryGetValue(pos, out target);
			if (target != null) {
				if (target.team != team && (target.prop & Tile.Prop.ENEMY_IGNORE) == 0) {
					target.Hit(this);
				} else {
					// Hit(target, true) destroys this hopper, since Hopper.Hit ignores its
					// arguments and always kills.
					solid = false;
					Hit(target, true);
				}
			} else {
				Tile hole = null;
				Tile.map.tiles.TryGetValue(pos, out hole);
				// A landing square with no floor tile counts as a fall: debris is created and the
				// hopper is killed.
				if (hole == null) {
					Tile.gc.CreateFallDebris(this);
					Kill(true);
				}
			}
			// Only a hopper still active after the checks above claims the occupied square and
			// resets to IDLE with dir NONE, ready for the next takeoff.
			if (active) {
				Tile.map.occupied[pos] = this;
				state = State.IDLE;
				dir = Tile.Dir.NONE;
				landing = false;
			}
		} else if (state == State.SPAWN) {
			// A spawning hopper becomes IDLE after its first turn, so it jumps on the turn after.
			state = State.IDLE;
		}
	}

	public override void PlayerDeathPauseBegin() {
		// When the jump targets the player, or the hopper is landing, the pause shows it in the
		// air. A hopper that is only taking off shows the plain direction scene.
		if (dir != Tile.Dir.NONE) {
			if (target == Tile.gc.player) {
				anim.SetScene(Tile.DIR_TO_STRING[dir] + "Air");
				shadowRender.sprite = Lib.inst.airShadow;
			} else {
				if (landing) {
					anim.SetScene(Tile.DIR_TO_STRING[dir] + "Air");
					shadowRender.sprite = Lib.inst.airShadow;
				} else {
					anim.SetScene(Tile.DIR_TO_STRING[dir]);
					shadowRender.sprite = Lib.inst.shadow;
				}
			}
		}
	}

	/// <summary>
	/// This restores the scene matching the jump phase. An IDLE hopper whose target is not the
	/// player is left as it is.
	/// </summary>
	public override void PlayerDeathPauseEnd() {
		if (dir != Tile.Dir.NONE) {
			if (target == Tile.gc.player) {
				anim.SetScene(Tile.DIR_TO_STRING[dir] + "Land");
				shadowRender.sprite = Lib.inst.shadow;
			} else {
				if (state != State.IDLE) {
					if (landing) {
						anim.SetScene(Tile.DIR_TO_STRING[dir] + "Land");
						shadowRender.sprite = Lib.inst.shadow;
					} else {
						anim.SetScene(Tile.DIR_TO_STRING[dir] + "Jump");
						shadowRender.sprite = Lib.inst.airShadow;
					}
				}
			}
		}
	}

	public override void SetDanger() {
		// Only the square one step along dir is marked. When dir is NONE this reduces to whatever
		// pos.Dir returns for NONE.
		Tile.map.dangerMap[pos.Dir(dir, 1)] = true;
	}

	public override void Chase() {
		int bestDist = System.Int32.MaxValue;
		Tile.Dir bestDir = Tile.Dir.NONE;
		// Candidates are landing squares two away that have a floor, appear in walkDist, are not
		// reserved, have no airborne hopper on the middle square, and hold no same-team tile.
		// Ranking uses straight DistTo the player, not walkDist.
		for (int i = 0; i < Tile.DIRS.Length; i++) {
			Tile landTile = null;
			Tile.Dir testDir = Tile.DIRS[(Tile.gc.turnCount + i) % Tile.DIRS.Length];
			Pos testPos = pos.Dir(testDir, 2);
			Tile.map.tiles.TryGetValue(testPos, out landTile);
			if (landTile != null && Tile.map.walkDist.ContainsKey(testPos) && !Tile.map.reserved.ContainsKey(testPos) && !Tile.map.airOccupied.ContainsKey(pos.Dir(testDir, 1)) &&
					(!Tile.map.occupied.ContainsKey(testPos) || Tile.map.occupied[testPos].team != team)) {
				int testDist = testPos.DistTo(Tile.gc.player.pos);
				if (testDist < bestDist || (testDist == bestDist && testDir == dir)) {
					bestDist = testDist;
					bestDir = testDir;
				}
			}
		}
		dir = bestDir;
	}

	/// <summary>
	/// Any hit kills the hopper, whatever the source or fatal flag.
	/// </summary>
	public override void Hit(Tile source, bool fatal = false) {
		CreateDebris(Lib.inst.batDebris, Lib.inst.batSetDebris);
		SoundManager.QueueDistSound("kill_spider", Tile.gc.player.pos.DistTo(pos));
		hitKill = true;
		Kill(true);
	}
}
