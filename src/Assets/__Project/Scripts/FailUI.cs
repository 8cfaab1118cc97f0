/*
 * Drives the end-of-game screen. Awake sets up the camera, music, corner buttons and click sounds,
 * and adapts the buttons to the platform. Start fills in scores from GameController and submits
 * both leaderboard values. Public handlers and keyboard keys move to other scenes through
 * TransitionCanvas, share a result message, or forward to CrossPromotion and GameServices.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class FailUI : MonoBehaviour {

    public Button shareButton, retryButton, removeAdsButton, ralnozoButton, backButton, cogButton, leaderboardButton;

    [Space(4)]
    public ScoreUI roomScore;
    public ScoreUI roomBest;
    public ScoreUI coinScore;
    public ScoreUI coinBest;
    public ScoreUI totalCoins;
    
    [Space(4)]
    public Sprite[] roomScoreGoldNums;

    [Space(4)]
    public Sprite googleShareUp, googleShareOver;


    void Awake() {
        CameraControl.SetCameraOrthographic();
    
        SoundManager.PlayMusic("endless-fanfare", 0.0f, false);
        
        CameraControl.FitCameraSize(gameObject, 0.0f);
        
        CameraControl.TuckToCorner(cogButton.image, CameraControl.Corner.TR, 5.0f);
        CameraControl.TuckToCorner(backButton.image, CameraControl.Corner.TL, 5.0f);

        // The back button is left out of this list because it gets the back sound instead of the
        // normal click.
        List<Button> buttons = new List<Button>();
        buttons.Add(shareButton);
        buttons.Add(retryButton);
        buttons.Add(removeAdsButton);
        buttons.Add(cogButton);
        buttons.Add(ralnozoButton);
        
        SoundManager.AddUIButtonSound(buttons);
        
        backButton.onClick.AddListener(delegate() {
            SoundManager.UIBackButtonSound();
        });
        
        // Paid games draw the room score with the gold digit sprites.
        if (GameController.paidGame) {
            roomScore.sprites = roomScoreGoldNums;
        }
        
        switch (InitGame.platform) {
            case InitGame.Platform.WEB:
                // The web build hides share, remove-ads and more-games, and moves the leaderboard
                // button to x = 0 in its parent.
                shareButton.image.enabled = shareButton.enabled = false;
                removeAdsButton.image.enabled = removeAdsButton.enabled = false;
                ralnozoButton.image.enabled = ralnozoButton.enabled = false;
                Vector3 v = leaderboardButton.transform.localPosition;
                v.x = 0.0f;
                leaderboardButton.transform.localPosition = v;
                break;
            case InitGame.Platform.ANDROID:
                shareButton.image.sprite = googleShareUp;
                SpriteState spriteState = shareButton.spriteState;
                // Inside the ANDROID case this comparison is false, so the highlighted state gets
                // no sprite and only the pressed state uses googleShareOver.
                spriteState.highlightedSprite = InitGame.platform == InitGame.Platform.WEB ? googleShareOver : null;
                spriteState.pressedSprite = googleShareOver;
                shareButton.spriteState = spriteState;
                break;
        }
    }
    
    void Start() {
        roomScore.value = GameController.roomScore;
        coinScore.value = GameController.coins;
        coinBest.value = GameController.coinsBest.n;
        totalCoins.value = GameController.totalCoins.n;
        
        // Both leaderboards receive their stored best each time, whichever mode was played; only
        // the displayed best depends on paidGame.
        GameServices.SubmitScore(InitGame.LEADERBOARD_PAID_ID, GameController.roomPaidBest.n);
        GameServices.SubmitScore(InitGame.LEADERBOARD_ID, GameController.roomBest.n);
        
        if (GameController.paidGame) {
            roomBest.value = GameController.roomPaidBest.n;
        } else {
            roomBest.value = GameController.roomBest.n;
        }
    }
    
    void Update() {
        // Space and Escape mirror the retry and back buttons.
        if (Input.GetKeyDown(KeyCode.Space)) { // retry
            OnPressRetry();
        } else if (Input.GetKeyDown(KeyCode.Escape)) { // back
            OnPressBack();
        }
    }
    
    public void OnPressBack() {
        TransitionCanvas.ToScene("ModeSelect", null, TransitionCanvas.Mode.SLIDE);
    }
    
    public void OnPressCog() {
        // Records the current scene so the settings screen can return here.
        SettingsUI.backButtonScene = SceneManager.GetActiveScene().name;
        TransitionCanvas.ToScene("Settings", null, TransitionCanvas.Mode.SLIDE);
    }
    
    public void OnPressRetry() {
        TransitionCanvas.ToScene("Main", null, TransitionCanvas.Mode.SLIDE);
    }
    
    public void OnPressLevelSelect() {
        TransitionCanvas.ToScene("LevelSelect", null, TransitionCanvas.Mode.SLIDE);
    }
    
    public void OnPressShare() {
        string prefix = string.Empty;

        switch (GameController.mode) {
            case GameController.Mode.TUTORIAL:
                // The lookup holds zero-based positions, so 1 is added for the level number shown
                // to players. Modes other than these two share an empty message.
                prefix = "I'm stuck on level " + (LevelSelectUI.NUM_LOOKUP[GameController.selectedLevel.name] + 1);
                prefix += " in Rust Bucket! Send help! http://www.gamestudio.example ";
                break;
            case GameController.Mode.ENDLESS:
                prefix = "I got to room " + GameController.roomScore + " in Rust Bucket! http://www.gamestudio.example ";
                break;
        }

        GameServices.SocialShare(GameServices.SocialServices.Generic, prefix);
    }

    public void OnPressRalnozo() {
        CrossPromotion.instance.OpenMoreRalnozo();
    }
    
    public void OnPressRemoveAds() {
        GameServices.RemoveAdsInApp();
    }

}
