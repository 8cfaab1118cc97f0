/*
 * Sizes the orthographic view from the screen and moves the game camera each frame. The static
 * half runs through Init, which sets Camera.main's size and then stores the view's corners, WIDTH,
 * HEIGHT and their halves. The Tuck and Fit helpers read those values, so they get zeros until
 * Init has run. The instance half keeps a smoothed position, real, which Main eases toward target.
 * Main adds a decaying shake offset and writes the floored sum to cam, but while look-at events
 * are queued it runs them one at a time instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;


public class CameraControl {

	public enum Corner{
		TR,
		TL,
		BR,
		BL
	}

	public enum Edge{
		T,
		R,
		B,
		L
	}

	public const float ORTHOGRAPHIC_DEFAULT = 142f;
	public const float DAMPING = 0.96f; //DAMPING IS NOT USED! INTERPOLATION IS USED TO CREATE DAMPING!
	/// <summary>
	/// Fraction of the remaining gap to target covered per Main call; a 100-unit gap shrinks by 18,
	/// then by 14.76, and so on.
	/// </summary>
	public const float INTERPOLATION = 0.18f;

	public static Vector2 ROOT_SIZE = new Vector2(160,284);
	
	/// <summary>
	/// Unrounded eased position; the transform only ever gets a floored or rounded copy, so
	/// fractional progress toward target survives here between frames.
	/// </summary>
	public Vector3 real;
	public Vector3 target;
	public bool lockX;
	public bool lockY;
	/// <summary>
	/// While any event is queued, Main does not ease toward target.
	/// </summary>
	public Queue<LookAtEvent> lookAts;
	public Camera cam; 

	/// <summary>
	/// Per-axis shake displacement in whole units, added to real when the transform is written and
	/// decayed by UpdateShakes.
	/// </summary>
	private Vector3 shakeOffset;
	private int shakeDirX;
	private int shakeDirY;
	
	static bool initialised = false;
	static float ratioCoef;
	public static Dictionary<Corner, Vector2> corners;
	public static float WIDTH;
	public static float HEIGHT;
	public static float HALF_WIDTH;
	public static float HALF_HEIGHT;
	public static float pixelRatio;

	public static void Init(){
				
		// A repeat call only refits the camera size; corners, WIDTH and HEIGHT keep the values
		// measured on the first call.
		if(initialised) {
			SetCameraOrthographic();
			return;
		}

		initialised = true;
		SetCameraOrthographic();

		corners = new Dictionary<Corner, Vector2>() {
			{Corner.TR, new Vector2(Camera.main.orthographicSize*Screen.width/Screen.height, Camera.main.orthographicSize)},
			{Corner.TL, new Vector2(-Camera.main.orthographicSize*Screen.width/Screen.height, Camera.main.orthographicSize)},
			{Corner.BR, new Vector2(Camera.main.orthographicSize*Screen.width/Screen.height, -Camera.main.orthographicSize)},
			{Corner.BL, new Vector2(-Camera.main.orthographicSize*Screen.width/Screen.height, -Camera.main.orthographicSize)}
		};
		
		WIDTH = (corners[Corner.TR] - corners[Corner.TL]).x;
		HEIGHT = (corners[Corner.TR] - corners[Corner.BR]).y;
		
		HALF_WIDTH = WIDTH * 0.5f;
		HALF_HEIGHT = HEIGHT * 0.5f;
		Debug.Log ("init : "+WIDTH+" "+HEIGHT+" "+InitGame.platform);
	}

	/// <summary>
	/// Keeps the view 160 units wide (twice ROOT_SIZE.x / 2) by setting the orthographic size,
	/// which is half the visible height, to 80 / aspect. When Screen.width / 160 has a fractional
	/// part under 0.5 and the screen height divides evenly by its floor, the size becomes
	/// Screen.height / 2 over that floor, so each unit spans a whole number of pixels.
	/// </summary>
	public static void SetCameraOrthographic(){

		// How many tiles (HORIZONTAL) can contain the current width ?
		float horizontalTiles = ROOT_SIZE.x/2;
	
		// Retrieve the screen's ratio
		float screenRatio = (float) Screen.width / (float) Screen.height;
		
		// Gets the height of the orthograpic camera
		float orthographicHeight = horizontalTiles / screenRatio;

		float verticalTiles = Screen.height/2f;
		
		float c = verticalTiles / orthographicHeight;
		
		float s = orthographicHeight;

		float roundSizeCoef = Mathf.Floor(verticalTiles / s); //Number converted to nearest (lower)

		// Example: 700×1244 gives c = 4.375 and 1244 / 4 = 311 is whole, so s becomes 622 / 4 =
		// 155.5, widening the view to 175 units; 720×1280 gives c = 4.5, misses the test and keeps
		// s = 80 / 0.5625 ≈ 142.2.
		if (c - roundSizeCoef < 0.5f) {
			float scaledDoubleVertTiles = verticalTiles * 2 / roundSizeCoef;
			if (scaledDoubleVertTiles == Mathf.Floor(scaledDoubleVertTiles)) {
				s = verticalTiles / roundSizeCoef;
			}
		}
		Camera.main.orthographicSize = s;
	}

	public void setTarget(Vector3 v){
		target = v;
	}

	public void SkipPan() {
		real = target;
		cam.transform.localPosition = new Vector3(Mathf.RoundToInt(real.x), Mathf.RoundToInt(real.y), cam.transform.localPosition.z);
	}

	public CameraControl(Camera cam, bool lockX, bool lockY){
		this.cam = cam;
		this.lockX = lockX;
		this.lockY = lockY;
		lookAts = new Queue<LookAtEvent>();
	}

	/// <summary>
	/// Called once per frame. With events queued, it runs the front one or dequeues it once
	/// inactive, and this method writes no camera position; the shake decays either way.
	/// </summary>
	public void Main() {
		if(lookAts.Count > 0){
			LookAtEvent lookAt = lookAts.Peek();
			if(lookAt.active)
				lookAt.Main();
			else
				lookAts.Dequeue();
		} else {
			Vector3 diff = (target - real) * INTERPOLATION;
			real += diff;
			
			Vector3 total = real + shakeOffset;
			cam.transform.localPosition = new Vector3(Mathf.Floor(total.x), Mathf.Floor(total.y), cam.transform.localPosition.z);
		}

		UpdateShakes();
	}

	//if there is lookat movement in progress
	public void MainJustShakes() {
		Vector3 total = real + shakeOffset;
		cam.transform.localPosition = new Vector3(Mathf.Round(total.x), Mathf.Round(total.y), cam.transform.localPosition.z);
		UpdateShakes();
	}

	/// <summary>
	/// A weaker shake on an axis that is already shaking is ignored, and a zero argument never
	/// changes that axis.
	/// </summary>
	public void Shake(int x, int y) {
		// uses only the strongest shake
		if(Mathf.Abs(x) > Mathf.Abs(shakeOffset.x)){
			shakeOffset.x = x;
			shakeDirX = x > 0 ? 1 : -1;
		}
		if(Mathf.Abs(y) > Mathf.Abs(shakeOffset.y)){
			shakeOffset.y = y;
			shakeDirY = y > 0 ? 1 : -1;
		}
	}

	/// <summary>
	/// UP and NONE both give −strength on y and DOWN gives +strength; RIGHT gives positive x and
	/// LEFT negative x.
	/// </summary>
	public void ShakeDir(Tile.Dir dir, int strength = 4){
		switch(dir){
			case Tile.Dir.NONE:
			case Tile.Dir.UP:
				Shake(0, -strength);
				break;
			case Tile.Dir.RIGHT:
				Shake(strength, 0);
				break;
			case Tile.Dir.DOWN:
				Shake(0, strength);
				break;
			case Tile.Dir.LEFT:
				Shake(-strength, 0);
				break;
		}
	}

	public void ShakeDist(Pos a, Pos b, int distMax = 10, int strength = 6){
		Shake(0, (int) (a.DistToModifier(b, distMax) * strength));
	}
	
	/// <summary>
	/// Each call flips the sign of each nonzero axis, and on flips that land on the original
	/// direction's sign it also steps one unit toward zero. So Shake(0, 4) yields −4, 3, −3, 2, −2,
	/// 1, −1, 0 over eight calls.
	/// </summary>
	public void UpdateShakes() {
		if(shakeOffset.y != 0) {
			shakeOffset.y = -shakeOffset.y;
			if(shakeDirY == 1 && shakeOffset.y > 0) {
				shakeOffset.y--;
			}
			if(shakeDirY == -1 && shakeOffset.y < 0) {
				shakeOffset.y++;
			}
		}
		if(shakeOffset.x != 0) {
			shakeOffset.x = -shakeOffset.x;
			if(shakeDirX == 1 && shakeOffset.x > 0) {
				shakeOffset.x--;
			}
			if(shakeDirX == -1 && shakeOffset.x < 0) {
				shakeOffset.x++;
			}
		}
	}

	public void LookAt(List<Tile> targets, Action action) {
		lookAts.Enqueue(new LookAtEvent(this, targets, action));
	}
	

	/// <summary>
	/// Centers the image so that its scaled half-size plus offset sits inside the corner; with
	/// HALF_WIDTH 80, a 20-wide image at scale 1 and offset 5, x is 80 − 15 = 65.
	/// </summary>
	public static void TuckToCorner(Image item, Corner c, float offset = 5){
		float scaleX = item.rectTransform.localScale.x;
		float scaleY = item.rectTransform.localScale.y;
		switch(c){
		case Corner.TR:
			item.transform.localPosition = new Vector3(HALF_WIDTH - (item.rectTransform.sizeDelta.x * scaleX * 0.5f + offset), HALF_HEIGHT - (item.rectTransform.sizeDelta.y * scaleY * 0.5f + offset), item.transform.localPosition.z);
			break;
		case Corner.TL:
			item.transform.localPosition = new Vector3(-HALF_WIDTH + (item.rectTransform.sizeDelta.x * scaleX * 0.5f + offset), HALF_HEIGHT - (item.rectTransform.sizeDelta.y * scaleY * 0.5f + offset), item.transform.localPosition.z);
			break; 
		case Corner.BR:
			item.transform.localPosition = new Vector3(HALF_WIDTH - (item.rectTransform.sizeDelta.x * scaleX * 0.5f + offset), -HALF_HEIGHT + (item.rectTransform.sizeDelta.y * scaleY * 0.5f + offset), item.transform.localPosition.z);
			break;
		case Corner.BL:
			item.transform.localPosition = new Vector3(-HALF_WIDTH + (item.rectTransform.sizeDelta.x * scaleX * 0.5f + offset), -HALF_HEIGHT + (item.rectTransform.sizeDelta.y * scaleY * 0.5f + offset), item.transform.localPosition.z);
			break; 
		}
	}

	public static void TuckToEdge(Image item, Edge e, float offset = 5){
		switch(e){
		case Edge.T:
			item.transform.localPosition = new Vector3(0, HALF_HEIGHT - (item.rectTransform.sizeDelta.y * 0.5f + offset), item.transform.localPosition.z);
			break; 
		case Edge.R:
			item.transform.localPosition = new Vector3(HALF_WIDTH - (item.rectTransform.sizeDelta.x * 0.5f + offset), 0, item.transform.localPosition.z);
			break; 
		case Edge.B:
			item.transform.localPosition = new Vector3(0, -HALF_HEIGHT + (item.rectTransform.sizeDelta.y * 0.5f + offset), item.transform.localPosition.z);
			break; 
		case Edge.L:
			item.transform.localPosition = new Vector3(-HALF_WIDTH + (item.rectTransform.sizeDelta.x * 0.5f + offset), 0, item.transform.localPosition.z);
			break; 
		}
	}

	public static void TuckToEdge(GameObject item, Edge e, float offset = 5){
		switch(e){
		case Edge.T:
			item.transform.localPosition = new Vector3(0, HALF_HEIGHT - offset, item.transform.localPosition.z);
			break; 
		case Edge.R:
			item.transform.localPosition = new Vector3(HALF_WIDTH - offset, 0, item.transform.localPosition.z);
			break; 
		case Edge.B:
			item.transform.localPosition = new Vector3(0, -HALF_HEIGHT + offset, item.transform.localPosition.z);
			break; 
		case Edge.L:
			item.transform.localPosition = new Vector3(-HALF_WIDTH + offset, 0, item.transform.localPosition.z);
			break; 
		}
	}

	public static void FitCameraSize(Image target, float padding = 0){
		target.rectTransform.sizeDelta = new Vector2(WIDTH + padding, HEIGHT + padding);
	}

	public static void FitCameraSize(GameObject target, float padding = 0){
		target.GetComponent<RectTransform>().sizeDelta = new Vector2(WIDTH + padding, HEIGHT + padding);
	}

	/// <summary>
	/// Scales the sprite so its world size equals the view plus padding; a sprite 2 units wide
	/// (extents.x 1) against WIDTH 160 gets x scale 80.
	/// </summary>
	public static void FitCameraSize(SpriteRenderer r, float padding = 0){
		float newWidth = 1 / (r.sprite.bounds.extents.x * 2);
		newWidth = newWidth * (WIDTH+padding);
		float newHeight = 1 / (r.sprite.bounds.extents.y * 2);
		newHeight = newHeight * (HEIGHT+padding);
		r.transform.localScale = new Vector3(newWidth, newHeight);
	}
}
