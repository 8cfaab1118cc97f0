/*
 * A monster that steps one square per turn toward the player and carries a second "hide" sprite
 * that follows its position. The two sprites cross-fade when the ghost's square is hidden on the
 * map. BeginTurn runs Chase to pick dir and then does one of three things: it attacks a target
 * from another team, walks into the next square while moving its entry in the reserved map, or
 * idles when that square is already reserved. EndTurn records whether the square is hidden, and
 * Main fades the sprites only while the current square disagrees with that record.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class Ghost : Actor {
	public SpriteRenderer hideRender;
	public DepthSorter hideDepthSorter;
	public Anim hideAnim;
	private Transform hideTransform;
	private bool hidden;

	public Ghost(string id, int x, int y) :
			base(id, x, y, false) {
		// The ghost keeps an entry for itself in the reserved map. BeginTurn moves that entry
		// along with the ghost, and Kill removes it.
		Tile.map.reserved[pos] = this;
		Tile.map.enemyActors.Add(this);
		Tile.map.playerTargets.Add(this);
		prop |= Tile.Prop.MONSTER | Tile.Prop.SURVIVE_ROOM;

		hideRender = Tile.gc.CreateSpriteObj(Lib.inst.ghostHide[0], Tile.Vector3AtTile(pos), "tile", "hide");
		hideRender.color = FADE_OUT[1];
		hideTransform = hideRender.transform;
		// DepthSorter.last is read right after CreateSpriteObj, so the hide sprite's sorter must
		// be the most recent one created.
		hideDepthSorter = DepthSorter.last;
		hideDepthSorter.zPos = FX_Z;

		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.ghostScenes, "idle");
		hideAnim = Tile.map.AddAnim(hideRender, hideDepthSorter, Lib.inst.ghostScenes, "hide");
	}

	public override void BeginTurn() {
		Chase();
		SetTarget(dir);

		Tile reserved = null;
		Tile.map.reserved.TryGetValue(pos.Dir(dir, 1), out reserved);

		// see if ghost can move
		if (reserved == null) {
			// move
			bool attack = target != null && target.team != team;
			if (!attack) {
				// On a walk, the entry at the old square is dropped before SetMove changes pos and
				// is re-added at the new pos below. On an attack the entry is left where it is.
				Tile.map.reserved.Remove(pos);
			}
			SetMove(dir, attack);
			// if target is valid attack it
			if (attack) {
				target.Hit(this);
				AttackAnim(target);
				state = State.ATTACK;
			// otherwise move into the reserved spot
			} else {
				state = State.WALK;
				Tile.map.reserved[pos] = this;
			}
		} else {
			// idle
			state = State.IDLE;
		}
		// get floor to receive hit which powers me up
		Tile.map.tiles.TryGetValue(pos, out floor);
	}

	public override void Main() {
		base.Main();
		hideTransform.localPosition = transform.localPosition;
		// moveCount picks the fade step from FADE_IN/FADE_OUT. The fade runs only while
		// Hidden(pos) differs from the hidden flag stored at the last EndTurn, so a ghost that
		// stays hidden or stays visible keeps its colors.
		if (Tile.map.Hidden(pos)) {
			if (!hidden) {
				hideRender.color = FADE_IN[Tile.gc.moveCount];
				renderer.color = FADE_OUT[Tile.gc.moveCount];
			}
		} else {
			if (hidden) {
				hideRender.color = FADE_OUT[Tile.gc.moveCount];
				renderer.color = FADE_IN[Tile.gc.moveCount];
			}
		}
	}

	public override void EndTurn() {
		base.EndTurn();
		state = State.IDLE;
		// hidden is refreshed only here, so during a move Main compares the new square against the
		// state from the end of the previous turn.
		hidden = Tile.map.Hidden(pos);
		if (hidden == true) {
			shadowHidden = true;
		}
	}

	public override void Chase() {
		// find the direction that will move me towards the player, favoring the current dir
		int bestDist = System.Int32.MaxValue;
		Tile.Dir bestDir = Tile.Dir.NONE;
		// stealthed player
		if (Tile.gc.player.stealthed > 0) {
			dir = bestDir;
			return;
		}
		for (int i = 0; i < Tile.DIRS.Length; i++) {
			// The start index rotates with turnCount, which changes which tied direction is met
			// first. For example, with turnCount 5 and four entries in DIRS, the order checked is
			// DIRS[1], [2], [3], [0].
			Tile.Dir testDir = Tile.DIRS[(Tile.gc.turnCount + i) % Tile.DIRS.Length];
			Pos testPos = pos.Dir(testDir, 1);
			// A square is skipped if it is reserved, if it is occupied by a same-team or
			// ENEMY_IGNORE tile, or if its floor has STEALTH or NO_AI_FLOOD. A square holding
			// another team's tile stays a candidate, which is how an attack gets chosen. No floor
			// tile is required.
			if (Tile.map.reserved.ContainsKey(testPos) ||
					(Tile.map.occupied.ContainsKey(testPos) &&
					(Tile.map.occupied[testPos].team == team || (Tile.map.occupied[testPos].prop & Tile.Prop.ENEMY_IGNORE) != 0)) ||
					(Tile.map.tiles.ContainsKey(testPos) &&
					 (Tile.map.tiles[testPos].prop & (Tile.Prop.STEALTH | Tile.Prop.NO_AI_FLOOD)) != 0)) {
				continue;
			}
			int testDist = testPos.DistTo(Tile.gc.player.pos);
			// On a tie the current dir wins if it is among the tied directions; otherwise the
			// first one met in rotation order is kept. If every neighbor is skipped, dir ends as
			// NONE.
			if (testDist < bestDist || (testDist == bestDist && testDir == dir)) {
				bestDist = testDist;
				bestDir = testDir;
			}
		}
		dir = bestDir;
	}

	/// <summary>
	/// Any hit kills the ghost, whatever the source or fatal flag.
	/// </summary>
	public override void Hit(Tile source, bool fatal = false) {
		Tile.map.TempAnim(ToVector3(Tile.Dir.NONE), "ghostDeath", Lib.inst.ghostScenes, "death", 0, true, FX_Z, "tile");
		SoundManager.QueueDistSound("kill_ghost", Tile.gc.player.pos.DistTo(pos));
		hitKill = true;
		Kill(true);
	}

	public override void Kill(bool pool) {
		hideAnim.active = false;
		Tile.map.reserved.Remove(pos);
		// The hide sprite and its sorter are released here because base.Kill only handles the main
		// sprite it owns.
		Tile.gc.DestroySpriteObj(hideRender, hideDepthSorter, pool);
		base.Kill(pool);
	}
}
