/*
 * After Fade is called, fades the listed images from white at full alpha to transparent over
 * frames Updates, skipping frames while FrameSkip.yes is set, then destroys its GameObject; Fade
 * first disables the listed animators.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeImages : MonoBehaviour {

	public int frames;
	public List<Image> images;
	public List<Animator> animators;

	private bool fading;
	private float step;
	private Color c;

	public void Fade() {
		fading = true;
		step = 1f / frames;
		c = new Color(1, 1, 1, 1);
		foreach(Animator a in animators)
			a.enabled = false;
	}

	void Update() {
		if(FrameSkip.yes)
			return;
		if(fading) {
			frames--;
			c.a = frames * step;
			foreach(Image i in images) {
				i.color = c;
			}
			if(frames == 0) {
				Destroy(gameObject);
			}
		}
	}
}
