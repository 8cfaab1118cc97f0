/*
 * MonoBehaviour that plays an image sequence loaded from Resources onto a UI Image, one frame per
 * Update. It supports start and end delays, optional looping, and sounds tied to frame numbers.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class SpriteMovie : MonoBehaviour
{
    public Image img;
    public string framesFolder;
    public int lastFrame;
    [HideInInspector]
    public int count;
    public int loopFrame = -1;
    public int leadingZeros = 1;
    public int startDelay;
    public int endDelay;
    public List<int> soundFrames;
    public List<string> soundNames;
    public bool paused;
    [HideInInspector]
    public bool hasLooped;
    protected int endCount;
    protected Sprite loadedFrame;
    protected Dictionary<int, string> soundEvents;

    void Awake()
    {
        soundEvents = new Dictionary<int, string>();
        for (int i = 0; i < soundFrames.Count && i < soundNames.Count; i++)
        {
            // Frames and names are paired by index, so extra entries in the longer list are
            // ignored. A repeated frame keeps the later name.
            soundEvents[soundFrames[i]] = soundNames[i];
        }

        loadedFrame = img.sprite;
        // Starts at -1 so the first advance shows frame 0.
        count = -1;
    }

    void Update()
    {
        if (paused)
            return;

        if (startDelay <= 0)
        {
            if (count < lastFrame)
            {
                count++;

                if (soundEvents.ContainsKey(count))
                {
                    SoundManager.PlaySound(soundEvents[count], 1f);
                }

                string strFrame = "" + count;
                // Padded to leadingZeros + 1 characters, so with leadingZeros 1 the number 7
                // becomes 07 while 123 is unchanged.
                while (strFrame.Length < leadingZeros + 1)
                    strFrame = "0" + strFrame;

                loadedFrame = Resources.Load<Sprite>(framesFolder + strFrame);
                img.sprite = loadedFrame;
                endCount = endDelay;
            }
            else
            {
                if (endCount > 0)
                {
                    endCount--;
                    return;
                }

                if (loopFrame > -1)
                {
                    // Set one below loopFrame because the next Update increments before loading.
                    // Without a loop, the last frame simply stays shown.
                    count = loopFrame - 1;
                    hasLooped = true;
                }
            }
        }
        else
        {
            startDelay--;
        }
    }
}
