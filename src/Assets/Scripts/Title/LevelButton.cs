/*
 * A level-select button. Setup reads the level's lock state from PlayerPrefs, then shows either a
 * locked sprite or a numbered button using one of three random sprite pairs, and starts the level
 * on click. Pointer enter and exit swap the number's offset and redraw the digits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    // button image state 
    public const int LOCKED = 0;
    public const int UNLOCKED = 1;
    public const int COMPLETE = 2;

    // display offsets
    public static Vector3 numOffset = new Vector3(0, 1);
    public static Vector3 numOffsetRollover;

    // static ref to gameController
    public static GameController gc;

    public int state; // from save data
    public int n;
    public Button button;
    public ScoreUI num;
    public bool over;

    public void Setup(int levelNum, Sprite[] sprites, LevelSelectUI select)
    {
        n = levelNum;
        string name = LevelSelectUI.LEVELS[n];
        // The key is the current mode name plus the level name. The default, used when nothing is
        // saved, is UNLOCKED only for the first level.
        state = PlayerPrefs.GetInt(LevelSelectUI.currentMode + name, (levelNum == 0) ? UNLOCKED : LOCKED);        // level is locked if we haven't played it

        if (sprites != null)
        {
            num.SetSprites(sprites);
        }

        SpriteState spriteState = button.spriteState;

        switch (state)
        {
            // A locked level hides its number and cannot be clicked.
            case LOCKED: // locked
                num.visible = false;
                button.interactable = false;
                button.image.sprite = select.locked;
                break;
            case UNLOCKED: // unlocked
            case COMPLETE: // complete
                num.offset = numOffset;
                num.value = levelNum + 1;
                // One random index picks matching up and over sprites; upSprites and overSprites
                // each need at least 3 entries.
                int r = Rng.GetInt(3);
                // The hover sprite is used only on the WEB platform; elsewhere only the pressed
                // state shows the over sprite.
                spriteState.highlightedSprite = (InitGame.platform == InitGame.Platform.WEB) ? select.overSprites[r] : null;
                spriteState.pressedSprite = select.overSprites[r];
                button.spriteState = spriteState;
                button.image.sprite = select.upSprites[r];
                break;
        }

        // add sound
        SoundManager.AddUIButtonSound(button);

        // listen to event
        button.onClick.AddListener(() =>
        {
            OnPress();
        });
    }

    void Update()
    {
    }

    public void OnPress()
    {
        LevelSelectUI.PlayLevel(n);
    }

    void UpdateOver()
    {
        if (over)
        {
            num.offset = numOffsetRollover;
        }
        else
        {
            num.offset = numOffset;
        }
        // Digits are redrawn so that the new offset takes effect at once.
        num.UpdateDigits();
    }

    public void OnPointerEnter(PointerEventData data)
    {
        over = true;
        UpdateOver();
    }

    public void OnPointerDown(PointerEventData data)
    {   
    }

    public void OnPointerExit(PointerEventData data)
    {
        over = false;
        UpdateOver();
    }

    public void OnPointerUp(PointerEventData data)
    {
    }
}
