/*
 * Plays every level from the level select with the winning moves read from levels.txt, after
 * setting each level's TUTORIAL key to 1 in the save. The file must hold one line per entry of
 * LEVELS, in the same order, and each level must end marked completed.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AllLevelsTests {
  // levels.txt: a level's name, then the moves that win it (u, d, l, r; w waits 60 frames).
  [Fact]
  public void EachLevelStartsFromItsButtonAndCanBeWalkedToItsExit() {
    Game.Start("Title");
    foreach (string name in LevelSelectUI.LEVELS) PlayerPrefs.SetInt("TUTORIAL" + name, 1);
    string[] lines = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "levels.txt"));
    Assert.Equal(LevelSelectUI.LEVELS.Length, lines.Length);
    for (int i = 0; i < lines.Length; i++) {
      string[] parts = lines[i].Split(':');
      Assert.Equal(LevelSelectUI.LEVELS[i], parts[0]);
      SceneManager.LoadScene("LevelSelect");
      // Button names count from 1 and selectedLevelN from 0, so level1 selects index 0.
      Game.Run("click level" + (i + 1));
      Assert.Equal(i, GameController.selectedLevelN);
      foreach (string move in parts[1].Split(' ', System.StringSplitOptions.RemoveEmptyEntries)) {
        Game.Run(move == "w" ? "frames 60" : move == "u" ? "up" : move == "d" ? "down" : move == "l" ? "left" : "right");
      }
      Assert.True(LevelSelectUI.Completed(parts[0]), parts[0] + " not won");
    }
  }
}
