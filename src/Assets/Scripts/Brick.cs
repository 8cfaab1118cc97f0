/*
 * Bricks are blockers the player ignores. A ShopKeeper brick also plays a celebration scene on
 * each purchase until it is killed.
 */
using UnityEngine;
using System.Collections.Generic;

public class Brick : Tile {
  public bool solid;

  public Brick(string id, int x, int y, bool solid = true) : base(id, x, y) {
    this.solid = solid;
    if (solid) map.occupied[pos] = this;

    prop |= Prop.PLAYER_IGNORE;
    switch (this.id) {
      case "ShopKeeper":
        anim = map.AddAnim(
          renderer, depthSorter, Lib.inst.shopKeeperScenes, idN + ""
        );
        map.purchaseListeners.Add(Purchase);
        break;
    }
  }

  public void Purchase() {
    anim.SetScene("yay" + idN);
  }

  public override void Kill(bool pool = true) {
    switch (id) {
      case "ShopKeeper":
        anim.active = false;
        // Unregisters the listener so purchases no longer reach a removed shopkeeper.
        map.purchaseListeners.Remove(Purchase);
        break;
    }
    base.Kill(pool);
  }
}
