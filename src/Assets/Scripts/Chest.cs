/*
 * Chests give a weapon or coins when hit. With chance Room.weaponDrop they break and spawn a
 * random merchandise id, and that chance drops to 0. Otherwise they play an open animation, add 2
 * coins and turn their floor tile into a non-walkable wall.
 */
using UnityEngine;
using System.Collections.Generic;

public class Chest : Tile {
  public Chest(string id, int x, int y) : base(id, x, y) {
    map.occupied[pos] = this;
    prop |= Prop.COLLECTIBLE;
  }

  public void Open() {
    if (Rng.GetFloat(1) < Room.weaponDrop) {
      Room.weaponDrop = 0;
      spawned = Rng.Pick(Room.MERCH);
      // This is a patch for keep level 1 intact, so that you can buy items
      // that you might want.
      if (spawned.Contains("Shop")) spawned = spawned.Remove(spawned.IndexOf("Shop"));

      SoundManager.QueueDistSound("wood-smash", gc.player.pos.DistTo(pos), string.Empty);
      CreateDebris(Lib.inst.mimicDebris);
      Kill(true);
    } else {
      Anim a = map.AddAnim(renderer, depthSorter, Lib.inst.chestScenes, "open");
      a.destroyAnimOnFinish = true;
      GameController.coins += 2;
      gc.UpdateScoreText();
      map.occupied.Remove(pos);
      Tile t = null;
      map.tiles.TryGetValue(pos, out t);
      // The opened chest stays visible, so its tile is made a wall to keep actors off it.
      if (t != null) {
        t.prop &= ~Prop.WALKABLE;
        t.prop |= Prop.WALL;
      }
      SoundManager.QueueDistSound("chest_open", gc.player.pos.DistTo(pos), string.Empty);
      SoundManager.QueueDistSound("chest_open_alt", gc.player.pos.DistTo(pos), string.Empty);
      SoundManager.QueueDistDelaySound("coin_collect", gc.player.pos.DistTo(pos), 1, 18);
      SoundManager.QueueDistDelaySound("coin_collect", gc.player.pos.DistTo(pos), 1, 41);
    }
  }

  public override void Hit(Tile source, bool fatal = false) {
    Open();
  }

  public override void Kill(bool pool) {
    map.occupied.Remove(pos);
    base.Kill(pool);
  }
}
