using UnityEngine;
using Xunit;

public class FlowTests {
  [Fact]
  public void IntroGoesToTitleOnAnyKey() {
    Game.Start("Intro");
    Game.Run("frames 5");
    Assert.Equal("Intro", Game.scene);
    Game.Run("any");
    Assert.Equal("Title", Game.scene);
  }
}
