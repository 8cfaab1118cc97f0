/*
 * A stationary shooter that turns its own tile into a wall. RoomInit casts a ray in each
 * direction, aims along the longest clear run, and sets its firing period from that length. Each
 * BeginTurn counts down, showing a ready scene one turn before firing. It then spawns a FireBall
 * and gives it a turn immediately.
 */
using UnityEngine;
using System.Collections.Generic;

public class Turret : Actor {
	
	public int count, delay;
	
	public Turret(string id, int x, int y, Tile.Dir dir) : base(id, x, y, true) {
		
		Tile.map.enemyActors.Add(this);
		
		Tile t = null;
		
		Tile.map.tiles.TryGetValue(pos, out t);
		
		if (t != null) {
			t.prop = t.prop | Prop.WALL;
			t.prop = t.prop & ~Prop.FIRE_PROOF;
		}
		
		prop = prop | Prop.PLAYER_IGNORE;
		SetDir(dir);
		
		stealthDanger = true;
	}
	
	private void SetDir(Tile.Dir d) {
		
		if (d == Tile.Dir.NONE)
			return;
		
		dir = d;
		
		if (anim == null)
			anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.turretScenes);
		
		anim.SetScene(Tile.DIR_TO_STRING[dir] + "Ready");
		
	}
	
	public override void RoomInit(Dictionary<Pos, string> plan) {
		
		int dist = 0;
		Tile.Dir longestDir = Tile.Dir.NONE;
		
		for (int i = 0; i < Tile.DIRS.Length; i++) {
			
			Tile.Dir d = Tile.DIRS[i];
			Pos p = pos;
			
			int dc = 0;			
			Tile t = null;
			
			do {
				p.Step(d);
				dc++;
				Tile.map.tiles.TryGetValue(p, out t);
				
				// Rays give up after 31 steps so an open edge cannot loop forever.
				if (dc > 30)
					break;
			} while (t == null || (t.prop & Prop.WALL) == 0);
			
			if (dc > dist) {
				dist = dc;
				longestDir = d;
			}
			
		}
		
		SetDir(longestDir);
		// The period is the distance minus one, but at least 4; a wall 9 steps away gives 8 turns
		// between shots.
		SetDelay(Mathf.Max(dist - 1, 4));
		
	}
	
	public void SetDelay(int value) {
		delay = value;
		// With count at 1, the first BeginTurn drops it to 0 and fires at once.
		count = 1;
	}
	
	public override void BeginTurn() {
		
		count--;
		
		if (count == 1)
			anim.SetScene(Tile.DIR_TO_STRING[dir] + "Ready");
		
		else if (count == 0) {
						
			FireBall f = Tile.CreateTile("FireBall" + (Tile.DIR_TO_INT[dir] + 1), pos.x, pos.y, "entity") as FireBall;
			f.BeginTurn();
			
			count = delay;
			
			anim.SetScene(Tile.DIR_TO_STRING[dir]);
			
			SoundManager.QueueDistSound("turret_fire", Tile.gc.player.pos.DistTo(pos));
		}
		
	}
	
	public override void EndTurn() {
		base.EndTurn();
		state = State.IDLE;
	}

	public override void SetDanger() {
		// Danger is marked only while count is 1, the turn before a shot.
		if (count == 1)
			Tile.map.dangerMap[pos.Dir(dir)] = true;
	}
}
