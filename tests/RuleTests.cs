/*
 * Checks the rules one at a time: coins, switch wiring and timers, kill switches, hidden snakes,
 * stealth, bombs, splitters, weapons, push statues, hoppers, flames and turrets. Each test steps a
 * small level with Game.Run and inspects the lookup tables kept by the current map.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules the levels rest on, each through a small level of the test's own.
public class RuleTests {
  /// <summary>
  /// Read through Game.gc on each use, so it follows whichever level was loaded last.
  /// </summary>
  static Map map { get { return Game.gc.map; } }

  [Fact]
  public void ACoinIsCollectedOnceAndItsTriggerGoes() {
    Game.Level(Game.ROOM + "  - {id: Coin, at: [2, 3]}");
    // Taking the coin removes its step trigger. Walking back over (2, 3) therefore leaves the
    // static count and the UI counter at 1.
    Game.Run("up");
    Assert.Equal(1, GameController.coins);
    Assert.Equal(1, Game.gc.gameUI.coins.value);
    Assert.False(map.stepTriggers.ContainsKey(new Pos(2, 3)));
    Game.Run("down", "up");
    Assert.Equal(1, GameController.coins);
  }

  [Fact]
  public void SlavedSwitchesPowerTheirTargetsOnlyTogether() {
    Game.Level(Game.ROOM + @"
  - {id: Door1, at: [4, 1]}
  - {id: HardSwitch, at: [1, 3], targets: [[4, 1]]}
  - {id: HardSwitch, at: [3, 3], master: [1, 3]}");
    Door door = Game.At<Door>(4, 1);
    // Up and left press only the master at (1, 3). It shows power, but the door stays up until the
    // slave at (3, 3) is pressed as well.
    Game.Run("up", "left");
    Assert.True(Game.At<Switch>(1, 3).power);
    Assert.Equal(Door.State.UP, door.state);
    Game.Run("right", "right");
    Assert.Equal(Door.State.DOWN, door.state);
  }

  [Fact]
  public void ATimerSwitchStaysOnItsDelayAfterItIsLeft() {
    Game.Level(Game.ROOM + @"
  - {id: Door1, at: [4, 1]}
  - {id: SoftSwitch, at: [2, 3], targets: [[4, 1]], delay: 4}");
    Door door = Game.At<Door>(4, 1);
    // The delay counts the phases, two a turn.
    Game.Run("up", "down");
    Assert.Equal(Door.State.DOWN, door.state);
    Game.Run("right");
    Assert.Equal(Door.State.UP, door.state);
  }

  [Fact]
  public void AKillSwitchFiresWhenTheLastMonsterFalls() {
    Game.Level(Game.ROOM + @"
  - {id: Door1, at: [4, 1]}
  - {id: KillSwitch, at: [5, 4], targets: [[4, 1]]}
  - {id: Skeleton, at: [2, 1]}");
    // The first turn only brings the skeleton close. The second turn kills the only monster, and
    // the kill switch lowers the door.
    Game.Run("up");
    Assert.Equal(Door.State.UP, Game.At<Door>(4, 1).state);
    Game.Run("up");
    Assert.Equal(Door.State.DOWN, Game.At<Door>(4, 1).state);
  }

  [Fact]
  public void ASurpriseAppearsWhenItsSwitchFires() {
    Game.Level(Game.ROOM + @"
  - {id: SurpriseSnake, at: [4, 1], path: '[4,1]>[4,3]'}
  - {id: HardSwitch, at: [1, 4], targets: [[4, 1]]}");
    // Left onto the hard switch at (1, 4) makes the snake appear. Its one segment with no head is
    // followed by a body of three, and the last of them ends at the path's end (4, 3).
    Game.Run("left");
    Snake snake = map.allTiles.OfType<Snake>().Single(s => s.head == null);
    Assert.Equal(3, snake.body.Count);
    Assert.Equal(new Pos(4, 3), snake.body.Last().pos);
    // A path may begin with its index.
    Assert.Equal(new[] { new Pos(4, 1), new Pos(4, 3) }, Pos.ParsePath("1>[4,1]>[4,3]"));
  }

  [Fact]
  public void StealthGrassHidesThePlayerFromChasers() {
    // The Replace puts grass (',') on the start tile (2, 4), and left then right brings the player
    // back onto it.
    Game.Level(Game.ROOM.Replace("'#.....#'\n  - '#######'", "'#.,...#'\n  - '#######'") + "  - {id: Skeleton, at: [2, 1]}");
    Monster skull = Game.At<Monster>(2, 1);
    Game.Run("left", "right");
    Assert.True(Game.player.stealthed > 0);
    // While the player is stealthed, walkDist and dangerMap stay empty, and the skeleton does not
    // move in the following turns.
    Assert.Empty(map.walkDist);
    Assert.Empty(map.dangerMap);
    Pos before = skull.pos;
    Game.Run("left", "right");
    Assert.Equal(before, skull.pos);
  }

  [Fact]
  public void ABombBlowsUpWhatIsAroundIt() {
    Game.Level(Game.ROOM + @"
  - {id: Bomb, at: [2, 3]}
  - {id: Breakable, at: [3, 2]}
  - {id: Bomb, at: [1, 2]}
  - {id: Crate, at: [1, 1]}");
    Tile[] around = { Game.At<Bomb>(2, 3), Game.At<Breakable>(3, 2), Game.At<Bomb>(1, 2), Game.At<Crate>(1, 1) };
    // Up steps onto the bomb at (2, 3). Its blast takes the breakable and the second bomb, whose
    // own blast reaches the crate at (1, 1), which is not next to the first bomb. The player
    // survives.
    Game.Run("up");
    Assert.All(around, t => Assert.False(t.active));
    Assert.True(Game.player.active);
  }

  [Fact]
  public void ASplitterSplitsIntoSlimesWhereThereIsRoom() {
    Game.Level(Game.ROOM + "  - {id: Splitter, at: [2, 2]}");
    Splitter splitter = Game.At<Splitter>(2, 2);
    // The second up hits the splitter from (2, 3). Slimes appear above, right and left of it, in
    // that order, which the assertion also checks.
    Game.Run("up", "up");
    Assert.False(splitter.active);
    // Not back towards the hit.
    Assert.Equal(new[] { new Pos(2, 1), new Pos(3, 2), new Pos(1, 2) },
      map.enemyActors.OfType<Monster>().Where(m => m.race == Monster.Race.SLIME).Select(m => m.pos));
  }

  [Fact]
  public void WeaponsReachAsTheirKindDoes() {
    // The axe swings across three tiles.
    Game.Level(Game.ROOM + @"
  - {id: Axe, at: [2, 3]}
  - {id: Breakable, at: [1, 1]}
  - {id: Breakable, at: [2, 1]}
  - {id: Breakable, at: [3, 1]}");
    // Up picks up the axe. The next up moves to (2, 2), and the one after hits (1, 1), (2, 1) and
    // (3, 1) at once.
    Game.Run("up");
    Assert.Equal(Weapon.Type.AXE, Game.player.weaponType);
    Game.Run("up", "up");
    Assert.Empty(map.allTiles.OfType<Breakable>());
    Assert.Equal(new Pos(2, 2), Game.player.pos);

    // The spear reaches two tiles.
    Game.Level(Game.ROOM + @"
  - {id: Spear, at: [2, 3]}
  - {id: Breakable, at: [2, 1]}");
    Breakable pot = Game.At<Breakable>(2, 1);
    // With the spear picked up, the next up hits the pot at (2, 1) from (2, 3), two tiles away,
    // without moving.
    Game.Run("up", "up");
    Assert.False(pot.active);
    Assert.Equal(new Pos(2, 3), Game.player.pos);

    // The hammer breaks a push statue, using a charge.
    Game.Level(Game.ROOM + @"
  - {id: Hammer, at: [2, 3]}
  - {id: SkeletonPush, at: [2, 1]}");
    Monster statue = Game.At<Monster>(2, 1);
    Game.Run("up");
    // Picking up the hammer gives 10 charges, shown in the UI, and breaking the statue uses one.
    Assert.Equal(10, Game.player.weaponCharges);
    Assert.Equal(10, Game.gc.gameUI.charges.value);
    Game.Run("up");
    Assert.False(statue.active);
    Assert.Equal(9, Game.player.weaponCharges);
  }

  [Fact]
  public void APushStatueShovesThePlayerInsteadOfHitting() {
    Game.Level(Game.ROOM + "  - {id: SkeletonPush, at: [2, 1]}");
    // Up moves the player to (2, 3) and brings the statue to (2, 2). The statue does not kill the
    // player, neither now nor in the next two turns.
    Game.Run("up");
    Assert.Equal(new Pos(2, 3), Game.player.pos);
    Assert.True(Game.player.active);
    Assert.Equal(new Pos(2, 2), Game.At<Monster>(2, 2).pos);
    Game.Run("right", "left");
    Assert.True(Game.player.active);
  }

  [Fact]
  public void AHopperJumpsTwoTilesOverTwoTurns() {
    Game.Level(Game.ROOM + "  - {id: Hopper, at: [2, 1]}");
    Hopper hopper = map.allTiles.OfType<Hopper>().Single();
    Game.Run("left");
    // After one turn the hopper is in the air over (2, 2) and has reserved its landing tile (2,
    // 3), which dangerMap already marks. The next turn it lands there and takes (2, 3) in
    // occupied.
    Assert.Equal(new Pos(2, 2), hopper.pos);
    Assert.Equal(hopper, map.airOccupied[new Pos(2, 2)]);
    Assert.Equal(hopper, map.reserved[new Pos(2, 3)]);
    Assert.True(map.dangerMap.ContainsKey(new Pos(2, 3)));
    Game.Run("left");
    Assert.Equal(new Pos(2, 3), hopper.pos);
    Assert.Equal(hopper, map.occupied[new Pos(2, 3)]);
  }

  [Fact]
  public void AFlameBurnsWhatStandsOnItInItsBurningPhase() {
    Game.Level(Game.ROOM + "  - {id: Flame1, at: [1, 4]}");
    Game.Run("left");
    // The first left puts the player on the flame while the flame only marks its tile. The burn
    // comes in the next turn, when the second left is blocked.
    Assert.Equal(new Pos(1, 4), Game.player.pos);
    Assert.True(map.dangerMap.ContainsKey(new Pos(1, 4)));
    Game.Run("left");
    Assert.False(Game.player.active);
    Assert.True(Game.Said("sound: flame"));
  }

  [Fact]
  public void ATurretsFireballTravelsItsLaneAndBreaksWhatItMeets() {
    Game.Level(Game.ROOM + @"
  - {id: Turret2, at: [1, 2], delay: 4}
  - {id: Breakable, at: [5, 2]}");
    Breakable pot = Game.At<Breakable>(5, 2);
    Game.Run("right");
    // The fireball appears at (2, 2) after the first turn and moves along row 2 one tile a turn.
    // On reaching the pot at (5, 2), it breaks the pot and is gone itself.
    FireBall ball = map.enemyActors.OfType<FireBall>().Single();
    Assert.Equal(new Pos(2, 2), ball.pos);
    Game.Run("left");
    Assert.Equal(new Pos(3, 2), ball.pos);
    Game.Run("right", "left");
    Assert.False(ball.active);
    Assert.False(pot.active);
  }
}
