/*
 * Destroys its GameObject after a set number of Update calls; if frames is 0, the count comes from
 * the first animation clip's length times the target frame rate.
 */
using UnityEngine;

public class DestroyGfx : MonoBehaviour {

	[Header("set this value if animation length is not auto-detected")]
	public int frames;

	void Start() {
		if(frames == 0) {
			Animator a = GetComponent<Animator>();
			if(a != null) {
				RuntimeAnimatorController c = a.runtimeAnimatorController;
				if(c != null && c.animationClips.Length > 0) {
					frames = Mathf.CeilToInt(c.animationClips[0].length * Application.targetFrameRate);
				}
			}
		}
	}

	void Update () {
		frames--;
		if(frames == 0) {
			Destroy(gameObject);
		}
	}
}
