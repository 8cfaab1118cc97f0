/*
 * An explosion is a one-shot bomb that goes off inside its constructor. It hits every entity on
 * the neighbouring cells, and on its own cell when center is true. It puts a bang effect on each
 * neighbour that has a non-wall tile, then deactivates, shakes the camera with distance and queues
 * its sound.
 */
using System.Collections.Generic;

public class Explosion : Bomb {
    bool center;

    public Explosion(int x, int y, bool center=true) : 
        base("Explosion", x, y, false) {
        this.center = center;
        Hit(null, true);
    }

    public override void Hit(Tile source, bool fatal) {
        hitCount = 1;
        // The set of cells comes from GetNeighbours, so whether diagonals are included depends on
        // the first argument there.
        List<Pos> spaces = pos.GetNeighbours(true, center);
        hitMap = new Dictionary<Pos, int>();
        for (int i = 0; i < spaces.Count; i++) {
            hitMap[spaces[i]] = hitCount;
        }
        for (int i = 0; i < spaces.Count; i++) {
            Pos s = spaces[i];
            if (hitMap[s] == hitCount) {
                Tile dmgTile = map.GetEntity(s);
                if (dmgTile != null) {
                    dmgTile.Hit(this);
                }
                // The cell is read again after the first hit. If that hit left a different entity
                // there, that entity is hit as well, but the same entity is never hit twice.
                Tile e = map.GetEntity(s);
                if (e != null && e != dmgTile) {
                    e.Hit(this);
                }
                map.tiles.TryGetValue(s, out dmgTile);
                if (dmgTile != null && (dmgTile.prop & Prop.WALL) == 0) {
                    map.TempAnim(
                        Vector3AtTile(s), "bang", Lib.inst.bangScenes, 
                        "idle", 0, true, FX_Z);
                }
            }
        }
        Kill(true);
        gc.camControl.ShakeDist(pos, gc.player.pos);
        SoundManager.QueueDistSound("bomb_explode", gc.player.pos.DistTo(pos));
    }

    public static void Create(int x, int y, bool center=true) {
        Explosion e = new Explosion(x, y, center);
        e.active = false;
    }

    /// <summary>
    /// Kill only deactivates the explosion and takes it out of allTiles, and does not go through
    /// the base Kill.
    /// </summary>
    public override void Kill(bool pool) {
        active = false;
        map.allTiles.Remove(this);
    }
}
