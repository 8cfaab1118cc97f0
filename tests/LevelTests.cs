/*
 * Drives whole levels through the Game test harness. Each test loads Game.ROOM, sometimes with
 * extra objects added as list entries, then feeds commands to Game.Run and checks positions,
 * states, sounds and saved prefs. The player starts on (2, 4), and "up" leads to (2, 3), so a
 * smaller y is higher up. Game.Level has to come first, because Game.At and Game.Run act on the
 * level it builds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests {
  [Fact]
  public void ArrowKeysMoveThePlayerATileATurnAndWallsBump() {
    Game.Level(Game.ROOM);
    Game.Run("up");
    Assert.Equal(new Pos(2, 3), Game.player.pos);
    // Each accepted move counts as one turn.
    Assert.Equal(1, Game.gc.turnCount);
    // The second left is blocked, so the player stays on (1, 3) in the NOPE state and the thud
    // sound plays.
    Game.Run("left", "left");
    Assert.Equal(new Pos(1, 3), Game.player.pos);
    Assert.Equal(Actor.State.NOPE, Game.player.state);
    Assert.True(Game.Said("sound: thud_"));
  }

  [Fact]
  public void ASwipeMovesThePlayerLikeAKey() {
    Game.Level(Game.ROOM);
    // From the start (2, 4), a right swipe lands on (3, 4), the same as the right key.
    Game.Run("swipe right");
    Assert.Equal(new Pos(3, 4), Game.player.pos);
  }

  [Fact]
  public void AMonsterChasesAndIsKilledByAMoveIntoIt() {
    Game.Level(Game.ROOM + "  - {id: Skeleton, at: [2, 1]}");
    Monster skull = Game.At<Monster>(2, 1);
    Game.Run("up");
    // The skeleton moves in the same turn, from (2, 1) to (2, 2). The player's tile (2, 3) is then
    // in dangerMap, and the player's NONE danger marker is faded in past half alpha.
    Assert.Equal(new Pos(2, 2), skull.pos);
    Assert.True(Game.gc.map.dangerMap.ContainsKey(new Pos(2, 3)));
    Assert.True(Game.player.danger[Tile.Dir.NONE].renderer.color.a > 0.5f);
    Game.Run("up");
    // Moving into the skeleton kills it, and the player stays on (2, 3) instead of stepping.
    Assert.False(skull.active);
    Assert.Equal(new Pos(2, 3), Game.player.pos);
    Assert.True(Game.Said("sound: kill_skull"));
  }

  [Fact]
  public void CratesArePushedAndOilSlides() {
    // The Replace turns x 1 to 3 of the row above the bottom wall into oil ('~').
    Game.Level(Game.ROOM.Replace("'#.....#'\n  - '#######'", "'#~~~..#'\n  - '#######'") + "  - {id: Crate, at: [2, 3]}");
    Crate crate = Game.At<Crate>(2, 3);
    Game.Run("up");
    // The crate is pushed one tile, and the player takes its old place.
    Assert.Equal(new Pos(2, 2), crate.pos);
    Assert.Equal(new Pos(2, 3), Game.player.pos);
    // Down returns to (2, 4), and left stops on the oil at (1, 4) against the wall.
    Game.Run("down", "left");
    Assert.Equal(new Pos(1, 4), Game.player.pos);
    Game.Run("right");
    // Over the oil and on until the floor stops it.
    Assert.Equal(new Pos(4, 4), Game.player.pos);
  }

  [Fact]
  public void ASoftSwitchHoldsADoorOpenAndAHardSwitchForGood() {
    Game.Level(Game.ROOM + @"
  - {id: Door1, at: [4, 1]}
  - {id: SoftSwitch, at: [2, 3], targets: [[4, 1]]}
  - {id: Door1, at: [5, 2]}
  - {id: HardSwitch, at: [3, 4], targets: [[5, 2]]}");
    Door soft = Game.At<Door>(4, 1), hard = Game.At<Door>(5, 2);
    Assert.Equal(Door.State.UP, soft.state);
    // Standing on the soft switch at (2, 3) lowers its door, which then no longer fills its tile
    // in occupied.
    Game.Run("up");
    Assert.Equal(Door.State.DOWN, soft.state);
    Assert.False(Game.gc.map.occupied.ContainsKey(soft.pos));
    // Stepping off the soft switch raises its door again.
    Game.Run("down");
    Assert.Equal(Door.State.UP, soft.state);
    // Right reaches the hard switch at (3, 4), and up leaves it, yet its door stays down.
    Game.Run("right", "up");
    Assert.Equal(Door.State.DOWN, hard.state);
  }

  [Fact]
  public void AKeyFollowsThePlayerAndOpensALock() {
    Game.Level(Game.ROOM + @"
  - {id: Key, at: [2, 3]}
  - {id: Lock, at: [3, 1]}");
    Follower key = Game.At<Follower>(2, 3);
    Lock l = Game.At<Lock>(3, 1);
    Game.Run("up");
    // Stepping onto the key makes the player its leader, and the key drops back to the tile the
    // player just left.
    Assert.Equal(Game.player, key.leader);
    Assert.Equal(new Pos(2, 4), key.pos);
    Game.Run("up", "right");
    Assert.Equal(new Pos(2, 2), key.pos);
    Assert.Equal(Lock.State.UP, l.state);
    // One more move opens the lock. The key is used up, and the lock no longer fills its tile.
    Game.Run("right");
    Assert.Equal(Lock.State.DOWN, l.state);
    Assert.False(key.active);
    Assert.False(Game.gc.map.occupied.ContainsKey(l.pos));
  }

  [Fact]
  public void ATelePadSendsThePlayerToItsPair() {
    Game.Level(Game.ROOM + @"
  - {id: TelePad, at: [2, 3], target: [5, 3]}
  - {id: TelePad, at: [5, 3]}");
    // Stepping on the pad at (2, 3) sends the player to the pad named as its target.
    Game.Run("up");
    Assert.Equal(new Pos(5, 3), Game.player.pos);
    Assert.True(Game.Said("sound: teleport"));
  }

  [Fact]
  public void DyingRestartsTheLevelAtTheLastCheckpoint() {
    Game.Level(Game.ROOM + @"
  - {id: Checkpoint, at: [1, 4]}
  - {id: Skeleton, at: [1, 2]}");
    Monster skull = Game.At<Monster>(1, 2);
    Game.Run("left");
    // Left puts the player on the checkpoint (1, 4), which is saved under checkpointStart.
    Assert.Equal("(1,4)", PlayerPrefs.GetString("checkpointStart"));
    // The monsters' phase goes on in the turn the checkpoint is met.
    Assert.Equal(new Pos(1, 3), skull.pos);
    Game.Run("down");
    // After this turn the player is inactive. Some 100 frames later, Main reloads with the player
    // back on the checkpoint.
    Assert.False(Game.player.active);
    Game.Run("frames 100");
    Assert.Equal("Main", Game.scene);
    Assert.True(Game.player.active);
    Assert.Equal(new Pos(1, 4), Game.player.pos);
  }

  [Fact]
  public void APushOntoACheckpointEndsTheMonstersPhaseOnce() {
    Game.Level(Game.ROOM + @"
  - {id: Checkpoint, at: [3, 4]}
  - {id: SkeletonPush, at: [1, 4]}");
    // The push statue at (1, 4) shoves the player from (2, 4) onto the checkpoint at (3, 4). The
    // controller must then be back in NORMAL rather than left inside the monsters' phase.
    Game.Run("down");
    Assert.Equal(new Pos(3, 4), Game.player.pos);
    Assert.Equal("(3,4)", PlayerPrefs.GetString("checkpointStart"));
    Assert.Equal(GameController.State.NORMAL, Game.gc.state);
  }

  [Fact]
  public void ReachingTheExitCompletesTheLevelAndGoesOn() {
    // Replacing [5, 1] with [2, 3] puts the exit one step above the start.
    Game.Level(Game.ROOM.Replace("[5, 1]", "[2, 3]"));
    Game.Run("up", "frames 60");
    // After 60 frames the first level's pref is 2 and the next level's is 1, selectedLevelN has
    // moved on to 1, and Main is loaded again.
    Assert.Equal(2, PlayerPrefs.GetInt("TUTORIAL" + LevelSelectUI.LEVELS[0]));
    Assert.Equal(1, PlayerPrefs.GetInt("TUTORIAL" + LevelSelectUI.LEVELS[1]));
    Assert.Equal(1, GameController.selectedLevelN);
    Assert.Equal("Main", Game.scene);
  }

  [Fact]
  public void TheLastLevelOfAPackGoesToCongrats() {
    // The level is loaded as LEVELS[9], so finishing it leads to Congrats instead of another
    // level.
    Game.Level(Game.ROOM.Replace("[5, 1]", "[2, 3]"), LevelSelectUI.LEVELS[9]);
    Game.Run("up", "frames 60");
    Assert.Equal("Congrats", Game.scene);
  }
}
