/*
 * Plays the endless mode, where rooms are built one after another as the player breaks their
 * gates. Helpers clear the monsters and teleport the player next to a chosen tile so a single move
 * reaches it: BreakGate for the newest room's gates, StepOn for shop items, and Fall to be caught
 * by a skeleton. The tests cover the first room, room counting, shops, continuing or failing with
 * the bests saved, and random runs over three seeds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EndlessTests {
  static Map map { get { return Game.gc.map; } }

  // Clears the monsters away, puts the player before a gate of the newest room and walks into it.
  static Gate BreakGate(bool gold) {
    foreach (Actor a in map.enemyActors.ToArray()) a.Kill(true);
    Room room = Room.rooms.Last();
    // Gold gates are those with advance set; First throws if the newest room has no active gate of
    // the kind asked for.
    Gate g = map.allTiles.OfType<Gate>().First(t => t.active && t.room == room && t.advance == gold);
    // The player stands on the tile on the far side of the gate's direction, so moving along dir
    // walks into the gate.
    Game.player.Teleport(g.pos.Dir(Tile.FLIP_DIR[g.dir]));
    Game.Run(Tile.DIR_TO_STRING[g.dir]);
    return g;
  }

  [Fact]
  public void TheFirstRoomIsBuiltAroundThePlayer() {
    Game.Start("Main", GameController.Mode.ENDLESS);
    Game.Run("frames 2");
    Room room = Room.rooms.Single();
    Assert.True(room.Contains(Game.player.pos));
    // The run starts at (0,0) on walkable floor, and the first room has two gates.
    Assert.Equal(new Pos(0, 0), Game.player.pos);
    Assert.True((map.tiles[new Pos(0, 0)].prop & Tile.Prop.WALKABLE) != 0);
    Assert.Equal(2, map.allTiles.OfType<Gate>().Count());
  }

  [Fact]
  public void BreakingAGateBuildsTheNextRoomAndTheGoldOneCountsIt() {
    Game.Start("Main", GameController.Mode.ENDLESS);
    Game.Run("frames 2");
    Gate plain = BreakGate(false);
    Assert.False(plain.active);
    Assert.Equal(2, Room.rooms.Count);
    // Breaking a plain gate builds a second room but leaves roomScore at 0; the same move again
    // steps onto the broken gate's tile.
    Assert.Equal(0, GameController.roomScore);
    Game.Run(Tile.DIR_TO_STRING[plain.dir]);
    Assert.Equal(plain.pos, Game.player.pos);
    BreakGate(true);
    // The gold gate raises roomScore to 1, and the game UI's room counter follows.
    Assert.Equal(1, GameController.roomScore);
    Assert.Equal(1, Game.gc.gameUI.rooms.value);
  }

  // After the fourth counted room a shop stands behind one gate of the next.
  static Room ToShop() {
    Game.Start("Main", GameController.Mode.ENDLESS);
    Game.Run("frames 2");
    for (int i = 0; i < Room.SHOP_INTERVAL; i++) BreakGate(true);
    // The shop is the newest room's closet; it must exist before the room is returned.
    Assert.NotNull(Room.rooms.Last().closet);
    return Room.rooms.Last();
  }

  // Walks onto t from a free floor beside it, and runs the frames of the player's move.
  static void StepOn(Tile t, int frames = Program.FRAMES_PER_COMMAND) {
    foreach (Actor a in map.enemyActors.ToArray()) a.Kill(true);
    // The first direction whose neighbour is a known, unoccupied, walkable tile; the player is put
    // there and presses the key pointing back at t.
    Tile.Dir d = Tile.DIRS.First(x => map.tiles.ContainsKey(t.pos.Dir(x)) && !map.occupied.ContainsKey(t.pos.Dir(x))
      && (map.tiles[t.pos.Dir(x)].prop & Tile.Prop.WALKABLE) != 0);
    Game.player.Teleport(t.pos.Dir(d));
    Input.PressKey(Tile.FLIP_DIR[d] == Tile.Dir.UP ? KeyCode.UpArrow : Tile.FLIP_DIR[d] == Tile.Dir.DOWN ? KeyCode.DownArrow
      : Tile.FLIP_DIR[d] == Tile.Dir.LEFT ? KeyCode.LeftArrow : KeyCode.RightArrow);
    Host.Frames(frames);
  }

  [Fact]
  public void AShopSellsItsMerchForCoinsAndTheShopkeeperCheers() {
    Room room = ToShop();
    Brick keeper = map.allTiles.OfType<Brick>().Single(b => b.id == "ShopKeeper");
    Weapon w = map.allTiles.OfType<Weapon>().First(t => t.price > 0);
    Weapon.Type type = w.type;
    // One coin above the price leaves exactly 1 after the buy, so the full price is taken once.
    GameController.coins = w.price + 1;
    StepOn(w, Actor.MOVE_FRAMES + 1);
    Assert.Equal(1, GameController.coins);
    Assert.Equal(type, Game.player.weaponType);
    Assert.Equal("yay1", keeper.anim.name);
    Assert.Equal(0, w.price);
    Assert.Null(PopUp.activePopUp);
  }

  [Fact]
  public void ABoughtShieldFollowsAndTooFewCoinsShowThePayWall() {
    Room room = ToShop();
    Purchasable item = map.allTiles.OfType<Purchasable>().First(t => t.price > 0);
    GameController.coins = item.price - 1;
    // One coin short: the pay wall opens and no coins are taken; closeButton then closes it.
    StepOn(item);
    Assert.Equal(PopUp.ID.PAY_WALL, PopUp.activePopUp.id);
    Assert.Equal(item.price - 1, GameController.coins);
    Game.Run("click closeButton");
    Assert.Null(PopUp.activePopUp);
  
    // Bought, a shield appears once the player steps off, and follows once picked up.
    Closet shop = room.closet;
    // The stall is one right and one down from the closet's corner; whatever stands on its entity
    // layer is removed before a ShieldShop is made there.
    Pos stall = new Pos(shop.x + 1, shop.y + 1);
    foreach (Tile t in map.allTiles.Where(t => t.pos == stall && t.layer == "entity").ToArray()) t.Kill(false);
    Purchasable shield = (Purchasable)Tile.CreateTile("ShieldShop", stall.x, stall.y);
    shield.AddPrice(Tile.Dir.DOWN);
    GameController.coins = shield.price;
    StepOn(shield);
    Assert.Equal(0, GameController.coins);
    Assert.False(shield.active);
    // After the buy, stepping back the way the player faces leaves the stall, where the shield
    // Follower appears; stepping forward again onto it makes the player its leader.
    Tile.Dir back = Game.player.dir;
    Game.Run(Tile.DIR_TO_STRING[Tile.FLIP_DIR[back]]);
    Follower f = map.allTiles.OfType<Follower>().Single();
    Assert.Equal(stall, f.pos);
    Assert.Equal(Follower.Type.SHIELD, f.type);
    Game.Run(Tile.DIR_TO_STRING[back]);
    Assert.Equal(Game.player, f.leader);
  }

  // A skeleton two tiles up; the player walks into its reach and falls.
  static void Fall(int coins) {
    Game.Run("frames 2");
    GameController.coins = coins;
    // roomScore 3 and the coins given are what the fail screen and the saved bests show later.
    GameController.roomScore = 3;
    Tile.CreateTile("Skeleton", 0, -2);
    // The skeleton is at (0,-2); moving up to (0,-1) brings the player next to it, and after 30
    // frames the player is inactive with the CONTINUE popup open.
    Game.Run("up", "frames 30");
    Assert.False(Game.player.active);
    Assert.Equal(PopUp.ID.CONTINUE, PopUp.activePopUp.id);
  }

  [Fact]
  public void ContinuingForCoinsRevivesThePlayerWhereItFell() {
    Game.Start("Main", GameController.Mode.ENDLESS);
    // CONTINUE_PRICE + 2 coins leaves 2 after paying; the player stands again on (0,-1) and can
    // move down to (0,0).
    Fall(GameController.CONTINUE_PRICE + 2);
    Game.Run("click continueButton");
    Assert.True(Game.player.active);
    Assert.Equal(new Pos(0, -1), Game.player.pos);
    Assert.Equal(2, GameController.coins);
    Assert.Null(PopUp.activePopUp);
    Game.Run("down");
    Assert.Equal(new Pos(0, 0), Game.player.pos);
  }

  [Fact]
  public void GivingUpOrTooFewCoinsEndTheRunWithTheBestsSaved() {
    Game.Start("Main", GameController.Mode.ENDLESS);
    Fall(4);
    // With 4 coins, too few to continue, continueButton ends the run: 30 frames later the Fail
    // scene shows room 3, and roomBest, coinsBest and totalCoins are saved.
    Game.Run("click continueButton", "frames 30");
    Assert.Equal("Fail", Game.scene);
    Assert.Equal(3, PlayerPrefs.GetInt("roomBest"));
    Assert.Equal(4, PlayerPrefs.GetInt("coinsBest"));
    Assert.Equal(4, PlayerPrefs.GetInt("totalCoins"));
    Assert.Equal(3, Game.Find<FailUI>("FailUI").roomScore.value);
    Assert.Equal(3, Game.Find<FailUI>("FailUI").roomBest.value);

    Game.Run("click retryButton");
    Assert.Equal("Main", Game.scene);
    // retryButton starts Main on the same save; giving up with 12 coins raises coinsBest to 12 and
    // totalCoins to 4 + 12 = 16.
    Fall(12);
    Game.Run("click giveUpButton", "frames 30");
    Assert.Equal("Fail", Game.scene);
    Assert.Equal(12, PlayerPrefs.GetInt("coinsBest"));
    Assert.Equal(16, Game.Find<FailUI>("FailUI").totalCoins.value);
  }

  // Rooms after rooms, walked at random: every scene asked of Lib exists, nothing throws, and each
  // one-off effect ends and hands its sprite back.
  [Fact]
  public void RandomRunsThroughManyRoomsHoldTogether() {
    string[] keys = { "up", "right", "down", "left" };
    // For seeds 1 to 3: forty random moves, a gate broken on every eighth step (i = 7, 15, ...),
    // coins topped up to 50 on each step and any continue popup accepted.
    for (uint seed = 1; seed <= 3; seed++) {
      Game.Start("Main", GameController.Mode.ENDLESS, seed);
      Game.Run("frames 2");
      for (int i = 0; i < 40; i++) {
        if (i % 8 == 7) BreakGate(Rng.CoinFlip());
        GameController.coins = 50;
        if (PopUp.activePopUp != null) Game.Run("click continueButton");
        Game.Run(keys[Rng.GetInt(4)]);
      }
      Game.Run("frames 60");
      // After 60 more frames no animation marked destroyOnFinish may remain.
      Assert.DoesNotContain(map.anims, a => a.destroyOnFinish);
      Assert.True(Room.roomCount >= 1 || Room.rooms.Count > 1);
    }
  }
}
