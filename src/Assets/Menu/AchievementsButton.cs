/*
 * Opens the GameServices achievements screen when the inherited button is pressed.
 */
using UnityEngine;

public class AchievementsButton : RequireLoginButton {

	public override void Pressed () {

		GameServices.ShowAchievements();
	}
}
