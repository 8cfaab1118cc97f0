/*
 * A monster that moves one square per turn in eight directions, steering by the map's walkDist
 * values rather than straight distance. BeginTurn runs Chase to set kDir, then SetTarget to read
 * what sits on that square. It hits any other-team target there with a fatal hit and then jumps
 * onto the square without easing. The square it leaves fires its step triggers. Every hit kills
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class King : Actor {
	/// <summary>
	/// The diagonals are ORs of the cardinals, e.g. NE = N|E = 1|2 = 3 and NW = N|W = 1|8 = 9.
	/// </summary>
	[System.Flags]
	public enum KDir : int { NONE=0, NE=3, SE=6, SW=12, NW=9, N=1, E=2, S=4, W=8 };
	public KDir kDir;

	public King(string id, int x, int y) :
			base(id, x, y, true) {
		Tile.map.enemyActors.Add(this);
		Tile.map.playerTargets.Add(this);
		prop |= Tile.Prop.MONSTER | Tile.Prop.HEAVY;
		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.kingScenes, "idle");
	}

	/// <summary>
	/// The order is clockwise from N. Chase starts at an index rotated by turnCount.
	/// </summary>
	public static KDir[] KDIRS = { KDir.N, KDir.NE, KDir.E, KDir.SE, KDir.S, KDir.SW, KDir.W, KDir.NW };

	/// <summary>
	/// d is ignored; the square is taken from kDir. Tiles with ENEMY_IGNORE or PUSH are not
	/// targets. Returns true when no target remains.
	/// </summary>
	public override bool SetTarget(Tile.Dir d) {
		Pos p = pos.KDir(kDir, 1);
		Tile.map.occupied.TryGetValue(p, out target);
		if (target != null && (target.prop & (Tile.Prop.ENEMY_IGNORE | Tile.Prop.PUSH)) != 0) {
			target = null;
		}
		return target == null;
	}

	public override void BeginTurn() {
		Chase();
		SetTarget(dir);

		// The king moves onto the square whether or not it hit something there.
		if (kDir != KDir.NONE) {
			if (target != null && target.team != team) {
				target.Hit(this, true);
			}
			state = State.BLINK;

			if (spawnGfx != null) {
				if (spawnGfx.active) spawnGfx.Release();
				spawnGfx = null;
			}
			oldPos = pos;
			yPos = transform.localPosition.y;
			Tile.map.TempAnim(ToVector3(Tile.Dir.NONE), "kingEcho", Lib.inst.kingScenes, "out", 0, true, DUST_Z, "tile");
			// The occupied entry is removed before KStep and re-added at the new pos, and only
			// while solid.
			if (solid) Tile.map.occupied.Remove(pos);
			// player can still get hit by rat king passing over
			if ((prop & Tile.Prop.HEAVY) != 0 && Tile.map.stepTriggers.ContainsKey(pos)) {
				// Triggers are fired with entering=false for the square being left.
				Tile.map.stepTriggers[pos].ForEach(c => { c(this, false); });
			}
			pos.KStep(kDir, 1);
			if (solid) Tile.map.occupied[pos] = this;
			// The position snaps to the new tile, and the shadow follows. The "in" scene plays on
			// arrival.
			transform.localPosition = ToVector3(Tile.Dir.NONE);
			if (shadowRender != null) {
				shadowRender.transform.localPosition = transform.localPosition;
			}
			anim.SetScene("in");
		}
		// get floor to receive hit which powers me up
		Tile.map.tiles.TryGetValue(pos, out floor);
	}

	public override void EndTurn() {
		base.EndTurn();
		state = State.IDLE;
	}

	public override void PlayerDeathPauseBegin() {
		if (target == Tile.gc.player) {
			// When the player is the target, the "in" scene waits for DEATH_PAUSE before playing.
			anim.DelayScene(GameController.DEATH_PAUSE, "in");
		}
	}

	public override void SetDanger() {
		for (int i = 0; i < KDIRS.Length; i++) {
			Pos p = pos.KDir(KDIRS[i], 1);
			// All eight neighbors are marked as danger, except squares whose floor has STEALTH.
			if (Tile.map.tiles.ContainsKey(p) && (Tile.map.tiles[p].prop & Tile.Prop.STEALTH) != 0) {
				continue;
			}
			Tile.map.dangerMap[p] = true;
		}
	}

	public override void Hit(Tile source, bool fatal) {
		CreateDebris(Lib.inst.kingDebris, Lib.inst.kingSetDebris);
		SoundManager.QueueDistSound("kill_king", Tile.gc.player.pos.DistTo(pos));
		hitKill = true;
		Kill(true);
	}

	public override void Chase() {
		// find the kDir that will move me towards the player, favoring the current kDir
		int bestDist = System.Int32.MaxValue;
		KDir bestKDir = King.KDir.NONE;
		for (int i = 0; i < KDIRS.Length; i++) {
			Tile testTile = null;
			KDir testKDir = KDIRS[(Tile.gc.turnCount + i) % KDIRS.Length];
			Pos testPos = pos.KDir(testKDir, 1);
			Tile.map.tiles.TryGetValue(testPos, out testTile);
			if (testTile != null && Tile.map.walkDist.ContainsKey(testPos) && !Tile.map.reserved.ContainsKey(testPos) &&
					(!Tile.map.occupied.ContainsKey(testPos) || Tile.map.occupied[testPos].team != team)) {
				// walkDist supplies the distance, so squares absent from it are never candidates
				// and the king follows walkable paths.
				int testDist = Tile.map.walkDist[testPos];
				// On ties the current kDir is kept; otherwise the first in rotation order wins.
				// With no candidate, kDir becomes NONE and the king stays.
				if (testDist < bestDist || (testDist == bestDist && kDir == testKDir)) {
					bestDist = testDist;
					bestKDir = testKDir;
				}
			}
		}
		this.kDir = bestKDir;
	}
}
