/*
 * Checkpoints listen for the player stepping on their cell and then record it as the respawn
 * point, along with camera position and facing, and switch the game into its CHECKPOINT state. A
 * separate light sprite shows whether the checkpoint is active and is destroyed along with it.
 */
using UnityEngine;
using D = Tile.Dir;

public class Checkpoint : Tile {
  public Anim lightAnim;
  public Checkpoint(string id, int x, int y) : base(id, x, y) {
    bool isStart = pos == Map.playerStart;
    anim = map.AddAnim(
      renderer, depthSorter, Lib.inst.checkpointScenes, isStart ? "on" : "idle"
    );
    map.AddStepTrigger(pos, StepTrigger);
    SpriteRenderer lightRender = gc.CreateSpriteObj(
      Lib.inst.checkpointLight[0], ToVector3(D.NONE), "tile", "checkpointLight"
    );
    lightAnim = map.AddAnim(
      lightRender, DepthSorter.last, Lib.inst.checkpointScenes, "onLight"
    );
    // DepthSorter.last is read right after CreateSpriteObj and used as the light sprite's sorter.
    DepthSorter.last.zPos = FX_Z;
    lightRender.color = isStart ? SHOW_COL : HIDE_COL;
  }
  public void StepTrigger(Tile t, bool entering) {
    if (entering && t == gc.player) {
      SetCheckpoint();
      Map.camStart = gc.cam.transform.localPosition;
      Map.startDir = t.dir;
      gc.state = GameController.State.CHECKPOINT;
      SoundManager.QueueDistSound("checkpoint", gc.player.pos.DistTo(pos), string.Empty);
    }
  }

  public void SetCheckpoint() {
    lightAnim.renderer.color = SHOW_COL;
    anim.SetScene("on");
    Map.playerStart = pos;
  }

  public override void Kill(bool pool) {
    anim.active = false;
    lightAnim.active = false;
    gc.DestroySpriteObj(lightAnim.renderer, lightAnim.depthSorter);
    base.Kill(pool);
  }
}
