using UnityEngine;
using UnityEngine.UI;

// The settings screen: back, by its button or Escape, goes to the scene that opened it.
public class SettingsUI : MonoBehaviour {
  public static string backButtonScene = "Title";

  public Button backButton;

  void Awake() {
    CameraControl.SetCameraOrthographic();
    CameraControl.TuckToCorner(backButton.image, CameraControl.Corner.TL);
    backButton.onClick.AddListener(SoundManager.UIBackButtonSound);
  }

  void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) OnPressBack();
  }

  public void OnPressBack() {
    TransitionCanvas.ToScene(backButtonScene);
  }
}
