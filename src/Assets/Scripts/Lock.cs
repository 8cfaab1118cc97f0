/*
 * A tile that blocks its square until a key follower steps next to it. The constructor occupies
 * the square, marks its floor WALL for shadows, and puts StepTrigger on each neighbor that has a
 * floor. A KEY or KEY_WOOD follower entering one of those squares runs Open and is destroyed by a
 * fatal hit. Open undoes each of those setup steps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Lock : Tile {
	public enum State { UP, DOWN }
	public State state;
	public bool powered;
	public bool covered;

	public Lock(string id, int x, int y) :
			base(id, x, y, "entity") {
		prop |= Tile.Prop.FIRE_PROOF | Tile.Prop.PLAYER_IGNORE;

		map.occupied[pos] = this;
		for (int i = 0; i < DIRS.Length; i++) {
			Pos p = pos.Dir(DIRS[i], 1);
			if (map.tiles.ContainsKey(p)) {
				// Open removes triggers under the same floor check, so the add and remove calls
				// match.
				map.AddStepTrigger(p, StepTrigger);
			}
		}

		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.lockScenes, "up");
		Tile tile = null;
		map.tiles.TryGetValue(pos, out tile);
		// mark the floor as wall while locked so I get a proper shadow
		if (tile != null) {
			tile.prop |= Prop.WALL;
		}
	}

	public void StepTrigger(Tile t, bool entering) {
		Follower follower = t as Follower;
		if (entering && follower != null) {
			if (follower.type == Follower.Type.KEY || follower.type == Follower.Type.KEY_WOOD) {
				Open();
				follower.Hit(this, true);
			}
		}
	}

	private void Open() {
		map.occupied.Remove(pos);
		anim.SetScene("open");
		SoundManager.QueueDistSound("door_unlock", Tile.gc.player.pos.DistTo(pos));
		depthSorter.zPos = 2f;

		state = State.DOWN;
		// clear the wall mark once the lock is open
		Tile tile = null;
		map.tiles.TryGetValue(pos, out tile);
		if (tile != null) {
			tile.prop &= ~Prop.WALL;
		}
		for (int i = 0; i < DIRS.Length; i++) {
			Pos p = pos.Dir(DIRS[i], 1);
			if (map.tiles.ContainsKey(p)) {
				map.RemoveStepTrigger(p, StepTrigger);
			}
		}
		CheckWallShadows();
	}
}
