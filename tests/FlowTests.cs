/*
 * Drives the menus as a player would, through Game.Run's clicks, hovers and key presses, and
 * checks the active scene after each step. It covers the intro, the level select with saved
 * progress, settings and back, the congratulations screen with its achievements, the fail screen's
 * buttons and the sign-in asked for by achievements.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FlowTests {
  [Fact]
  public void IntroGoesToTitleOnAnyKey() {
    Game.Start("Intro");
    // Five frames alone don't leave the intro; any key then moves on to Title.
    Game.Run("frames 5");
    Assert.Equal("Intro", Game.scene);
    Game.Run("any");
    Assert.Equal("Title", Game.scene);
  }

  [Fact]
  public void TheLevelSelectShowsSavedProgressAndPlaysALevel() {
    // After an endless run, the mode select's levels button goes back to the tutorial levels.
    Game.Start("Title", GameController.Mode.ENDLESS);
    LevelSelectUI.CompleteLevel(LevelSelectUI.LEVELS[0]);
    PlayerPrefs.SetInt("lastPlayed", 12);
    Game.Run("click playButton", "click levelsButton");
    LevelButton done = Game.Find<LevelButton>("level1"), next = Game.Find<LevelButton>("level2");
    LevelButton locked = Game.Find<LevelButton>("level3"), pack = Game.Find<LevelButton>("level11");
    // Level 1 completed: level1 shows complete, level2 is unlocked and level3 locked; level11 also
    // shows unlocked.
    Assert.Equal(LevelButton.COMPLETE, done.state);
    Assert.Equal(LevelButton.UNLOCKED, next.state);
    Assert.Equal(LevelButton.UNLOCKED, pack.state);
    Assert.Equal(LevelButton.LOCKED, locked.state);
    Assert.Equal(2, next.num.value);
    Assert.False(locked.button.interactable);
    // A locked button shows none of its number's digits.
    Assert.DoesNotContain(locked.num.digits, d => d.enabled);
    Assert.Equal(1, Game.Find<Carousel>("carousel").page);
    Assert.False(Game.Find<Button>("googleButton").enabled);

    Game.Run("hover level2");
    // Hovering a button moves its number to numOffsetRollover; hovering another puts it back at
    // numOffset.
    Assert.Equal(LevelButton.numOffsetRollover, next.num.offset);
    Game.Run("hover level1");
    Assert.Equal(LevelButton.numOffset, next.num.offset);

    // Button.Click does nothing on a button that isn't interactable, so the locked level leaves
    // the scene unchanged.
    Game.Run("click level3");
    Assert.Equal("LevelSelect", Game.scene);
    Game.Run("click level2");
    Assert.Equal("Main", Game.scene);
    // level2 is index 1, which is also saved as lastPlayed in place of 12.
    Assert.Equal(1, GameController.selectedLevelN);
    Assert.Equal(1, PlayerPrefs.GetInt("lastPlayed"));
  }

  [Fact]
  public void TheLevelSelectGoesBackAndToTheSettings() {
    Game.Start("LevelSelect");
    Game.Run("escape");
    Assert.Equal("ModeSelect", Game.scene);
    Game.Run("click levelsButton", "click cogButton");
    Assert.Equal("Settings", Game.scene);
    // backButton returns to the scene Settings was opened from, LevelSelect; a second back goes on
    // to ModeSelect.
    Game.Run("click backButton");
    Assert.Equal("LevelSelect", Game.scene);
    Game.Run("click backButton");
    Assert.Equal("ModeSelect", Game.scene);
    Game.Run("click endlessButton");
    Assert.Equal("Main", Game.scene);
    Assert.Single(Room.rooms);
  }

  [Fact]
  public void CongratsGivesThePacksAchievementOnceAndGoesOn() {
    Game.Start("Title");
    GameController.selectedLevelN = 9;
    Game.Run("frames 2");
    // Outside a frame LoadScene loads at once; loading Congrats twice with selectedLevelN 9 still
    // gives the GRADUATE achievement only once.
    UnityEngine.SceneManagement.SceneManager.LoadScene("Congrats");
    UnityEngine.SceneManagement.SceneManager.LoadScene("Congrats");
    Assert.Equal(1, GameServices.achievements.Count(a => a.EndsWith("GRADUATE")));
    Game.Run("click shareButton");
    Assert.True(Game.Said("share: I beat Rust Bucket's tutorial!"));
    Game.Run("click nextButton");
    Assert.Equal("Main", Game.scene);
    // nextButton plays the level after the one just won, 10.
    Assert.Equal(10, GameController.selectedLevelN);

    // After the last level Congrats gives the KING achievement, and escape goes to Title.
    GameController.selectedLevelN = LevelSelectUI.LEVELS.Length - 1;
    UnityEngine.SceneManagement.SceneManager.LoadScene("Congrats");
    Assert.Contains(GameServices.achievements, a => a.EndsWith("KING"));
    Game.Run("escape");
    Assert.Equal("Title", Game.scene);
  }

  [Fact]
  public void TheFailScreenShowsTheScoresAndItsButtonsGoOn() {
    Game.Start("Title");
    PlayerPrefs.SetInt("coinsBest", 9);
    // InitScores, run after coinsBest 9 is saved, makes the fail screen's coinBest read 9.
    GameController.InitScores();
    GameController.roomScore = 4;
    GameController.coins = 7;
    UnityEngine.SceneManagement.SceneManager.LoadScene("Fail");
    Game.Run("frames 1");
    FailUI ui = Game.Find<FailUI>("FailUI");
    Assert.Equal(4, ui.roomScore.value);
    Assert.Equal(7, ui.coinScore.value);
    Assert.Equal(9, ui.coinBest.value);

    ui.OnPressRemoveAds();
    Assert.True(Game.Said("purchase: remove ads (not bought)"));
    Assert.False(GameController.paidGame);
    ui.OnPressRalnozo();
    Assert.True(Game.Said("open URL: http://www.gamestudio.example/"));
    GameController.mode = GameController.Mode.ENDLESS;
    ui.OnPressShare();
    Assert.True(Game.Said("share: I got to room 4 in Rust Bucket!"));

    // Settings opened from Fail returns to Fail on escape; escape on Fail then goes to ModeSelect.
    Game.Run("click cogButton");
    Assert.Equal("Settings", Game.scene);
    Game.Run("escape");
    Assert.Equal("Fail", Game.scene);
    Game.Run("escape");
    Assert.Equal("ModeSelect", Game.scene);
    UnityEngine.SceneManagement.SceneManager.LoadScene("Fail");
    Game.Run("click levelSelectButton");
    Assert.Equal("LevelSelect", Game.scene);
    // levelSelectButton also puts the mode back to TUTORIAL, set to ENDLESS above; space on Fail
    // starts Main.
    Assert.Equal(GameController.Mode.TUTORIAL, GameController.mode);
    UnityEngine.SceneManagement.SceneManager.LoadScene("Fail");
    Game.Run("space");
    Assert.Equal("Main", Game.scene);
  }

  [Fact]
  public void AchievementsAskToSignIn() {
    Game.Start("Settings");
    Game.Run("click achievementsButton");
    Assert.True(Game.Said("sign-in: not signed in"));
  }
}
