/*
 * A breakable gate sits on a room's border. Building it claims the cell, faces it outward from the
 * edge it lies on, and flanks the passage. SetAdvanced turns it gold and adds an arrow and the
 * next room number. When the player hits it, it shakes the camera and spawns debris. It then
 * clears the floor's wall flag, may advance the room count, has Room.Create build the room beyond,
 * and removes itself.
 */
using UnityEngine;

public class Gate : Tile {
	public Room room;
	public bool open;
	public bool advance;
	public Anim arrow;
	public ScoreGfx score;

	public Gate(int x, int y, Room room) : 
		base("Gate", x, y, "entity") {
		map.occupied[pos] = this;
		this.room = room;
		roomId = room.id;
		prop |= Prop.GATE;
		// The edges are checked top, left, right, bottom, so a corner takes the first match. For
		// example, the top-left corner faces UP.
		if (pos.y == room.y) {
			dir = Dir.UP;
		} else if (pos.x == room.x) {
			dir = Dir.LEFT;
		} else if (pos.x == room.x + room.width - 1) {
			dir = Dir.RIGHT;
		} else if (pos.y == room.y + room.height - 1) {
			dir = Dir.DOWN;
		}
		if ((dir & (Dir.UP | Dir.DOWN)) != 0) {
			renderer.sprite = Lib.inst.gateFace;
		} else if ((dir & (Dir.RIGHT | Dir.LEFT)) != 0) {
			renderer.sprite = Lib.inst.gateSide;
		}
		FlankPassage(pos, dir, Lib.inst.procBorder[1]);
	}

	public override void Hit(Tile source, bool fatal = false) {
		if (!(source is Player)) {
			return;
		}
		gc.camControl.ShakeDir(source.dir);
		if (advance) {
			CreateDebris(Lib.inst.goldGateDebris, Lib.inst.goldGateSetDebris);
            SoundManager.QueueDistSound("door_smash_gold", 
                gc.player.pos.DistTo(pos));
		} else {
			CreateDebris(Lib.inst.gateDebris, Lib.inst.gateSetDebris);
            SoundManager.QueueDistSound("door_smash", 
                gc.player.pos.DistTo(pos));
		}
		Tile floor = null;
		map.tiles.TryGetValue(pos, out floor);
		if (floor != null) {
			// The floor cell under the gate loses WALL, so movement and later wall checks pass
			// through it.
			floor.prop &= ~Prop.WALL;
		}
		map.occupied.Remove(pos);
		open = true;
		if (advance) {
			Room.IncrementRoom();
		}
		Room.Create(source.pos, pos, map.tiles, dir, room);
		hitKill = true;
		Kill(true);
	}

	public void SetAdvanced() {
		anim = map.AddAnim(renderer, depthSorter, 
			Lib.inst.goldGateScenes, DIR_TO_STRING[dir]);
		advance = true;
		SpriteRenderer arrowRend = gc.CreateSpriteObj(
			Lib.inst.arrowUp[0], ToVector3(FLIP_DIR[dir]), "tile", "gateArrow");
		DepthSorter.last.zPos = ARROW_Z;
		arrow = map.AddAnim(arrowRend, DepthSorter.last, Lib.inst.arrowScenes, 
			DIR_TO_STRING[dir]);
		Vector3 scorePos = ToVector3();
		// For example, roomCount 9 gives number 10, which has two digits, so a side label moves 16
		// + 6 = 22 pixels outward.
		int num = Room.roomCount + 1;
		int digits = (num + "").Length;
		switch (dir) {
		case Dir.UP:
			scorePos.y += 32;
			break;
		case Dir.RIGHT:
			scorePos.x += 16 + 6 * (digits - 1);
			break;
		case Dir.DOWN:
			scorePos.y -= 16;
			break;
		case Dir.LEFT:
			scorePos.x -= 16 + 6 * (digits - 1);
			break;
		}
		score = new ScoreGfx(
			scorePos, Lib.inst.roomDigits, num, 3, 1, 1);
		gc.gfxs.Add(score);
	}

	public override void Kill(bool pool) {
		// The cell is freed here only when Hit has not already freed it.
		if (!open) {
			map.occupied.Remove(pos);
		}
		if (arrow != null) {
			gc.DestroySpriteObj(arrow.renderer, arrow.depthSorter, pool);
			arrow.active = false;
		}
		if (score != null) {
			score.fade = true;
			score = null;	
		}
		base.Kill(pool);
	}

	public static Gate Create(Tile t, Room room, bool spawn) {
		Pos p = t.pos;
		// The given tile becomes walkable floor before the gate is placed on it. When spawn is
		// set, the gate's spawn effect is added to Room.fadeIns.
		t.prop |= Prop.WALKABLE;
		t.depthSorter.zPos = 0f;
		t.renderer.sprite = Lib.inst.procFloor[0];
		Gate g = new Gate(p.x, p.y, room);
		if (spawn) {
			Room.fadeIns.Add(g.SetSpawn());
		}
		return g;
	}
}
