using UnityEngine;
using UnityEngine.SceneManagement;   // for loading level
using UnityEngine.UI;

public class IntroUI : MonoBehaviour
{
    public const int DELAY = 250; // the length of the un-skippable intro in milliseconds

    public GameObject transitionCanvas;
    public Button ralnozoButton;

    // Use this for initialization
    void Start()
    {
        InitGame.Go(transitionCanvas);

        CameraControl.FitCameraSize(gameObject, 0);

        // for web hide the ralnozo logo png
        if (InitGame.platform == InitGame.Platform.WEB)
        {
            Color transparent = new Color(1, 1, 1, 0); // make it blank
            ralnozoButton.image.color = transparent;
        }
        else
        {
            ralnozoButton.enabled = ralnozoButton.image.enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // exit on anykey
        if (Input.anyKey)
        {
            EndOfIntro();
        }
    }

    /// <summary>
    /// Any focus change on web, whether gained or lost, ends the intro.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        if (InitGame.platform == InitGame.Platform.WEB)
            EndOfIntro();
    }

    public void EndOfIntro()
    {
        // Only starts a transition when none is current. Update calls this every frame a key is
        // held, so this keeps loads from repeating.
        if (TransitionCanvas.current == null)
            TransitionCanvas.ToScene("Title");
    }

    public void OnPressRalnozo()
    {
        EndOfIntro();
    }
}
