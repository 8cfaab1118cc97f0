/*
 * Creates a UI Text child on a UI parent, with the font loaded from Resources once and cached
 * statically for all later calls. One overload fills the parent's size at its origin; the other
 * takes an explicit local position and size.
 */
using UnityEngine;

public class CheapoText {

	public static Font font;

	//--------------------------
	// Adds text to parent
	//--------------------------
	public static void AddTo(GameObject parent, string msg) { AddTo(parent, msg, Color.black, 10); }

	public static UnityEngine.UI.Text AddTo(GameObject parent, string msg, Color col, int fontSize = 10){

		RectTransform rT = parent.GetComponent<RectTransform>();

		// Without a RectTransform the parent is not a UI element, so nothing is created and
		// callers get null.
		if(rT == null){

			Debug.Log(parent + " is not a UnityEngine.UI object - cannot add CheapoText");

			return null;
		}

		if(font == null)
			font = Resources.Load("arial") as Font;

		UnityEngine.UI.Text text;
		GameObject go = new GameObject("textObj");
		Transform t = go.transform;
		t.SetParent(parent.transform);
		t.localPosition = new Vector3();

		text = go.AddComponent<UnityEngine.UI.Text>();
		
		// Adding the Text graphic brings a RectTransform with it, so this lookup only works after
		// AddComponent.
		RectTransform childTransform = go.GetComponent<RectTransform>();

		childTransform.sizeDelta = rT.sizeDelta;

		text.fontSize = fontSize;

		text.color = col;
		text.font = font;
		text.text = msg;

		return text;
	}

	public static UnityEngine.UI.Text AddTo(GameObject parent, string msg, Color col, Vector3 pos, Vector2 sizeDelta, int fontSize = 10){
		
		RectTransform rT = parent.GetComponent<RectTransform>();
		
		if(rT == null){
			
			Debug.Log(parent + " is not a UnityEngine.UI object - cannot add CheapoText");
			
			return null;
		}
		
		if(font == null)
			font = Resources.Load("arial") as Font;
		
		UnityEngine.UI.Text text;
		GameObject go = new GameObject("textObj");
		Transform t = go.transform;
		t.SetParent(parent.transform);
		t.localPosition = pos;
		
		text = go.AddComponent<UnityEngine.UI.Text>();
		
		RectTransform childTransform = go.GetComponent<RectTransform>();
		
		childTransform.sizeDelta = sizeDelta;
		
		text.fontSize = fontSize;
		
		text.color = col;
		text.font = font;
		text.text = msg;
		
		return text;
	}
}
