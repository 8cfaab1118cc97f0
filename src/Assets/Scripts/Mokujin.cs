/*
 * A walking monster that a hit puts to sleep unless the hit is fatal or comes from a FIRE source.
 * Sleep lasts SLEEP turns, counted down in BeginTurn. While asleep it marks no danger and carries
 * PLAYER_IGNORE and PUSH; waking clears both. A fatal hit smashes it, and a FIRE source burns it.
 */
using UnityEngine;
using System.Xml.Serialization;

public class Mokujin : Actor {
	public int asleep;

	public Mokujin(string id, int x, int y) :
			base(id, x, y, true) {
		Tile.map.enemyActors.Add(this);
		Tile.map.playerTargets.Add(this);
		prop |= Tile.Prop.MONSTER | Tile.Prop.HEAVY;
		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.mokujinScenes, "idle");
	}

	public const int SLEEP = 4;

	public override void BeginTurn() {
		// When awake it chases, attacks, or walks exactly as Mimic does.
		if (asleep <= 0) {
			if (state != State.SLIDING || !CanWalk(dir)) {
				Chase();
			}
			SetTarget(dir);
			SetMove(dir, !CanWalk(dir));
			if (target != null && target.team != team) {
				target.Hit(this);
				AttackAnim(target);
				state = State.ATTACK;
			} else if (pos == oldPos) {
				state = State.NOPE;
			} else {
				state = State.WALK;
			}
			Tile.map.tiles.TryGetValue(pos, out floor);
		} else {
			// Trace: a hit sets asleep to 4. The following turns count it down to 3, 2, 1 (the
			// "ready" scene) and 0 (the "wake" scene), and the mokujin acts again on the turn
			// after that.
			asleep--;
			if (asleep == 1) {
				anim.SetScene("ready");
			} else if (asleep <= 0) {
				anim.SetScene("wake");
				SoundManager.QueueDistSound("check_mimic", Tile.gc.player.pos.DistTo(pos), "", 1.5f);
				prop &= ~(Tile.Prop.PLAYER_IGNORE | Tile.Prop.PUSH);
			}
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
		if (state != State.SLIDING) {
			state = State.IDLE;
		}
	}

	public override void SetDanger() {
		if (asleep <= 0) {
			base.SetDanger();
		}
	}

	public override void Hit(Tile source, bool fatal = false) {
		// Leaf debris is made on every hit, including the ones that only put it to sleep.
		Tile.gc.CreateLeafDebris(ToMapVector3(Tile.Dir.NONE), Lib.inst.leaves, 8f, 4);
		if (fatal) {
			CreateDebris(Lib.inst.mokujinDebris);
			SoundManager.QueueDistSound("wood-smash", Tile.gc.player.pos.DistTo(pos));
			hitKill = true;
			Kill(true);
		} else if ((source.prop & Tile.Prop.FIRE) != 0 || fatal) {
			Tile.map.TempAnim(ToVector3(Tile.Dir.NONE), "mokujinDeath", Lib.inst.mokujinScenes, "death", 0, true, FX_Z, "tile");
			SoundManager.QueueDistSound("mokujin-burn", Tile.gc.player.pos.DistTo(pos));
			hitKill = true;
			Kill(true);
		} else {
			anim.SetScene("sleep");
			// A hit while it is already asleep restarts the count at SLEEP.
			asleep = SLEEP;
			prop |= Tile.Prop.PLAYER_IGNORE | Tile.Prop.PUSH;
		}
	}
}
