/*
 * Holds a sprite array assigned in the Inspector; it has no behavior.
 */
using UnityEngine;

public class FontList : MonoBehaviour {
    
    public Sprite[] sprites;
    
}
