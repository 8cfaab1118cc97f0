using System.Collections.Generic;
using UnityEngine;

public class Snapshot {
	public const int TEX_MAX = 2048;

	// gets texture of camera
	public static Texture2D GetTexture(Vector3 camPos, Rect size, float pixelsToUnits, int cullingMask = 0, bool transparency = true) {
		// make temp camera thing
		GameObject obj = new GameObject("getTextureCam");
		obj.transform.localPosition = camPos;
		obj.transform.localRotation = Quaternion.FromToRotation(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 1f));
		Camera cam = obj.AddComponent<Camera>();
		cam.orthographic = true;
		cam.backgroundColor = Color.clear;
		cam.rect = size;
		// The orthographic size is half the visible height in world units, so a height of 100 at 1
		// pixel per unit gives 50.
		cam.orthographicSize = size.height / 2f / pixelsToUnits;
		// A mask of 0 keeps the new camera's default mask rather than rendering nothing.
		if (cullingMask != 0)
			cam.cullingMask = cullingMask;
		cam.clearFlags = CameraClearFlags.SolidColor;

		// save image
		Texture2D tex = GetCameraTexture(cam, pixelsToUnits, transparency);

		// return
		Object.DestroyImmediate(cam.gameObject);
		return tex;
	}

	// gets texture rendered by camera
	public static Texture2D GetCameraTexture(Camera cam, float pixelsToUnits, bool transparency = true) {
	    // The rect sizes are truncated to whole pixels for both the render and the read-back.
	    int width = (int) cam.rect.width;
	    int height = (int) cam.rect.height;
	    RenderTexture prevTex = cam.targetTexture;
	    cam.targetTexture = RenderTexture.GetTemporary(width, height, 16);
	    cam.Render();
	    // ReadPixels copies from RenderTexture.active, so the camera's target must be made active
	    // first; the previous one is put back afterwards.
	    RenderTexture prevActiveTex = RenderTexture.active;
	    RenderTexture.active = cam.targetTexture;

        TextureFormat format = transparency ? TextureFormat.ARGB32 : TextureFormat.RGB24;
	    Texture2D image = new Texture2D(width, height, format, false);
	    image.filterMode = FilterMode.Point;
	    image.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
	    image.Apply();
	    RenderTexture.active = prevActiveTex;
	    // This releases through cam.targetTexture, so it must run before the camera's previous
	    // target is restored.
	    RenderTexture.ReleaseTemporary(cam.targetTexture);
	    cam.targetTexture = prevTex;
	    return image;
	}

	// makes sprite
	public static Sprite GetSprite(Vector3 camPos, Rect size, Rect section, Vector2 pivot, float pixelsToUnits, int cullingMask = 0, bool transparency = true) {
		Texture2D tex = GetTexture(camPos, size, pixelsToUnits, cullingMask, transparency);
		Sprite sprite = Sprite.Create(tex, section, pivot, pixelsToUnits);
		return sprite;
	}

	// gets array of sprite renderers that are horizontal strips of the map
	//   height is # of strips, tile[0,0] should be top left tile
	// stripHeight must be power of two or smaller
	public static SpriteRenderer[] GetSpriteStrips(GameObject[,] tiles, int width, int height, float scale, float stripHeight, Vector3 tileOffset, Vector3 stripPivot, string cullingMaskName, float pixelsToUnits) {
		// Rows without any tile are remembered here so that their strip becomes a null entry
		// below.
		Dictionary<int,bool> emptyStrips = new Dictionary<int,bool>();
		int sortingLayer = LayerMask.NameToLayer(cullingMaskName);
		// put tiles in the strip and set pivots
		for (int i = 0; i < height; i++) { // row
			Vector3 p = new Vector3(0, i * stripHeight) + tileOffset; // position of tile
			emptyStrips[i] = true;
			int tilesInRow = 0;
			for (int j = 0; j < width; j++) { // column
				// Tiles are indexed [column, row].
				var tile = tiles[j,i];
				if (tile != null) {
					emptyStrips[i] = false;
					tilesInRow++;
					// position
					var localP = tile.transform.localPosition;
					p.x = localP.x;
					tile.transform.localPosition = p;
					// sorting layer
					tile.layer = sortingLayer;
					// and of children
					int order = 1;
					foreach (Transform child in tile.transform) {
						child.gameObject.layer = sortingLayer;
						// Every child must have a SpriteRenderer; children get sorting orders 1,
						// 2, 3 in transform order.
						child.gameObject.GetComponent<SpriteRenderer>().sortingOrder = order++;
					}
				}
			}
		}

		// make sprite renderers
		float maxRows = Mathf.Floor(Snapshot.TEX_MAX / stripHeight);
		// One capture holds as many whole strips as fit in TEX_MAX, so strips of 48 give 42 rows,
		// 2016 units high.
		float maxHeight = maxRows * stripHeight;
		float screenH = Mathf.Min(maxHeight, height * stripHeight);
			// screenH is 2048 unless the map is smaller than that
		Vector3 camPos = new Vector3(width * scale * 0.5f, screenH * 0.5f, -1f);
		List<Sprite> sprites = new List<Sprite>();
		int index = 0;
		// Each pass captures one page of maxHeight, so 100 strips of 32 make 3200 units, and pages
		// start at 0 and 2048.
		for (float dy = 0; dy < height * stripHeight; dy += maxHeight) {
			// cam needs to see rows in 2048 increments
			var tex = Snapshot.GetTexture(camPos, new Rect(0, 0, width * scale, screenH),
				pixelsToUnits, StringToCullingMask(cullingMaskName), true);
			// index carries over between pages and stops at height, so the last page may fill only
			// part of its capture.
			for (float sy = 0; sy < screenH && index < height; index++, sy += stripHeight) {
				if (!emptyStrips[index]) {
					// take sprite out of that sprite
					var s = Sprite.Create(tex, new Rect(0, sy, width * scale, stripHeight), stripPivot, 1f);
					sprites.Add(s);
				} else {
					sprites.Add(null);
				}
			}
			// move camera up
			camPos += new Vector3(0, maxHeight);
		}

		// make them sprite renderers
		var srs = new List<SpriteRenderer>();
		for (int i = 0; i < sprites.Count; i++) {
			if (sprites[i] != null) {
				var obj = new GameObject("strip" + i);
				var sr = obj.AddComponent<SpriteRenderer>();
				sr.sprite = sprites[i];
				obj.transform.localPosition = new Vector3(stripPivot.x, i * scale);
				srs.Add(sr);
			} else {
				srs.Add(null); // intentional null to shift the indices
			}
		}
		return srs.ToArray();
	}

	// maps a string name to the corresponding cullingMask
	public static int StringToCullingMask(string name) {
			// An unknown name gives layer -1, and 1 << -1 in C# shifts by 31, giving the mask of
			// layer 31.
			return 1 << LayerMask.NameToLayer(name);
	}

	public static void SavePNG(Texture2D tex, string filename) {
		
	}
	
	void Start () {
		var obj = new GameObject("tex-testing");
		obj.transform.localPosition = new Vector3(100f, 100f);
		var rend = obj.AddComponent<SpriteRenderer>();
		rend.sprite = Snapshot.GetSprite(new Vector3(50f, 50f, -1f), new Rect(0, 0, 100, 100), new Rect(0, 0, 100, 100), new Vector2(), 1f,
			Snapshot.StringToCullingMask("snappy"), true);
		SavePNG(rend.sprite.texture, "testytest.png");
	}

}
