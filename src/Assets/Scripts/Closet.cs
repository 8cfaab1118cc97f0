/*
 * A shop room set against a room's wall at door and reaching out in dir. The constructor works out
 * its corner. Create writes its cells into the shared tiles dictionary, tagged with the room's id,
 * and opens the doorway. It then places the shopkeeper and three different items from Room.MERCH,
 * each with a price. Create needs Lib.inst and the door cell present in tiles.
 */
using UnityEngine;
using System.Collections.Generic;

// A small room behind one of a room's gates. A shop: its floor and walls, the shopkeeper, and merch
// from Room.MERCH, each with its price.
public class Closet {
  public enum Type { SHOP }

  public const int MERCH_COUNT = 3;

  public Type type;
  public Pos door;
  public int x;
  public int y;
  public int width;
  public int height;
  public Dictionary<Pos, Tile> tiles;
  public Tile.Dir dir;
  public Room room;
  public float[] floorWeights;
  public string group;

  // The closet shares the room's wall at door, and lies beyond it in dir.
  public Closet(Type type, Pos door, int width, int height, Dictionary<Pos, Tile> tiles, Tile.Dir dir,
    Room room, float[] floorWeights, string group) {
    this.type = type;
    this.door = door;
    this.width = width;
    this.height = height;
    this.tiles = tiles;
    this.dir = dir;
    this.room = room;
    this.floorWeights = floorWeights;
    this.group = group;
    // Centred on door, then pushed out along dir. Width 5, height 4, door (10,3), UP: x = 8 and y
    // = 0, so the closet spans x 8 to 12 and y 0 to 3, with door on its y 3 row.
    x = door.x - width / 2;
    y = door.y - height / 2;
    switch (dir) {
      case Tile.Dir.UP: y = door.y - (height - 1); break;
      case Tile.Dir.DOWN: y = door.y; break;
      case Tile.Dir.LEFT: x = door.x - (width - 1); break;
      case Tile.Dir.RIGHT: x = door.x; break;
    }
  }

  public void Create() {
    for (int j = y; j < y + height; j++) {
      for (int i = x; i < x + width; i++) {
        Pos p = new Pos(i, j);
        // Cells already in tiles are kept, not rebuilt.
        if (tiles.ContainsKey(p)) continue;
        string id;
        bool side = i == x || i == x + width - 1;
        if (side || j == y || j == y + height - 1) {
          // Corners are WallBorder1, left and right sides WallBorder4, top and bottom rows
          // WallBorder3.
          id = "WallBorder" + (side && (j == y || j == y + height - 1) ? 1 : side ? 4 : 3);
        } else {
          id = "Floor" + group + "Proc" + Rng.GetWeighted(floorWeights);
        }
        Tile t = Tile.CreateTile(id, i, j, "tile");
        // OR, so a tile can carry several rooms' id bits.
        t.roomId |= room.id;
        tiles[p] = t;
      }
    }

    // The doorway, as a gate's passage.
    Tile d = tiles[door];
    // The door is made walkable and stops being a wall, with floor sprite and depth.
    d.prop = (d.prop | Tile.Prop.WALKABLE) & ~Tile.Prop.WALL;
    d.depthSorter.zPos = 0f;
    d.renderer.sprite = Lib.inst.procFloor[0];
    d.FlankPassage(door, dir, Lib.inst.procBorder[1]);

    Pos centre = new Pos(x + width / 2, y + height / 2);
    // With the example's corner (8,0), the centre is (10,2); the shopkeeper stands two cells from
    // it in dir.
    Tile.CreateTile("ShopKeeper1", centre.Dir(dir, 2).x, centre.Dir(dir, 2).y, "entity");
    List<string> merch = new List<string>(Room.MERCH);
    // Three stalls: two cells to dir's left, the centre, and two cells to its right.
    Pos[] stalls = { centre.Dir(Tile.DIR_LEFT[dir], 2), centre, centre.Dir(Tile.DIR_RIGHT[dir], 2) };
    for (int i = 0; i < MERCH_COUNT; i++) {
      // Items are drawn without repeats; with fewer than MERCH_COUNT in Room.MERCH, indexing the
      // emptied list throws.
      string item = merch[Rng.GetInt(merch.Count)];
      merch.Remove(item);
      Purchasable p = Tile.CreateTile(item, stalls[i].x, stalls[i].y, "entity") as Purchasable;
      p.AddPrice(Tile.FLIP_DIR[dir]);
    }
  }
}
