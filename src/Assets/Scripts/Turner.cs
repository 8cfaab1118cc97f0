/*
 * A monster that moves only along its facing. Each turn Chase picks the neighbour with the lowest
 * walkDist, and if that direction differs from facing, the turn is spent turning in place with a
 * transition scene. Variants chosen by id add pushing, gold, or one or two layers of armour. These
 * change the scene suffix and what Hit does. When pushing, it also drives the target's Main and
 * EndTurn so both move together.
 */
using UnityEngine;
using System;

public class Turner : Monster {
	
	public int armour = 0;
	public Tile.Dir facing;
	public string suffix;
	
	public Turner(string id, int x, int y, Tile.Dir dir) : base(id, x, y, Race.NONE, Prop.NONE) {
		
		this.dir = facing = dir;
		
		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.pigScenes);
		
		switch (this.id) {
			
			case "TurnerGold":
				prop = prop | Prop.FIRE_PROOF | Prop.PUSH | Prop.GOLD;
				suffix = "Gold";
				spawned = "Coin";
				break;
			
			case "TurnerPush":
				prop = prop | Prop.FIRE_PROOF | Prop.PUSH;
				suffix = "Push";
				break;
				
			case "TurnerTough":
				armour = 1;
				suffix = "Tough";
				break;
			
			case "TurnerTougher":
				armour = 2;
				suffix = "Tougher";
				break;
				
			default:
				suffix = String.Empty;
				break;
				
		}
		
		SetSpriteDir(dir, dir);
		
	}
	
	public override void BeginTurn() {
		
		// A slide continues only while the way ahead stays walkable; otherwise a new direction is
		// chosen.
		bool sliding = state == State.SLIDING && CanWalk(dir);
		
		if (!sliding) {
			state = State.IDLE;
			Chase();
		}
		
		if (dir == facing) {
			
			SetTarget(dir);
			SetMove(dir, !CanWalk(dir));
			
			// A pushing variant walks into an enemy instead of hitting it, and Main and EndTurn
			// then update the target as well.
			if (target != null && target.team != team) {
			
				if ((prop & Prop.PUSH) != 0)
					state = State.WALK;
				
				else {
					target.Hit(this, false);
					AttackAnim(target);
					state = State.ATTACK;
				}
				
			}
			
			else if (pos == oldPos)
				state = State.NOPE;
			
			else
				state = State.WALK;
			
		}
		
		else {
			state = State.TURN;
			
			// If Chase found no usable neighbour, dir is NONE, and the Turner stays in TURN with
			// its facing unchanged.
			if (dir != Tile.Dir.NONE) {
				SetSpriteDir(facing, dir);
				facing = dir;
			}
			
		}
		
		Tile.map.tiles.TryGetValue(pos, out floor);
		
	}
	
	public override void Main() {
		
		base.Main();
		
		if ((prop & Prop.PUSH) != 0 && target != null && (state == State.WALK || state == State.SLIDING))
			((Actor)target).Main();
		
	}
	
	public override void EndTurn() {
		
		base.EndTurn();
		
		if ((prop & Prop.PUSH) != 0 && target != null && (state == State.WALK || state == State.SLIDING))
			((Actor)target).EndTurn();
		
		if (state != State.SLIDING)
			state = State.IDLE;
		
	}

	public override void SetDanger() {
		Tile.map.dangerMap[pos.Dir(facing)] = true;
	}
	
	public override void SetSpriteDir(Tile.Dir oldDir = Tile.Dir.NONE, Tile.Dir newDir = Tile.Dir.NONE) {
		if (oldDir == Tile.Dir.NONE || newDir == Tile.Dir.NONE || oldDir == newDir)
			anim.SetScene(Tile.DIR_TO_STRING[dir] + suffix);
		else
			anim.SetScene(Tile.DIR_TO_STRING[oldDir] + "to" + Tile.DIR_TO_STRING[newDir] + suffix);
	}
	
	public override void Hit(Tile source, bool fatal) {
		
		// Fatal hits ignore armour. Each non-fatal hit removes one layer: Tougher (2) becomes
		// Tough with tougher debris, Tough (1) becomes plain with tough debris, and the Turner
		// survives.
		if (armour > 0 && !fatal) {
			
			armour--;
			
			switch (armour) {
				
				case 0:
					suffix = String.Empty;
					CreateDebris(Lib.inst.pigToughDebris);
					break;
					
				case 1:
					suffix = "Tough";
					CreateDebris(Lib.inst.pigTougherDebris);
					break;
			}
			
			// Resetting dir to facing makes SetSpriteDir show the plain facing scene with the new
			// suffix.
			dir = facing;
			SetSpriteDir();
			SoundManager.QueueDistSound("armour_remove", Tile.gc.player.pos.DistTo(pos));
			
		}
		
		else {
			
			if ((prop & Prop.GOLD) != 0) {
				CreateDebris(Lib.inst.goldDebris);
				SoundManager.QueueDistSound("kill_statue_gold", Tile.gc.player.pos.DistTo(pos));
			}
			
			else if ((prop & Prop.PUSH) != 0) {
				CreateDebris(Lib.inst.stoneDebris);
				SoundManager.QueueDistSound("kill_statue", Tile.gc.player.pos.DistTo(pos));
			}
			
			else {
				CreateDebris(Lib.inst.pigDebris, Lib.inst.pigSetDebris);
				SoundManager.QueueDistSound("kill_pig_" + Rng.GetInt1(2), Tile.gc.player.pos.DistTo(pos));
			}
			
			base.Hit(source, fatal);
		}
		
	}

	public override void Chase() {
		
		int shortestDist = Int32.MaxValue;
		
		// Reversing is not allowed, so the direction opposite to facing is rejected below.
		Tile.Dir badDir = Tile.FLIP_DIR[facing];
		Tile.Dir chosenDir = Tile.Dir.NONE;
		
		for (int i = 0; i < Tile.DIRS.Length; i++) {
			
			Tile t = null;
			// The scan's starting direction rotates with turnCount, so equal distances are settled
			// differently each turn, except that keeping the current dir wins a tie.
			Tile.Dir cd = Tile.DIRS[(Tile.gc.turnCount + i) % Tile.DIRS.Length];
			Pos p = pos.Dir(cd);
			
			Tile.map.tiles.TryGetValue(p, out t);
			
			// A candidate tile must exist, have a walk distance, be unreserved, and not be
			// occupied by a teammate.
			if (t != null && Tile.map.walkDist.ContainsKey(p) && !Tile.map.reserved.ContainsKey(p)
					&& (!Tile.map.occupied.ContainsKey(p) || Tile.map.occupied[p].team != team)) {
				
				int d = Tile.map.walkDist[p];
				
				if (d < shortestDist || (d == shortestDist && dir == cd)) {
					shortestDist = d;
					chosenDir = cd;
				}
			}
			
		}
		
		// A backward choice is replaced by the direction 3 or 1 places further along DIRS
		// (wrapping), picked by whether turnCount is odd.
		if (chosenDir == badDir) {
			if ((Tile.gc.turnCount & 1) == 1)
				chosenDir = Tile.DIRS[(Tile.DIR_TO_INT[chosenDir] + 3) % Tile.DIRS.Length];
			else
				chosenDir = Tile.DIRS[(Tile.DIR_TO_INT[chosenDir] + 1) % Tile.DIRS.Length];
		}
		
		dir = chosenDir;
		
	}
	
	public override string IdString() {
		// Appends the 1-based direction index to the base id.
		return base.IdString() + (Tile.DIR_TO_INT[dir] + 1);
	}
	
}
