/// <summary>
/// A crate is an actor on the player-side list. It is heavy and fire-proof, and the wood variant
/// clears FIRE_PROOF. Any hit destroys it at once, and that flag chooses whether wood or metal
/// debris and sound are used. Each EndTurn puts it back to IDLE.
/// </summary>
public class Crate : Actor {
	public Crate(string id, int x, int y, bool wood=false) : 
		base(id, x, y, true) {
		map.playerActors.Add(this);
		prop |= Prop.HEAVY | Prop.FIRE_PROOF | Prop.CRATE;
		if (wood) {
			prop &= ~Prop.FIRE_PROOF;
		}
		state = State.IDLE;
	}

	public override void EndTurn() {
		base.EndTurn();
		state = State.IDLE;
	}

	public override void Hit(Tile source, bool fatal = false) {
        hitKill = true;
        if ((prop & Prop.FIRE_PROOF) == 0) {
            CreateDebris(Lib.inst.crateWoodDebris, null);
            SoundManager.QueueDistSound("wood-smash", 
                gc.player.pos.DistTo(pos));
        } else {
            CreateDebris(Lib.inst.crateDebris, null);
            SoundManager.QueueDistSound("armour_remove", 
                gc.player.pos.DistTo(pos));
        }
		Kill(true);
	}
}
