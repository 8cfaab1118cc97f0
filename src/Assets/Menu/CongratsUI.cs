/*
 * Runs the level-complete screen: plays the fanfare, unlocks an achievement, and on Next moves to
 * the following level, or back to the title after the last one.
 */
using UnityEngine;
using UnityEngine.UI;


public class CongratsUI : MonoBehaviour {

	public Image backPanel;
	public Sprite altPanelSprite;

	public Button nextButton;

	void Awake () {
		
		CameraControl.SetCameraOrthographic();
		
		SoundManager.PlayMusic("win-fanfare1", 0.0f);

		nextButton.onClick.AddListener( () => {

			SoundManager.UIBackButtonSound();
		});
		
		// Levels before the first pack boundary earn GRADUATE; later ones switch to the alternate
		// panel art and earn KING.
		if(GameController.selectedLevelN < LevelSelectUI.LEVELS_PER_PACK) {

			Achievements.Unlock(Achievements.ID.GRADUATE);

		} else {

			backPanel.sprite = altPanelSprite;

			Achievements.Unlock(Achievements.ID.KING);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// escape is next
		if (Input.GetKeyDown(KeyCode.Escape)) OnPressNext();
	}

	//--------------------------
	// Callbacks
	//--------------------------
	public void OnPressNext(){

		// Comparing with the last index of LEVELS means only the final level returns to the title.
		if(GameController.selectedLevelN ==  LevelSelectUI.LEVELS.Length - 1)
		{
			TransitionCanvas.ToScene("Title");
		}
		else
		{
			LevelSelectUI.NextLevel();
		}
	}

	public void OnPressShare()
	{
		string message = "I beat Rust Bucket's tutorial! http://www.gamestudio.example ";
		GameServices.SocialShare(GameServices.SocialServices.Generic, message);
	}
}
