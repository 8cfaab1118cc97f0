using UnityEngine;
using UnityEngine.UI;

// A popup over the game: the pay wall (too few coins, closes) or the offer to continue a run for coins.
public class PopUp : MonoBehaviour {
  public enum ID { PAY_WALL, CONTINUE }

  public static PopUp activePopUp;

  public ID id;
  public Button yesButton;
  public Button noButton;

  public static PopUp CreatePopUp(ID id, Transform parent) {
    GameObject obj = new GameObject("popUp" + id);
    obj.AddComponent<RectTransform>();
    obj.transform.SetParent(parent, false);
    PopUp p = obj.AddComponent<PopUp>();
    p.id = id;
    if (id == ID.CONTINUE) {
      p.yesButton = p.AddButton("continueButton");
      p.noButton = p.AddButton("giveUpButton");
    } else {
      p.noButton = p.AddButton("closeButton");
      p.noButton.onClick.AddListener(p.Close);
    }
    activePopUp = p;
    return p;
  }

  Button AddButton(string name) {
    GameObject obj = new GameObject(name);
    obj.transform.SetParent(transform, false);
    obj.AddComponent<Image>();
    Button b = obj.AddComponent<Button>();
    SoundManager.AddUIButtonSound(b);
    return b;
  }

  // The continue button shows its price; it is disabled when the coins are short.
  public void SetPrice(int price, bool disabled) {
    ContinueCoinButton coin = yesButton.gameObject.AddComponent<ContinueCoinButton>();
    GameObject num = new GameObject("price");
    num.transform.SetParent(yesButton.transform, false);
    coin.num = num.AddComponent<ScoreUI>();
    coin.num.sprites = Lib.inst.roomDigits.ToArray();
    coin.num.offset = ContinueCoinButton.numOffset;
    coin.num.value = price;
    coin.disabled = disabled;
  }

  public void Close() {
    if (activePopUp == this) activePopUp = null;
    Destroy(gameObject);
  }
}
