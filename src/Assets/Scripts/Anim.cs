/*
 * Plays sprite animations one step per Main call. An Anim holds named AnimScene entries, and
 * SetScene switches to one and shows its first frame. Main then advances the frame index and
 * applies per-frame scale and rotation, taken from an override Trans or from the scene's
 * transFrames. When a scene runs out of frames it jumps to its segue scene, loops, or stops. On
 * stopping it may deactivate itself and destroy its sprite through the shared static
 * GameController.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Anim {
	
	/// <summary>
	/// Shared by every Anim and used by Main to destroy the sprite when destroyOnFinish is set, so
	/// it must be assigned before such a scene ends.
	/// </summary>
	public static GameController gc;
	
	public bool active;
	public int frame;
	public SpriteRenderer renderer;
	public DepthSorter depthSorter;
	public Transform transform;
	
	public Trans overrideTrans;
	public AnimScene scene;
	public string name;
	public string tag;
	/// <summary>
	/// Number of Main calls to skip before the current scene starts playing; DelayScene sets it.
	/// </summary>
	public int sceneDelay;
	
	public bool destroyOnFinish;
	public bool destroyAnimOnFinish;
	/// <summary>
	/// While positive, Main counts it down with the sprite fully transparent and returns early; the
	/// call that reaches zero restores full opacity and goes on animating.
	/// </summary>
	public int hideDelay;
	
	public Dictionary<string, AnimScene> scenes;
	
	/// <summary>
	/// With no scenes dictionary an empty one is created and sceneSet is ignored; with one,
	/// sceneSet is applied at once.
	/// </summary>
	public Anim(SpriteRenderer renderer, DepthSorter depthSorter = null, Dictionary<string, AnimScene> scenes = null, string sceneSet = null) {
		
		active = true;
		
		this.renderer = renderer;
		this.depthSorter = depthSorter;
		this.scenes = scenes;
		
		transform = renderer.transform;
		
		if (scenes == null)
			this.scenes = new Dictionary<string, AnimScene>();
		
		else if (sceneSet != null)
			SetScene(sceneSet);
		
	}
	
	public static Vector3 defaultScale = new Vector3(1f, 1f, 1f);
	public static Quaternion defaultRotation = Quaternion.identity;
	
	public void AddScene(string name, AnimScene scene) {
		scenes[name] = scene;
	}
	
	public void AddNewSceneKey(string newKey, string oldKey) {
		scenes[newKey] = scenes[oldKey];
	}
	
	public void SetScene(string name, bool supersede = false, string tag = "", Trans overrideTrans = null) {
		
		// Inactive Anims ignore scene changes, and re-selecting the current scene does nothing
		// unless supersede is true, so repeated calls don't restart it.
		if (!active || (!supersede && name == this.name))
			return;
		
		this.overrideTrans = overrideTrans;
		// Throws KeyNotFoundException if no scene was added under this name.
		scene = scenes[name];
		this.name = name;
		
		// An empty tag argument falls back to the scene's own tag.
		if (tag == String.Empty)
			this.tag = scene.tag;
		else
			this.tag = tag;
		
		frame = 0;
		Sprite nFrame = scene.frames[frame];
		
		// A null frame leaves the previous sprite on screen.
		if (nFrame != null)
			renderer.sprite = nFrame;
				
		if (overrideTrans != null) {
			transform.localScale = overrideTrans.localScale;
			transform.localRotation = overrideTrans.localRotation;
		}
		else if (scene.transFrames != null) {
			if (scene.transFrames.ContainsKey(frame)) {
				Trans t = scene.transFrames[frame];
				transform.localScale = t.localScale;
				transform.localRotation = t.localRotation;
			}
		}
		else {
			transform.localScale = defaultScale;
			transform.localRotation = defaultRotation;
		}
		
	}
	
	public void DelayScene(int delay, string name, bool supersede = false, string tag = "", Trans overrideTrans = null) {
		SetScene(name, supersede, tag, overrideTrans);
		// Runs after SetScene so the blank sprite replaces the first frame SetScene just showed,
		// hiding the object until the delay runs out.
		renderer.sprite = Lib.inst.blank;
		sceneDelay = delay;
	}
	
	public void Main() {
		
		if (sceneDelay > 0) {
			sceneDelay--;
			return;
		}
		
		if (hideDelay > 0) {
			
			hideDelay--;
			
			if (hideDelay == 0)
				renderer.color = new Color(1f, 1f, 1f, 1f);
			else {
				renderer.color = new Color(1f, 1f, 1f, 0f);
				return;
			}
				
		}
		
		// The frame index is past the last sprite. Scenes of zero or one frame stop here, so a
		// single-frame scene never segues, loops or finishes.
		if (frame >= scene.frames.Length) {
			
			if (scene.frames.Length <= 1)
				return;
						
			// Carries the current tag and overrideTrans into the next scene. SetScene shows frame
			// 0, the code below shows it again, and then frame becomes 1.
			if (scene.segue != null)
				SetScene(scene.segue, false, tag, overrideTrans);
			
			else if (scene.loop)
				frame = 0;
				
			else {
				
				if (destroyOnFinish) {
					gc.DestroySpriteObj(renderer, depthSorter);
					active = false;
				}
				else if (destroyAnimOnFinish) {
					active = false;
				}
				
				// With neither flag set, the Anim stays active and holds its last frame, returning
				// here on every later call.
				return;
					
			}
			
		}
		
		// For a looping 3-frame scene, successive calls show frames 0, 1 and 2; the fourth call
		// resets frame to 0 and shows frame 0 again.
		Sprite frameSprite = scene.frames[frame];
		
		if (frameSprite != null)
			renderer.sprite = frameSprite;
		
		if (overrideTrans != null) {
			transform.localScale = overrideTrans.localScale;
			transform.localRotation = overrideTrans.localRotation;
		}
			
		else if (scene.transFrames != null && scene.transFrames.ContainsKey(frame)) {
			Trans t = scene.transFrames[frame];
			transform.localScale = t.localScale;
			transform.localRotation = t.localRotation;
		}
		
		frame++;
		
	}
	
}

/// <summary>
/// Local rotation and scale applied to an Anim's transform; the parameterless constructor gives
/// identity rotation and unit scale.
/// </summary>
public class Trans {
	
	public Quaternion localRotation;
	public Vector3 localScale;
	
	public Trans(Quaternion q, Vector3 v) {
		localRotation = q;
		localScale = v;
	}

	public Trans() : this (Quaternion.identity, new Vector3(1f, 1f, 1f)) {}
	
}

/// <summary>
/// Ordered sprites with optional per-frame transforms keyed by frame index, a loop flag, and the
/// scene to switch to at the end; in Anim.Main, segue takes priority over loop.
/// </summary>
public class AnimScene {
	
	public Sprite[] frames;
	public Dictionary<int, Trans> transFrames;
	
	public bool loop;
	public string segue;
	public string tag;
	
	public AnimScene(Sprite[] frames, bool loop = true, Dictionary<int, Trans> transFrames = null, string segue = null, string tag = "") {
		this.frames = frames;
		this.loop = loop;
		this.transFrames = transFrames;
		this.segue = segue;
		this.tag = tag;
	}
	
	public AnimScene(List<Sprite> frames, bool loop = true, Dictionary<int, Trans> transFrames = null, string segue = null, string tag = "") : this (frames.ToArray(), loop, transFrames, segue, tag) {}
	public AnimScene(Sprite frame, bool loop = true, Dictionary<int, Trans> transFrames = null, string segue = null, string tag = "") : this (new Sprite[] {frame}, loop, transFrames, segue, tag) {}
	
}
