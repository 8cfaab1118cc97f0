/*
 * A monster that waits until an active player is within two squares. It then opens, and from the
 * next turn it chases, attacks a target from another team, or stands still. Its drop defaults to a
 * coin, which a hit may swap for a random item from Room.MERCH.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Mimic : Actor {
	public bool awake;

	public Mimic(string id, int x, int y) :
			base(id, x, y, true) {
		Tile.map.enemyActors.Add(this);
		Tile.map.playerTargets.Add(this);
		prop |= Tile.Prop.MONSTER | Tile.Prop.HEAVY;
		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.mimicScenes, "wait");
		spawned = "Coin";
	}

	public override void BeginTurn() {
		if (awake) {
			// A sliding mimic keeps its dir unless it can no longer walk that way.
			if (state != State.SLIDING || !CanWalk(dir)) {
				Chase();
			}
			SetTarget(dir);
			// attack is set to true when the square ahead can't be walked.
			SetMove(dir, !CanWalk(dir));
			if (target != null && target.team != team) {
				target.Hit(this);
				AttackAnim(target);
				state = State.ATTACK;
			} else if (pos == oldPos) {
				// NOPE marks a turn where the mimic ended where it started.
				state = State.NOPE;
			} else {
				state = State.WALK;
			}
			Tile.map.tiles.TryGetValue(pos, out floor);
		} else if (Tile.gc.player.active && Tile.gc.player.DistTo(this) <= 2) {
			anim.SetScene("open");
			SoundManager.QueueDistSound("check_mimic", Tile.gc.player.pos.DistTo(pos), "", 1.5f);
			// Waking only changes the scene. Movement starts on the next BeginTurn.
			awake = true;
		}
	}

	public override void Main() {
		base.Main();
		// player knockback
		if ((prop & Tile.Prop.PUSH) != 0 && target != null) {
			if (state == State.WALK || state == State.SLIDING) {
				(target as Actor).Main();
			}
		}
	}

	public override void EndTurn() {
		base.EndTurn();
		// player knockback
		if ((prop & Tile.Prop.PUSH) != 0 && target != null) {
			if (state == State.WALK || state == State.SLIDING) {
				(target as Actor).EndTurn();
			}
		}
		// SLIDING carries over between turns; every other state resets to IDLE.
		if (state != State.SLIDING) {
			state = State.IDLE;
		}
	}

	public override void SetDanger() {
		// A mimic that is still waiting marks no danger squares.
		if (awake) {
			base.SetDanger();
		}
	}

	// dies when hit by anything
	public override void Hit(Tile source, bool fatal = false) {
		// weaponDrop works as a chance from 0 to 1. A successful roll zeroes it, and the picked
		// name is cut at "Shop", e.g. "AxeShop" becomes "Axe".
		if (Rng.GetFloat(1f) < Room.weaponDrop) {
			Room.weaponDrop = 0f;
			spawned = Rng.Pick<string>(Room.MERCH);
			if (spawned.Contains("Shop")) {
				spawned = spawned.Remove(spawned.IndexOf("Shop"));
			}
		}
		SoundManager.QueueDistSound("wood-smash", Tile.gc.player.pos.DistTo(pos));
		CreateDebris(Lib.inst.mimicDebris, Lib.inst.mimicSetDebris);
		hitKill = true;
		Kill(true);
	}
}
