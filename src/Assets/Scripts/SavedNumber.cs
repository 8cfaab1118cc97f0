using UnityEngine;

// A number kept in PlayerPrefs under its key, read through n.
public class SavedNumber {
  public string key;
  public int n;

  public SavedNumber(string key) {
    this.key = key;
    n = PlayerPrefs.GetInt(key, 0);
  }

  public void Set(int value) {
    n = value;
    PlayerPrefs.SetInt(key, value);
  }
}
