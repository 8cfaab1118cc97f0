using UnityEngine;
using UnityEngine.EventSystems;

// A swipe on the screen gives its direction in swipe for one frame.
public class SwipePlate : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
  public static Tile.Dir swipe;
  Vector2 down;

  public void OnPointerDown(PointerEventData data) {
    down = data.position;
  }

  public void OnPointerUp(PointerEventData data) {
    Vector2 d = data.position - down;
    if (d.magnitude < Player.SWIPE_TOLERANCE) return;
    if (Mathf.Abs(d.x) > Mathf.Abs(d.y)) swipe = d.x > 0 ? Tile.Dir.RIGHT : Tile.Dir.LEFT;
    else swipe = d.y > 0 ? Tile.Dir.UP : Tile.Dir.DOWN;
  }

  void LateUpdate() {
    swipe = Tile.Dir.NONE;
  }
}
