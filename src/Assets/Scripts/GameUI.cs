using UnityEngine;
using UnityEngine.UI;

// The HUD: the weapon panel with its charges, the coins and the room count.
public class GameUI : MonoBehaviour {
  public const int FLASH_FRAMES = 8;

  public Image weaponPanel;
  public Image weaponIcon;
  public ScoreUI charges;
  public ScoreUI coins;
  public ScoreUI rooms;
  public int flash;

  public void SelectWeapon(Weapon.Type type, int charges, bool flash) {
    weaponIcon.sprite = Weapon.GetSprite(type);
    SetWeaponCharge(charges, flash);
  }

  // Only a weapon with charges shows them.
  public void SetWeaponCharge(int n, bool flash) {
    charges.visible = n > 0;
    charges.value = n;
    if (flash) WeaponPanelFlash();
  }

  public void WeaponPanelFlash() {
    flash = FLASH_FRAMES;
  }

  void Update() {
    if (flash == 0) return;
    flash--;
    weaponPanel.color = (flash & 2) != 0 ? Tile.HIDE_COL : Tile.SHOW_COL;
  }
}
