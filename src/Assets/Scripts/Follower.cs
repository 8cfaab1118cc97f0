/// <summary>
/// A follower is a key or shield that trails one cell behind a leader actor. BeginFollowing links
/// the two both ways and first drops any earlier pairing on either side. Each BeginTurn the
/// follower steps into the cell the leader left, and the link breaks if the leader swapped or moved
/// more than one cell. A hit counts only when it is fatal, or when fire strikes a wooden item. Then
/// the item is marked used, unlinked, shows its burn or unlock effect, and is removed.
/// </summary>
public class Follower : Actor {
	public enum Type { NONE, KEY, KEY_WOOD, SHIELD, SHIELD_WOOD }

	public Type type;
	public Actor leader;
    public bool used;

	public Follower(string id, int x, int y, Type type) : 
		base(id, x, y, true) {
        prop |= Prop.HEAVY | Prop.FIRE_PROOF | Prop.SWAPPABLE | Prop.ENEMY_IGNORE;
        team = Team.PLAYER;
		this.type = type;
		switch (type) {
		case Type.KEY:
            anim = map.AddAnim(renderer, depthSorter, 
                Lib.inst.keyScenes, "down");
            break;
		case Type.KEY_WOOD:
            prop &= ~Prop.FIRE_PROOF;
            anim = map.AddAnim(renderer, depthSorter, 
                Lib.inst.keyWoodScenes, "down");
            break;
		case Type.SHIELD:
            anim = map.AddAnim(renderer, depthSorter, 
                Lib.inst.shieldScenes, "down");
            break;
		case Type.SHIELD_WOOD:
            prop &= ~Prop.FIRE_PROOF;
            anim = map.AddAnim(renderer, depthSorter, 
                Lib.inst.shieldWoodScenes, "down");
            break;
		}
	}

	public override void BeginTurn() {
		// A follower in the middle of a swap takes no follow step.
		if (state == State.SWAP) {
			return;
		}
		if (leader != null) {
			if (leader.state == State.SWAP) {
				EndFollowing();
				return;
			}
			// The leader's distance from oldPos decides the move. At 1 the leader took a normal
			// step, and the follower walks into the vacated cell. At 0 the follower idles. Above 1
			// the link breaks.
			int leaderDist = leader.pos.DistTo(leader.oldPos);
			if (leaderDist == 1) {
				dir = pos.DirTo(leader.oldPos);
				state = State.WALK;
				SetMove(dir);
			} else if (leaderDist > 1) {
				EndFollowing();
			} else {
				state = State.IDLE;
				return;
			}
		}
		map.tiles.TryGetValue(pos, out floor);
	}

    public override void EndTurn() {
        base.EndTurn();
        state = State.IDLE;
    }

	public override void Hit(Tile source, bool fatal = false) {
		if (fatal || 
			((prop & Prop.FIRE_PROOF) == 0 && (source.prop & Prop.FIRE) != 0)) {
            used = true;
			if (leader != null) {
				EndFollowing();
			}
			switch (type) {
                case Type.SHIELD_WOOD:
                if ((source.prop & Prop.FIRE) != 0) {
                    map.TempAnim(ToVector3(), "shieldBurn", 
                        Lib.inst.shieldWoodScenes, "burn", 0, true, FX_Z);
                    SoundManager.QueueDistSound("mokujin-burn", 
                        gc.player.pos.DistTo(pos));
                }
                break;
                case Type.KEY_WOOD:
                if ((source.prop & Prop.FIRE) != 0) {
                    map.TempAnim(ToVector3(), "keyBurn", 
                        Lib.inst.keyWoodScenes, "burn", 0, true, FX_Z);
                    SoundManager.QueueDistSound("mokujin-burn", 
                        gc.player.pos.DistTo(pos));
                    break;
                } else {
                    // A wooden key hit by something other than fire scatters leaves and then falls
                    // through to the normal unlock effect. A burned wooden key skips the unlock.
                    gc.CreateLeafDebris(ToMapVector3(), Lib.inst.leaves, 
                        8f, 2);
                }
                goto case Type.KEY;
                case Type.KEY:
                map.TempAnim(ToVector3(), "keyUnlock", Lib.inst.keyScenes, "unlock", 
                    0, true, FX_Z);
                SoundManager.QueueDistSound("keyUsed", gc.player.pos.DistTo(pos));
                break;
			}
			hitKill = true;
			Kill(true);
		}
	}

	public void BeginFollowing(Actor newLeader) {
		if (leader == newLeader) {
			return;
		}
		if (leader != null) {
			EndFollowing();
		}
		// A leader holds at most one follower, so its current one is released first.
		if (newLeader.follower != null) {
			newLeader.follower.EndFollowing();
		}
		leader = newLeader;
		leader.follower = this;
        anim.SetScene("up");
        switch (type) {
            case Type.KEY_WOOD:
            case Type.KEY:
            SoundManager.QueueDistSound("key_collect", 
                gc.player.pos.DistTo(pos));
            break;
        }
    }

	public void EndFollowing() {
		// Callers reach this only while a leader is set.
		leader.follower = null;
		leader = null;
        anim.SetScene("toDown");
        switch (type) {
            case Type.KEY_WOOD:
            case Type.KEY:
            // used silences the drop sound when a hit consumes the key.
            if (!used) {
                SoundManager.QueueDistSound("key_drop", 
                    gc.player.pos.DistTo(pos));
            }
            break;
        }
        state = State.IDLE;
	}
}
