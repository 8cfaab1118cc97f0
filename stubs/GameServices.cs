// Stand-in for the GameServices plugin (ads, in-app purchase, leaderboards, achievements, sign-in,
// share, analytics). Ads: nothing is ever loaded. Purchase: nothing is ever bought. Sign-in: never signed
// in. The rest keep what they are given; a share or a purchase asked for is said on standard output.
using System.Collections.Generic;
using UnityEngine;

public static class GameServices {
  public enum SocialServices { Generic }

  public static List<string> achievements = new List<string>();
  public static Dictionary<string, int> scores = new Dictionary<string, int>();
  public static List<string> events = new List<string>();
  public static List<string> adUnits = new List<string>();
  public static string[] products;
  public static string analyticsId;
  public static bool useAppleAds;

  public static void FetchInAppProducts(string[] productIds) { products = productIds; }
  public static void RemoveAdsInApp() { Host.Say("purchase: remove ads (not bought)"); }

  public static void LoadAd(string unitId) { adUnits.Add(unitId); }
  public static void LoadVideoAd(string gameId) { adUnits.Add(gameId); }
  public static bool IsAdLoaded() { return false; }
  public static void ShowAd() { }
  public static void UseAppleAds() { useAppleAds = true; }

  public static bool IsPlayerSignedIn() { return false; }
  public static void GooglePlayServicesUserSignIn() { }
  public static void ForceSignOut() { }

  public static void ReportAchievement(string id) { achievements.Add(id); }
  public static void ShowAchievements() { }
  public static void SubmitScore(string leaderboard, int score) { scores[leaderboard] = score; }

  public static void SocialShare(SocialServices service, string message) { Host.Say("share: " + message); }
  public static void StartGoogleAnalytics(string id) { analyticsId = id; }
  public static void TrackEvent(string category, string action, string label) { events.Add(category + ": " + action); }
  public static bool IsAppInstalled(string app) { return false; }
}

// Stand-in for the Game Center plugin's singleton.
public class GameCenterSingleton {
  static GameCenterSingleton instance;
  public static GameCenterSingleton Instance {
    get {
      if (instance == null) instance = new GameCenterSingleton();
      return instance;
    }
  }
}

// Stand-in for the Google Play sign-in listener: sign-in never succeeds here.
public static class GooglePlaySignInListener {
  public static bool sessionSignIn;
  public static void Init() { }
  public static bool CanSignInUser() { return false; }
  public static void SignIn() {
    Host.Say("sign-in: not signed in");
  }
}
