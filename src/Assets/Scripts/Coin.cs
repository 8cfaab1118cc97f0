/*
 * A coin tile registers a step trigger on its own cell when it is built. When the player steps
 * onto the cell, the global coin count goes up, the score text refreshes, a collect effect and
 * sound play, and the coin removes itself.
 */
using UnityEngine;

public class Coin : Tile {
    public int value;

    public Coin(string id, int x, int y) : 
        base(id, x, y, "entity") {
        value = 1;
        map.AddStepTrigger(pos, Collect);
        anim = map.AddAnim(renderer, depthSorter, 
            Lib.inst.coinScenes, "idle");
    }

    public void Collect(Tile t, bool entering) {
        if (entering && t.id == "Player") {
            GameController.coins++;
            gc.UpdateScoreText();

            // The collect effect is a separate temporary anim on the fx sorting layer, so it stays
            // visible after this tile is killed.
            Anim a = map.TempAnim(ToVector3(), 
                "coinCollect", Lib.inst.coinScenes, "collect");
            a.renderer.sortingLayerName = "fx";

            SoundManager.QueueSound("coin_collect", 1f);
            Kill(true);
        }
    }

    public override Gfx SetSpawn() {
        anim.SetScene("spawn");
        return null;
    }

    public override void Kill(bool pool) {
        // The trigger is unregistered before base.Kill, so a pooled coin's handler cannot fire on
        // later steps onto this cell.
        map.RemoveStepTrigger(pos, Collect);
        base.Kill(pool);
    }
}
