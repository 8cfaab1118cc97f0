/// <summary>
/// A flame stays in place and cycles its phase 0, 1, 2 on each BeginTurn, starting from idN - 1. On
/// phase 2 it plays its sound and burns an occupant that is on another team and is not fire-proof.
/// On phase 1 it marks its cell as dangerous, a turn early. During the enemy turn, CheckCovered
/// also burns a same-team occupant in phase 2.
/// </summary>
public class Flame : Actor {
	public int phase;

	public Flame(string id, int x, int y) : 
		base(id, x, y, false) {
		map.enemyActors.Add(this);
		phase = idN - 1;
		prop |= Prop.FIRE;
		anim = map.AddAnim(
			renderer, depthSorter, Lib.inst.flameScenes, "" + phase);
		map.coverable.Add(this);
		stealthDanger = true;
	}

	public override void BeginTurn() {
		phase++;
		if (phase >= 3) {
			phase = 0;
		}
		anim.SetScene("" + phase);
		map.occupied.TryGetValue(pos, out target);
		if (phase == 2) {
			SoundManager.QueueDistSound("flame", gc.player.pos.DistTo(pos));
			if (target != null && 
				target.team != team && 
				(target.prop & Prop.FIRE_PROOF) == 0) {
				target.Hit(this);
			}
		}
	}

	public override void EndTurn() {
		state = State.IDLE;
	}

	public override void CheckCovered() {
		map.occupied.TryGetValue(pos, out target);
		if (target != null && 
			target.team == team && 
			(target.prop & Prop.FIRE_PROOF) == 0 && 
			phase == 2 && 
			gc.state == GameController.State.ENEMY_TURN) {
			target.Hit(this);
		}
	}

	public override void SetDanger() {
		if (phase == 1) {
			map.dangerMap[pos] = true;
		}
	}
}
