/*
 * Breakable pots occupy a cell and shatter with debris and a sound on any hit, freeing the cell.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Breakable : Tile {
  public Breakable(string id, int x, int y) : base(id, x, y) {
    map.occupied[pos] = this;
    // Ids containing "Loot" set spawned to "Coin".
    if (id.IndexOf("Loot") > -1) spawned = "Coin";
  }

  public override void Hit(Tile source, bool fatal = false) {
    switch (id) {
      case "PotHit": CreateDebris(Lib.inst.potHitDebris); break;
      default: CreateDebris(idN == 1 ? Lib.inst.pot1Debris : Lib.inst.pot2Debris);
        break;
    }
    SoundManager.QueueDistSound("pot_smash", gc.player.pos.DistTo(pos), string.Empty);
    hitKill = true;
    Kill(true);
  }

  public override void Kill(bool pool) {
    map.occupied.Remove(pos);
    base.Kill(pool);
  }
}
