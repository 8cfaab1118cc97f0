/*
 * A walking monster base class for the SKULL and SLIME races and for pushable variants. Each turn
 * it chases, then attacks or walks. A pushable variant walks into a target instead of hitting it,
 * and Main and EndTurn run the pushed actor alongside this one. Slimes act only every other turn,
 * using idN to alternate between the attack pose and moving.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Monster : Actor {
	public enum Race { NONE, SKULL, SLIME }
	public Race race;

	public Monster(string id, int x, int y, Race race = Race.NONE, Tile.Prop addProp = Tile.Prop.NONE) :
			base(id, x, y, true) {
		this.race = race;
		Tile.map.enemyActors.Add(this);
		Tile.map.playerTargets.Add(this);
		prop |= Tile.Prop.MONSTER | Tile.Prop.HEAVY;
		// Only exact PUSH or GOLD values are matched. With race NONE the switch sets no animation,
		// so a subclass such as Hopper assigns its own.
		if (addProp == Tile.Prop.PUSH) {
			prop |= Tile.Prop.FIRE_PROOF | Tile.Prop.PUSH;
		} else if (addProp == Tile.Prop.GOLD) {
			prop |= Tile.Prop.FIRE_PROOF | Tile.Prop.PUSH | Tile.Prop.GOLD;
			spawned = "Coin";
		} else {
			switch (race) {
				case Race.SKULL:
					anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.skeletonScenes, "idle");
					break;
				case Race.SLIME:
					anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.slimeScenes, null);
					// idN of 1 makes the slime start in the attack pose, so it moves on its first
					// turn.
					if (idN == 1) {
						anim.SetScene("attack");
					} else {
						anim.SetScene("idle");
					}
					break;
			}
		}
	}

	public override void BeginTurn() {
		if (race == Race.SLIME) {
			// Slime trace: with idN 0 it shows the attack scene, sets idN to 1 and skips this
			// turn. The next turn idN is 1, so it shows idle, sets idN to 0 and moves.
			if (idN == 1) {
				anim.SetScene("idle");
				idN = 0;
			} else {
				anim.SetScene("attack");
				idN = 1;
				return;
			}
		}
		if (state != State.SLIDING || !CanWalk(dir)) {
			Chase();
		}
		SetTarget(dir);
		SetMove(dir, !CanWalk(dir));
		if (target != null && target.team != team) {
			// Pushers never call Hit. They walk into the target and move it through Main and
			// EndTurn.
			if ((prop & Tile.Prop.PUSH) != 0) {
				state = State.WALK;
			} else {
				target.Hit(this);
				AttackAnim(target);
				state = State.ATTACK;
			}
		} else if (pos == oldPos) {
			state = State.NOPE;
		} else {
			state = State.WALK;
		}
		Tile.map.tiles.TryGetValue(pos, out floor);
	}

	public override void Main() {
		base.Main();
		// player knockback
		if ((prop & Tile.Prop.PUSH) != 0 && target != null) {
			// The pushed actor is stepped only while this monster walks or slides.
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
		if (state != State.SLIDING) {
			state = State.IDLE;
		}
	}

	public override void SetDanger() {
		// A slime marks danger only when idN is 1, which is the turn it will move.
		if (race != Race.SLIME || idN == 1) {
			base.SetDanger();
		}
	}

	public override void Hit(Tile source, bool fatal = false) {
		if ((prop & Tile.Prop.GOLD) != 0) {
			CreateDebris(Lib.inst.goldDebris);
			SoundManager.QueueDistSound("kill_statue_gold", Tile.gc.player.pos.DistTo(pos));
		} else if ((prop & Tile.Prop.PUSH) != 0) {
			CreateDebris(Lib.inst.stoneDebris);
			SoundManager.QueueDistSound("kill_statue", Tile.gc.player.pos.DistTo(pos));
		} else {
			switch (race) {
				case Race.SKULL:
					SoundManager.QueueDistSound("kill_skull", Tile.gc.player.pos.DistTo(pos));
					CreateDebris(Lib.inst.skeletonDebris);
					break;
				case Race.SLIME:
					SoundManager.QueueDistSound("kill_blob_" + Rng.GetInt1(3), Tile.gc.player.pos.DistTo(pos));
					CreateDebris(Lib.inst.slimeDebris);
					break;
			}
		}
		// Every branch ends in a kill, whatever the source or fatal flag.
		hitKill = true;
		Kill(true);
	}
}
