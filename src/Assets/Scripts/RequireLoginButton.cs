using UnityEngine;
using UnityEngine.UI;

// A button that needs the player signed in: once signed in it does Pressed, else it asks to sign in.
public abstract class RequireLoginButton : MonoBehaviour {
  void Awake() {
    GetComponent<Button>().onClick.AddListener(OnClick);
  }

  public void OnClick() {
    if (GameServices.IsPlayerSignedIn()) Pressed();
    else GooglePlaySignInListener.SignIn();
  }

  public abstract void Pressed();
}
