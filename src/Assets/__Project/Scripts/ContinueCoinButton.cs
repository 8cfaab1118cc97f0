/*
 * Moves the digits of an attached ScoreUI between two offsets as the pointer enters and leaves the
 * button, then redraws them. A disabled button keeps its current offset. Pointer down and up are
 * accepted but do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class ContinueCoinButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler {

    public static Vector3 numOffset = new Vector3(11.5f, 1.5f);
    public static Vector3 numOffsetRollover = new Vector3(11.5f, -0.5f);
    
    public bool over;
    public bool disabled;

    public ScoreUI num;

    void UpdateOver() {
        if (disabled) return;
        
        if (over)
            num.offset = numOffsetRollover;
        else
            num.offset = numOffset;
        
        num.UpdateDigits();
    }

    public void OnPointerEnter(PointerEventData data) {
        over = true;
        UpdateOver();
    }
    
    public void OnPointerDown(PointerEventData data) {
    
    }
    
    public void OnPointerExit(PointerEventData data) {
        over = false;
        UpdateOver();
    }

    public void OnPointerUp(PointerEventData data) {
    
    }

}
