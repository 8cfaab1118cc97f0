using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServicesTests {
  [Fact]
  public void TheAdsConfigIsReadFromTheMakersServer() {
    Game.Start("Intro");
    Game.Run("frames 2");
    Assert.Equal(0, AdsManager.instance.GetCurrentSession());
    Assert.Equal(1, PlayerPrefs.GetInt("sessionNumber"));
    Assert.True(GameServices.useAppleAds);
    Assert.False(AdsManager.instance.forceCrossPromotion);
    GameServices.useAppleAds = false;

    Game.Restart("Intro");
    Game.Run("frames 2");
    // The second launch is session 1, and in it forceCrossPromotion is on.
    Assert.Equal(1, AdsManager.instance.GetCurrentSession());
    Assert.True(AdsManager.instance.forceCrossPromotion);
    Game.Run("any");
    Assert.Equal("Title", Game.scene);
    Assert.NotNull(AdsManager.instance);
  }

  [Fact]
  public void CrossPromotionLoadsItsSlotsAndPicksThePopupBySession() {
    Game.Start("Intro");
    Game.Run("frames 3");
    CrossPromotion cp = CrossPromotion.instance;
    Assert.Equal(new[] { "http://www.gamestudio.example/games/game1", "http://www.gamestudio.example/games/game2" },
      cp.units.Select(u => u.url));
    Assert.Equal(120, cp.units[0].image.width);
    Assert.Null(cp.popupAd);

    Game.Restart("Intro");
    Game.Run("frames 3");
    // Session 1 takes the first slot as its popup and session 2 the second, while session 0 had
    // none.
    Assert.Equal(CrossPromotion.instance.units[0], CrossPromotion.instance.popupAd);
    Game.Restart("Intro");
    Game.Run("frames 3");
    Assert.Equal(CrossPromotion.instance.units[1], CrossPromotion.instance.popupAd);

    CrossPromotion.instance.OpenMoreRalnozo();
    Assert.True(Game.Said("open URL: http://www.gamestudio.example/"));
  }

  [Fact]
  public void WithoutTheServerBothKeepTheirDefaultsAndTheGameGoesOn() {
    Game.Start("Title");
    WWW.root = Path.Combine(Path.GetTempPath(), "no-such-server");
    GameServices.useAppleAds = false;
    Game.Restart("Intro");
    Game.Run("frames 3");
    Assert.False(GameServices.useAppleAds);
    Assert.Empty(CrossPromotion.instance.units);
    Game.Run("any");
    Assert.Equal("Title", Game.scene);
  }

  [Fact]
  public void AchievementsAreReportedOnceEach() {
    Game.Start("Main", GameController.Mode.ENDLESS);
    Game.Run("frames 2");
    // Three rooms report ROCKYS, and unlocking it again adds no second entry.
    for (int i = 0; i < 3; i++) Room.IncrementRoom();
    Assert.Contains("IOS_ACHIEVEMENT_ID_ROCKYS", GameServices.achievements);
    Achievements.Unlock(Achievements.ID.ROCKYS);
    Assert.Single(GameServices.achievements);
  }
}
