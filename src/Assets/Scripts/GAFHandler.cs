/*
 * Builds a frame-to-sound-name lookup from two Inspector lists paired by index, up to the shorter
 * list's length. A repeated frame keeps the last name. It also caches the GAF movie components on
 * this object and starts the frame counter at -1.
 */
using UnityEngine;
using System.Collections.Generic;

public class GAFHandler : MonoBehaviour {

    public List<int> soundFrames;
    public List<string> soundNames;

    public UnityEngine.Events.UnityEvent endOfMovieAction;

    protected bool began = false;
    protected bool finished = false;

    protected int frame = 0;
    protected int totalFrames = 0;
    
    protected GAF.Core.GAFMovieClip gafMovie;
    protected GAF.Core.GAFBakedMovieClip gafBakedMovie;

    protected Dictionary<int, string> soundEvents;

    void Awake() {
        gafMovie = GetComponent<GAF.Core.GAFMovieClip>();
        gafBakedMovie = GetComponent<GAF.Core.GAFBakedMovieClip>();
        
        soundEvents = new Dictionary<int, string>();
        
        // create a hash table for the sound events ...
        
        for (int i = 0; i < soundFrames.Count && i < soundNames.Count; i++) {
            soundEvents[soundFrames[i]] = soundNames[i];
        }
        
        frame = -1;
    }
    
}
