/*
 * Sends the player from this pad to a linked tile when the player steps on, with out and in
 * effects. SetTarget must run first; it links two pads to each other or puts a marker sprite on a
 * non-pad target, which Kill removes.
 */
using UnityEngine;

public class TelePad : Tile {
	public Tile target;
	SpriteRenderer targetRender;
	DepthSorter targetDepthSorter;

	public TelePad(string id, int x, int y):base(id,x,y, "entity"){
		anim = Tile.map.AddAnim(renderer, depthSorter, Lib.inst.telepadScenes, "idle");
		Tile.map.AddStepTrigger(pos, StepTrigger);
	}

	public void SetTarget(Tile t) {
        if (t is TelePad){ //only interlocking telepads spawn a target object
            (t as TelePad).target = this;
        }else{
            targetRender = Tile.gc.CreateSpriteObj(Lib.inst.telepadTarget, t.ToVector3(), "tile", "telepadTarget");
            targetDepthSorter = DepthSorter.last;
            targetDepthSorter.zPos = TELE_TARGET_Z;
        }
        target = t;
	}

	public void StepTrigger(Tile t, bool entering){
		// Leaving the pad, or a pad with no target yet, does nothing.
		if (entering && target != null){
			if (t is Player){
				SoundManager.QueueDistSound("teleport",Tile.gc.player.pos.DistTo(pos));
				Tile.map.TempAnim(ToVector3(), "teleOut", Lib.inst.telepadScenes, "out", 0, true, FX_Z, "tile");
				(t as Player).Teleport(target.pos);
				t.renderer.color = Tile.HIDE_COL;
				(t as Player).anim.hideDelay = 4; //make the player fully invisible
				Tile.map.TempAnim(t.ToVector3(), "teleIn", Lib.inst.telepadScenes, "in", 0, true, FX_Z, "tile");
			}
		}
	}

    public override void Kill (bool pool = true){
        // Null when the target was a pad, since no marker was created.
        if (targetRender != null){
            Tile.gc.DestroySpriteObj(targetRender, targetDepthSorter, pool); 
        }
        base.Kill (pool);
    }
}
