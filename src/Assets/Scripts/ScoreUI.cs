/*
 * Draws _value as a row of digit Images. Setting value, visible or the sprites reruns
 * UpdateDigits. UpdateDigits grows the Image list when needed and sizes the enabled digits, then
 * centres them on offset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// A number drawn in digit sprites: one Image a digit, centred on offset.
public class ScoreUI : MonoBehaviour {
  public const float TRACKING = 1f;

  public Sprite[] sprites;
  public Vector3 offset;
  public List<Image> digits = new List<Image>();
  int _value;
  bool _visible = true;

  public bool visible {
    get { return _visible; }
    set {
      _visible = value;
      UpdateDigits();
    }
  }

  public int value {
    get { return _value; }
    set {
      _value = value;
      UpdateDigits();
    }
  }

  public void SetSprites(Sprite[] s) {
    sprites = s;
    UpdateDigits();
  }

  public void UpdateDigits() {
    string s = "" + _value;
    // Images are only ever added; a shorter number disables the extra ones.
    while (digits.Count < s.Length) {
      GameObject obj = new GameObject("digit" + digits.Count);
      obj.transform.SetParent(transform, false);
      digits.Add(obj.AddComponent<Image>());
    }
    // Starting at -TRACKING counts one gap fewer than digits: three 5-wide digits give -1 + 3 * 6
    // = 17.
    float width = -TRACKING;
    for (int i = 0; i < digits.Count; i++) {
      Image d = digits[i];
      d.enabled = visible && i < s.Length && sprites != null;
      if (!d.enabled) continue;
      // The digit character minus '0' picks the sprite, so sprites needs all ten.
      d.sprite = sprites[s[i] - '0'];
      width += d.sprite.rect.width + TRACKING;
    }
    // With width 17 and offset.x 0, x starts at -8.5, placing the centres at -6, 0 and 6.
    float x = offset.x - width * 0.5f;
    for (int i = 0; i < digits.Count; i++) {
      Image d = digits[i];
      if (!d.enabled) continue;
      float w = d.sprite.rect.width;
      d.transform.localPosition = new Vector3(x + w * 0.5f, offset.y, offset.z);
      d.rectTransform.sizeDelta = new Vector2(w, d.sprite.rect.height);
      x += w + TRACKING;
    }
  }
}
