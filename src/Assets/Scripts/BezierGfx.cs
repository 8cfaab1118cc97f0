/*
 * Moves an existing GameObject along a cubic Bezier curve from start to dest, with the two anchors
 * as control points. After waiting startDelay calls, each Main call advances t by speed.
 */
using UnityEngine;

public class BezierGfx : Gfx {
	
	public int startCount;
	public int endCount;
		
	public float t;
	
	public Vector3 start;
	public Vector3 dest;
	public Vector3 startAnchor;
	public Vector3 destAnchor;
	
	public float speed;
	
	public BezierGfx(Vector3 start, Vector3 dest, Vector3 startAnchor, Vector3 destAnchor, float speed,
	                 GameObject gameObject, int startDelay = 0, int endDelay = 0) : base(null) {
		
		this.start = start;
		this.dest = dest;
		this.startAnchor = startAnchor;
		this.destAnchor = destAnchor;
		this.speed = speed;
		
		this.gameObject = gameObject;
		transform = gameObject.transform;
		
		t = 0f;
		active = true;
		
		startCount = startDelay;
		endCount = endDelay;
		
		transform.localPosition = start;
		
	}
	
	public override void Main() {
		
		if (startCount > 0) {
			startCount--;
			return;
		}
		
		t += speed;

		// Once t passes 1, the object is held at dest for endDelay more calls before it
		// deactivates.
		if (t > 1f) {
			
			t = 1f;
			
			if (endCount > 0)
				endCount--;
			else
				active = false;
			
		}
		
		v = CalculateBezierPoint(start, startAnchor, destAnchor, dest, t);
		
		// Position is floored to whole units, and z is kept from the current transform.
		objPos.x = Mathf.Floor(v.x);
		objPos.y = Mathf.Floor(v.y);
		objPos.z = transform.localPosition.z;
				
		transform.localPosition = objPos;
		
	}
	
	/// <summary>
	/// Cubic Bernstein form: weights (1-t)^3, 3(1-t)^2t, 3(1-t)t^2 and t^3, so t=0 returns p0 and
	/// t=1 returns p3.
	/// </summary>
	public static Vector3 CalculateBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		
		float u = 1 - t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;
		
		Vector3 p = uuu * p0;
		p += 3 * uu * t * p1;
		p += 3 * u * tt * p2;
		p += ttt * p3;
		
		return p;
		
	}
	
}
