/*
 * Level-select screen, plus static helpers for level progress. Progress is stored in PlayerPrefs
 * under mode name plus level name, with the values LOCKED, UNLOCKED or COMPLETE. InitLevels must
 * run before CompleteLevel or PlayLevel, because it fills the name-to-asset and name-to-index
 * maps. PlayLevel hands the chosen TextAsset to GameController and moves to the "Main" scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;   // for loading level
using UnityEngine.UI;

public class LevelSelectUI : MonoBehaviour
{
    // button image state 
    public const int LOCKED = 0;
    public const int UNLOCKED = 1;
    public const int COMPLETE = 2;

    /// <summary>
    /// Levels are grouped in packs of ten; a level's carousel page is its index divided by this.
    /// </summary>
    public const int LEVELS_PER_PACK = 10;

    public Sprite[] numberSprites;
    public Sprite[] upSprites;
    public Sprite[] overSprites;
    public Button cogButton;
    public Button backButton;
    public Button googleServicesButton;
    public List<LevelButton> levels;
    public Carousel carousel;
    [HideInInspector] public static LevelSelectUI inst;

    [Space(4)]
    public Sprite locked;

    /// <summary>
    /// Keyed by TextAsset name, so every entry in LEVELS must match an asset name under
    /// Levels/packN.
    /// </summary>
    public static Dictionary<string, TextAsset> DATA_LOOKUP;
    public static Dictionary<string, int> NUM_LOOKUP;

    public static string[] LEVELS = new string[] {"ann1 basic movement", "ann2 attack and switches", "ann3 flames and skull intro", "ann4 pigs and villagers", "ann5 harder skulls and flames", "ann6 statue fireball pressure", "ann7 ally", "max8 spiders", "max9 statues", "max10 arena",
                                        // gentle introduction (tip trick reveal) 10
                                        "1-teleporters", "2-squids-dressed", "3-intro-tall-slime", "4-teleporters-skulls", "5-bunched-centipedes", "6-woodblock", "7-squids-n-octos", "8-woodblock-hard", "9-keyshield", "10-chess-dressed", 
                                        "axe_tutorial_dressed", "hammer-tutorial-dressed", "bow_tutorial_dressed", "magic-tile-tutorial-dressed", "pushy-dressed", "dagger_tutorial_dressed",
                                        "woodkey-dressed", "dagger-hard_dressed", "bow_hard_dressed", "stupig-dressed"};

    void Awake()
    {
        inst = this;

        //preload intro music to reduce load time in the next scene.
        SoundManager.PlayMusic("rustintro");
        
        CameraControl.SetCameraOrthographic();
        CameraControl.TuckToCorner(cogButton.image, CameraControl.Corner.TR);
        CameraControl.TuckToCorner(backButton.image, CameraControl.Corner.TL);
        CameraControl.TuckToCorner(googleServicesButton.image, CameraControl.Corner.BL);

        // cog button sound
        List<Button> b = new List<Button>();
        b.Add(cogButton);
        SoundManager.AddUIButtonSound(b);

        // back button sound
        backButton.onClick.AddListener(() =>
        {
            SoundManager.UIBackButtonSound();
        });

        // init the google play services button
        InitGame.InitGoogleServicesButton(googleServicesButton);

        // The levels list needs at least as many buttons as LEVELS has names.
        for (int i = 0; i < LEVELS.Length; i++)
        {
            levels[i].Setup(i, numberSprites, this);
        }

        int lastPlayed = PlayerPrefs.GetInt("lastPlayed", -1);
        // Index 0 and the missing-save default of -1 both stay on the first page; for example, 23
        // / 10 opens page 2.
        if (lastPlayed > 0)
        {
            carousel.GotoPage(lastPlayed / LEVELS_PER_PACK, false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // escape key goes back to the mode select
        if (Input.GetKeyDown(KeyCode.Escape))
            OnPressBack();
    }

    public static void InitLevels()
    {
        DATA_LOOKUP = new Dictionary<string, TextAsset>();
        NUM_LOOKUP = new Dictionary<string, int>();
        TextAsset[] levelYAMLS = null;

        // Loads the pack1 to pack3 folders; an asset with a name used in an earlier pack replaces
        // the earlier entry.
        for (int pack = 1; pack <= 3; pack++) // NUMBER OF PACKS
        {
            levelYAMLS =
                Resources.LoadAll<TextAsset>("Levels/pack" + pack);
            for (int i = 0; i < levelYAMLS.Length; ++i)
            {
                DATA_LOOKUP[levelYAMLS[i].name] = levelYAMLS[i];
            }

        }

        for (int i = 0; i < LEVELS.Length; i++)
        {
            string name = LEVELS[i];

            NUM_LOOKUP[name] = i;

            // Always uses the TUTORIAL key, whatever the current mode.
            int saveData = PlayerPrefs.GetInt(GameController.Mode.TUTORIAL + LEVELS[i], LOCKED);
            if (i > 0 && Completed(LEVELS[i - 1]) && saveData == LOCKED)
            {
                PlayerPrefs.SetInt(GameController.Mode.TUTORIAL + LEVELS[i], UNLOCKED);
            }

            // Integer division rounds down to the first index of the pack, for example 13 gives
            // 10, so the first level of every pack is unlocked.
            int chapterStart = i / LEVELS_PER_PACK * LEVELS_PER_PACK;     // how many chapters deep
            Debug.Log(chapterStart + " " + (i == chapterStart));
            if (i == chapterStart && saveData == LOCKED)
            {
                PlayerPrefs.SetInt(GameController.Mode.TUTORIAL + LEVELS[i], UNLOCKED);
            }
        }
    }

    // set this level to complete and unlock next
    // returns true if this is the end of the chapter
    public static bool CompleteLevel(string name, GameController.Mode mode = GameController.Mode.TUTORIAL)
    {
        int saveData = PlayerPrefs.GetInt(mode + name, LOCKED);
        if (saveData != COMPLETE)
        {
            PlayerPrefs.SetInt(mode + name, COMPLETE);
        }

        // Requires InitLevels to have run; the indexer throws for a name not in LEVELS.
        int n = NUM_LOOKUP[name];
        if (n < LEVELS.Length - 1)
        {
            string nextName = LEVELS[n + 1];
            int nextLvl = PlayerPrefs.GetInt(mode + nextName, LOCKED);
            if (nextLvl < UNLOCKED)
            {
                PlayerPrefs.SetInt(mode + nextName, UNLOCKED);
            }
        }
        // True for the last level of a pack, for example index 9 gives 10 % 10 == 0.
        return ((n + 1) % LEVELS_PER_PACK == 0);
    }

    // do they have the current level complete and next level locked
    // (so that have just become unlocked)
    public static bool Skippable(string name, int n, GameController.Mode mode = GameController.Mode.TUTORIAL) 
    {
        // True only when this level is not complete and the next level exists and is still locked;
        // the last level always gives false.
        int saveData = PlayerPrefs.GetInt(mode + name, LOCKED);
        if (saveData >= COMPLETE)
        {
            return false;
        }

        if (n < LEVELS.Length - 1)
        {
            string nextName = LEVELS[n + 1];
            saveData = PlayerPrefs.GetInt(mode + nextName, LOCKED);
            if (saveData >= UNLOCKED)
            {
                return false;
            }
            return true;
        }
        return false;
    }

    public static bool Completed(string name, GameController.Mode mode = GameController.Mode.TUTORIAL)
    {
        int saveData = PlayerPrefs.GetInt(mode + name, LOCKED);
        if (saveData >= COMPLETE) 
        {
        return true;
        }
        return false;
    }

    public void UnlockLevels(GameController.Mode mode = GameController.Mode.TUTORIAL)
    {
        // Walks every loaded asset name, not just LEVELS, and raises only LOCKED entries to
        // UNLOCKED, so COMPLETE entries stay COMPLETE.
        foreach (string level in DATA_LOOKUP.Keys)
        {
            int saveData = PlayerPrefs.GetInt(mode + level, LOCKED);
            if (saveData == LOCKED) PlayerPrefs.SetInt(mode + level, UNLOCKED);
        }

    }

    public static void PlayLevel(int n, bool loadCheckpoint = false)
    {
        Map.firstPlay = !loadCheckpoint;
        Debug.Log("load checkpoint: " + loadCheckpoint + " level" + n);
        // The checkpoint start position is read only when resuming; otherwise the level counts as
        // a first play.
        if (loadCheckpoint)
        {
            Map.playerStart = Pos.Deserialize(PlayerPrefs.GetString("checkpointStart"));
        }
        Map.loadCheckpoint = loadCheckpoint;


        string name = LEVELS[n];
        GameController.selectedLevel = DATA_LOOKUP[name];
        GameController.selectedLevelN = n;
        TransitionCanvas.ToScene("Main");
        PlayerPrefs.SetInt("lastPlayed", n);
    }

    /// <summary>
    /// Forces TUTORIAL mode before loading.
    /// </summary>
    public static void SegueLevel(int n = 0, bool loadCheckpoint = false)
    {
        GameController.mode = GameController.Mode.TUTORIAL;
        PlayLevel(n, loadCheckpoint);
    }

    // confusing function used to put the player to the next level
    public static void NextLevel()
    {
        PlayLevel(GameController.selectedLevelN + 1);
    }

    public void OnPressBack()
    {
        TransitionCanvas.ToScene("ModeSelect");
    }

    public virtual void OnPressCog()
    {
        // Ignored while a transition is running; stores the current scene so that Settings can
        // return to it.
        if (TransitionCanvas.current == null)
        {
            SettingsUI.backButtonScene =  SceneManager.GetActiveScene().name;
            TransitionCanvas.ToScene("Settings");
        }
    }

    public static string currentMode
    {
        get
        {
            // Concatenating the enum gives its name, which matches the mode + name keys used
            // elsewhere.
            return "" +  GameController.mode;
        }
    }

}
