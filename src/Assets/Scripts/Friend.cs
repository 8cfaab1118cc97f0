/*
 * A friend is a player-team ally, either a villager or a fighter. STILL villagers stand in place,
 * RUNNERs flee, and FIGHTERs copy the player's facing to push crates, swap, attack or walk. An
 * attached follower acts only on turns when the friend moves. A player-team hit collects a
 * collectible friend with a balloon lift and leaves a coin or key behind. Any other hit destroys
 * the friend with debris.
 */
using UnityEngine;

public class Friend : Actor {
	public enum Type { NONE, STILL, RUNNER, FIGHTER }

	public Type type;

	public Friend(string id, int x, int y, 
		Type type=Type.NONE, bool key=false) : base(id, x, y, true) {
		this.type = type;
		map.playerActors.Add(this);
		map.enemyTargets.Add(this);
		prop |= Prop.HEAVY | Prop.FRIEND;
		switch (type) {
		case Type.FIGHTER:
			prop |= Prop.SWAPPABLE;
			anim = map.AddAnim(renderer, depthSorter, 
				Lib.inst.fighterScenes, "down");
			break;
		case Type.RUNNER:
			anim = map.AddAnim(renderer, depthSorter, 
				Lib.inst.runnerScenes, "" + idN);
			goto default;
		case Type.STILL:
			anim = map.AddAnim(renderer, depthSorter, 
				Lib.inst.villagerScenes, "" + idN);
			goto default;
		default:
			// Villagers and runners are collectible. With key set they leave a KeyItem instead of
			// the default coin.
			prop |= Prop.COLLECTIBLE;
			spawned = key ? "KeyItem" : null;
			break;
		}
		team = Team.PLAYER;
	}

	public override void BeginTurn() {
		// A friend being swapped only refreshes its floor and releases its follower.
		if (state == State.SWAP) {
			map.tiles.TryGetValue(pos, out floor);
			if (follower != null) {
				follower.EndFollowing();
			}
			return;
			
		} else {
			switch (type) {
			case Type.RUNNER:
				// A sliding runner keeps its direction while the way is clear, and otherwise Flee
				// chooses one. If it ends at oldPos, the move failed.
				if (state != State.SLIDING || !CanWalk(dir)) {
					Flee();
				}
				SetMove(dir, !CanWalk(dir));
				if (pos == oldPos) {
					state = State.NOPE;
				} else {
					state = State.WALK;
				}
				break;
			case Type.FIGHTER:
				if (state != State.SLIDING || !CanWalk(dir)) {
					// The fighter copies the player's direction only when the cell ahead lies
					// inside the awake rect, or when there is no rect. Otherwise it gets Dir.NONE.
					if (map.awakeRect == null || 
						map.awakeRect.Contains(pos.Dir(gc.player.dir))) {
						dir = gc.player.dir;
					} else {
						dir = Dir.NONE;
					}
				}
				SetTarget(dir);
				if (dir != Dir.NONE) {
					anim.SetScene(DIR_TO_STRING[dir]);
				}
				if (target is Crate) {
					bool pushed = ((Crate)target).Push(dir);
					SetMove(dir, !pushed);
					if (pushed) {
						state = State.WALK;
						((Crate)target).actionTaken = 
						actionTaken = gc.actionCount;
					} else {
						state = State.NOPE;
					}
					target = null;
				} else if (target is Actor && 
					(target.prop & Prop.SWAPPABLE) != 0 && 
					target.team != Team.NONE && target.id != id) {
					SetSwap(dir, (Actor)target);
				} else {
					// The fighter attacks a target on another team or a collectible one. Since the
					// fighter is on the player team, its Hit collects a villager. Collectibles and
					// gates get no slash.
					bool attack = target != null && 
						(target.team != team || 
						(target.prop & Prop.COLLECTIBLE) != 0);
					SetMove(dir, attack || !CanWalk(dir));
					if (attack) {
						target.Hit(this);
						if ((target.prop & (Prop.COLLECTIBLE | Prop.GATE)) == 0) {
							AttackAnim(target);
						}
						state = State.ATTACK;
					} else if (pos == oldPos) {
						state = State.NOPE;
					} else {
						state = State.WALK;
					}
				}
				break;
			case Type.STILL:
				return;
			}
		}
		map.tiles.TryGetValue(pos, out floor);
		if (follower != null) {
			// The follower moves only when the friend moved, so it fills the vacated cell.
			if (state == State.WALK || state == State.SWAP || 
				state == State.SLIDING) {
				follower.BeginTurn();
			}
		}
	}

	public override void Main() {
		base.Main();
		if (follower != null) {
			if (state == State.WALK || state == State.SWAP || 
				state == State.SLIDING) {
				follower.Main();
			}
		}
	}

	public override void EndTurn() {
		base.EndTurn();
		if (follower != null) {
			if (state == State.WALK || state == State.SWAP || 
				state == State.SLIDING) {
				follower.EndTurn();
			}
		}
		// SLIDING is kept so that the next BeginTurn can carry on the slide.
		if (state != State.SLIDING) {
			state = State.IDLE;
		}
	}

	public override void AttackAnim(Tile target) {
		Anim slash = map.TempAnim(Vector3TileOffset(pos, 0f, -0.25f), 
			"playerSlash", Lib.inst.slashScenes, "player");
        SoundManager.QueueDistSound("punch-" + Rng.GetInt1(3), 
            gc.player.pos.DistTo(pos));
		slash.transform.localRotation = DIR_TO_ROT[dir];
		slash.renderer.sortingLayerName = "fx";
	}
        
	public void Collect() {
		SpriteRenderer balloonRend = gc.CreateSpriteObj(
			Lib.inst.friendBalloon[0], 
			ToVector3() + new Vector3(0, BalloonGfx.BALLOON_GAP), "tile", "balloon");
        depthSorter.zPos = FX_Z;
        DepthSorter.last.zPos = FX_Z;
        Anim balloonAnim = map.AddAnim(
            balloonRend, DepthSorter.last, Lib.inst.balloonScenes);
        BalloonGfx b = new BalloonGfx(renderer, balloonRend, depthSorter, 
            balloonAnim.depthSorter, anim, balloonAnim, idN + "lift");
        gc.gfxs.Add(b);
        anim.SetScene(idN + "collect");
		// The drop defaults to a coin unless the constructor set KeyItem.
		if (spawned == null) {
			spawned = "Coin";
        }
        SoundManager.QueueDistSound("player_death_shock", 
            gc.player.pos.DistTo(pos));
        SoundManager.QueueDistDelaySound("escape_player", 
            gc.player.pos.DistTo(pos), 1f, 30);
		// The renderer and anim now belong to the BalloonGfx, so the friend lets go of them.
		renderer = null;
		anim = null;
	}

	public override void Hit(Tile source, bool fatal = false) {
		if (follower != null) {
			follower.EndFollowing();
		}
		// A player-team hit on a fighter that is not collectible skips both collect and debris,
		// but the friend is still killed below.
		if (source.team == Team.PLAYER) {
			if ((prop & (Prop.COLLECTIBLE)) != 0) {
				Collect();
			}
		} else {
			switch (type) {
			case Type.FIGHTER:
				CreateDebris(Lib.inst.fighterDebris, Lib.inst.fighterSetDebris);
				gc.camControl.ShakeDist(pos, gc.player.pos);
                SoundManager.QueueDistSound("double_death", 
                    gc.player.pos.DistTo(pos));
				break;
			default:
				CreateDebris(Lib.inst.villagerDebris, 
					Lib.inst.villagerSetDebris);
                SoundManager.QueueDistSound("villager_death", 
                    gc.player.pos.DistTo(pos));
                break;
			}
		}
		Kill(true);
	}
}
