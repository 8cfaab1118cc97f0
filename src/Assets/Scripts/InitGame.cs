/*
 * Detects the runtime platform, records it, and picks the leaderboard IDs for it; on the first
 * call only, Go also sets up the game's subsystems, frame pacing, the store, sign-in and
 * analytics. Later calls repeat only the platform detection and CameraControl.Init. The other
 * methods read the stored platform, so Go should run before them: until then, platform reports
 * IOS.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class InitGame
{
	public const int TIME_UNIT = 60;

	public const int UPDATE = 2;

	public static string GOOGLE_LEADERBOARD = "YOUR_GOOGLE_LEADERBOARD_ID";

	public static string IOS_LEADERBOARD = "com.ralnozo.rustbucket.highscore";

	public static string GOOGLE_PAID_LEADERBOARD = "YOUR_GOOGLE_PAID_LEADERBOARD_ID";

	public static string IOS_PAID_LEADERBOARD = "com.ralnozo.rustbucket.highscoregold";

	public static string WEB_LEADERBOARD = "url for high score board";

	/// <summary>
	/// Go fills these on Android and iOS; on WEB they stay empty.
	/// </summary>
	public static string LEADERBOARD_ID = string.Empty;

	public static string LEADERBOARD_PAID_ID = string.Empty;

	public static bool initialized;

	public static Vector2 WEB_SIZE = new Vector2(640f, 1136f);

	private static InitGame.Platform _platform = InitGame.Platform.IOS;

	public static bool loadedAds;

	public static InitGame.Platform platform
	{
		get
		{
			return _platform;
		}
	}

	public static void Go(GameObject transitionPrefab)
	{
		RuntimePlatform platform = Application.platform;
		// Any platform other than Android and iPhone, including the editor and desktop, is treated
		// as WEB and leaves the leaderboard IDs unchanged.
		if (platform == RuntimePlatform.Android)
		{
			_platform = InitGame.Platform.ANDROID;
			LEADERBOARD_ID = GOOGLE_LEADERBOARD;
			LEADERBOARD_PAID_ID = GOOGLE_PAID_LEADERBOARD;
		}
		else if (platform != RuntimePlatform.IPhonePlayer)
		{
			_platform = InitGame.Platform.WEB;
		}
		else
		{
			_platform = InitGame.Platform.IOS;
			LEADERBOARD_ID = IOS_LEADERBOARD;
			LEADERBOARD_PAID_ID = IOS_PAID_LEADERBOARD;
		}
		// Runs on every call, unlike the guarded block below.
		CameraControl.Init();
		if (!InitGame.initialized)
		{
			Achievements.Init(new string[0]);
			Tile.InitRotationConstants();
			Actor.InitFade();
			InitGame.initialized = true;
			Rng.Init(0u);
			SoundManager.Init();
			LevelSelectUI.InitLevels();
			GameController.InitScores();
			// Waiting for every second vertical blank gives 30 frames per second on a 60 Hz
			// display, which matches the target rate.
			QualitySettings.vSyncCount = 2;
			Application.targetFrameRate = 30;
			TransitionCanvas.prefab = transitionPrefab;
			if (GameCenterSingleton.Instance == null)
			{
			}
			// Store products, sign-in and analytics are set up only on the two mobile platforms.
			if (InitGame.platform == InitGame.Platform.ANDROID || InitGame.platform == InitGame.Platform.IOS)
			{
				string[] productIds = new string[]
				{
					"com.ralnozo.rustbucket.removeads",
					"com.ralnozo.rustbucket.buycoin1",
					"com.ralnozo.rustbucket.buycoin2",
					"com.ralnozo.rustbucket.buycoin3"
				};
				GameServices.FetchInAppProducts(productIds);
				if (InitGame.platform == InitGame.Platform.ANDROID)
				{
					GooglePlaySignInListener.Init();
					// If the user can be signed in, sign in now and mark this session; otherwise
					// only query the sign-in state.
					if (GooglePlaySignInListener.CanSignInUser())
					{
						GameServices.GooglePlayServicesUserSignIn();
						GooglePlaySignInListener.sessionSignIn = true;
					}
					else
					{
						GameServices.IsPlayerSignedIn();
					}
				}
				GameServices.StartGoogleAnalytics("YOUR_GOOGLE_ANALYTICS_ID");
			}
		}
	}

	public static void InitGoogleServicesButton(Button b)
	{
		if (InitGame.platform != InitGame.Platform.ANDROID)
		{
			// Disabling both the component and its image makes the button inert and hidden.
			b.enabled = false;
			b.image.enabled = false;
		}
		else
		{
			b.onClick.AddListener(delegate()
			{
				InitGame.ToggleGoogleSignIn();
			});
		}
	}

	public static void ToggleGoogleSignIn()
	{
		if (GameServices.IsPlayerSignedIn())
		{
			GameServices.ForceSignOut();
		}
		else
		{
			GooglePlaySignInListener.SignIn();
		}
	}

	public static void LoadAds()
	{
		// The flag makes repeat calls no-ops, even on WEB, which loads nothing.
		if (InitGame.loadedAds)
		{
			return;
		}
		InitGame.loadedAds = true;
		// On iOS a video ad is loaded in addition to the regular ad below.
		if (InitGame.platform == InitGame.Platform.IOS)
		{
			GameServices.LoadVideoAd("YOUR_VIDEO_AD_GAME_ID");
		}
		if (InitGame.platform == InitGame.Platform.ANDROID)
		{
			GameServices.LoadAd("YOUR_ANDROID_AD_UNIT_ID");
		}
		else if (InitGame.platform == InitGame.Platform.IOS)
		{
			GameServices.LoadAd("YOUR_IOS_AD_UNIT_ID");
		}
	}

	public enum Platform
	{
		IOS,
		ANDROID,
		WEB
	}
}
