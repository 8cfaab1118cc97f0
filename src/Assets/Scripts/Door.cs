/*
 * A door blocks its cell when UP and frees it, dropping to floor depth, when DOWN. It toggles each
 * time its power input changes. A step trigger records whether something stands on the cell, and
 * while the cell is covered the door cannot move. CheckCovered later finishes a raise that a
 * covered cell held back.
 */
using System.Collections.Generic;

public class Door : Tile {
	public enum State { UP, DOWN }

	public State state;
	public bool powered;
	public bool covered;
	public bool raised;

	public Door(string id, int x, int y) : 
		base(id, x, y, "entity") {
		
		anim = map.AddAnim(renderer, depthSorter, Lib.inst.doorScenes, null);
		// idN 1 starts raised and idN 2 starts lowered. Here init picks the resting scene and
		// skips the slide sound.
		switch (idN) {
		case 1:
			SetState(State.UP, true);
			break;
		case 2:
			SetState(State.DOWN, true);
			break;
		}
		prop |= Prop.FIRE_PROOF | Prop.PLAYER_IGNORE;
		map.AddStepTrigger(pos, StepTrigger);
		map.coverable.Add(this);
	}

	public void StepTrigger(Tile t, bool entering) {
		covered = entering;
	}

	public override void CheckCovered() {
		if (state == State.UP && !covered && !raised) {
			Raise();
		}
	}

	public override void ApplyPower(bool power) {
		// Only a change in power toggles the door, so repeated ApplyPower calls with the same
		// value do nothing.
		if (power != powered) {
			switch (state) {
			case State.UP:
				SetState(State.DOWN);
				break;
			case State.DOWN:
				SetState(State.UP);
				break;
			}
			powered = power;
		}
	}

	static Dictionary<string, int> dh;

	void SetState(State s, bool init=false) {
		switch (s) {
		case State.UP:
			if (!covered && !raised) {
				Raise(init);
			}
			break;
		case State.DOWN:
			if (!covered) {
				if (map.occupied.ContainsKey(pos)) {
					map.occupied.Remove(pos);
				}
				anim.SetScene(init ? "down" : "toDown");
				if (!init) {
					SoundManager.QueueDistSound("door_slide_down", 
						gc.player.pos.DistTo(pos));
				}
				depthSorter.zPos = 2f;
				raised = false;
			}
			break;
		}
		// The state is recorded even when being covered blocked the change. For UP, this lets
		// CheckCovered raise the door once the cell is clear.
		state = s;
	}

	void Raise(bool init=false) {
		// A fireball holding a reservation on the cell is killed before the door takes the cell.
		// Other reserving tiles are left as they are.
		if (map.reserved.ContainsKey(pos)) {
			Tile blocker = map.reserved[pos];
			switch (blocker.id) {
			case "FireBall":
				blocker.Kill(true);
				break;
			}
		}
		map.occupied[pos] = this;
		anim.SetScene(init ? "up" : "toUp");
		if (!init) {
			SoundManager.QueueDistSound("door_slide_up", 
				gc.player.pos.DistTo(pos));
		}
		depthSorter.zPos = OBJ_Z;
		raised = true;
	}
}
