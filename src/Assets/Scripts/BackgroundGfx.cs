/*
 * Background object parented to the controller's back anchor and placed at the camera's
 * bottom-left corner at depth 10; Main does nothing, and Kill destroys the object whatever pool
 * is.
 */
using UnityEngine;

public class BackgroundGfx : Gfx {
	
	
	public BackgroundGfx() : base (null) {
				
		gameObject = new GameObject("background");
		transform = gameObject.transform;
		transform.parent = gc.backAnchor.transform;
		
		Reset();
		
	}
	
	public override void Main() {
		
	}
	
	public void Reset() {
		transform.localPosition = new Vector3(CameraControl.corners[CameraControl.Corner.BL].x, CameraControl.corners[CameraControl.Corner.BL].y, 10f);
	}
	
	public override void Kill(bool pool) {
		GameObject.Destroy(gameObject);
	}
	
}
