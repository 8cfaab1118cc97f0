/*
 * Tweens a transform's position, rotation or scale from start to dest over a fixed number of Main
 * calls, passing each changing axis through an Ease function. On the last step it snaps to dest,
 * or back to start for the Stab and Nope eases, and clears active.
 */
using UnityEngine;

public class EaseGfx : Gfx {

	/// <summary>
	/// Arguments are the current step, start value, total change and step count; the return is the
	/// value at that step.
	/// </summary>
	public delegate double Ease(double t, double b, double c, double d);

	public enum Transit {
		POSITION,
		ROTATION,
		SCALE
	}

	public Vector3 start;
	public Vector3 dest;
	public Transit transit;
	public float t;
	public float steps;
	public Ease ease;

	public EaseGfx() : base(null) {}
	public EaseGfx(Vector3 dest, Ease ease, int frames, Transit transit = Transit.POSITION) : base(null) {
		SetMove(dest, ease, frames, transit);
	}

	public EaseGfx(GameObject gameObject, Vector3 dest, Ease ease, int frames, Transit transit = Transit.POSITION) : base(null) {
		this.gameObject = gameObject;
		this.transform = gameObject.transform;
		SetMove(dest, ease, frames, transit);
		this.active = true;
	}

	public EaseGfx(GameObject gameObject, Vector3 start, Vector3 dest, Ease ease, int frames, Transit transit = Transit.POSITION) : base(null) {
		this.gameObject = gameObject;
		this.transform = gameObject.transform;
		SetMove(start, dest, ease, frames, transit);
		this.active = true;
	}

	public void SetMove(Vector3 start, Vector3 dest, Ease ease, int frames, Transit transit) {
		this.start = start;
		this.dest = dest;
		this.ease = ease;
		this.transit = transit;
		switch(transit) {
			case Transit.POSITION: this.v = transform.localPosition = start; break;
			case Transit.ROTATION: Debug.Log("WARNING! I COULDN'T BE BUGGERED TO FIX THIS LINE OF CODE, IT CURRENTLY FAILS"); break;
			case Transit.SCALE: this.v = transform.localScale = start; break;
		}
		this.steps = frames;
		t = 0;
	}

	/// <summary>
	/// Takes start from the transform's current channel, so transform must already be set.
	/// </summary>
	public void SetMove(Vector3 dest, Ease ease, int frames, Transit transit) {
		this.dest = dest;
		this.ease = ease;
		this.transit = transit;
		switch(transit) {
			case Transit.POSITION: this.start = this.v = transform.localPosition; break;
			case Transit.ROTATION: this.start = this.v = transform.localRotation.eulerAngles; break;
			case Transit.SCALE: this.start = this.v = transform.localScale; break;
		}
		this.steps = frames;
		t = 0;
	}

	public override void Main () {
		if(UpdateMove())
			active = false;
	}

	/// <summary>
	/// Advances t by one per call; with 10 steps, calls 1 to 9 write eased values, and call 10
	/// writes the end value and returns true. With zero steps it returns true at once without
	/// touching the transform.
	/// </summary>
	public bool UpdateMove() {
		if(t >= steps) {
			return true;
		}
		t++;
		// An axis whose start equals dest is skipped and keeps the value v got in SetMove.
		if(start.x != dest.x)
			v.x = (float) ease(t, start.x, dest.x - start.x, steps);
		if(start.y != dest.y)
			v.y = (float) ease(t, start.y, dest.y - start.y, steps);
		if(start.z != dest.z)
			v.z = (float) ease(t, start.z, dest.z - start.z, steps);
		if(t < steps) {
			switch(transit) {
				case Transit.POSITION: transform.localPosition = v; break;
				case Transit.ROTATION: transform.localRotation = Quaternion.Euler(v); break;
				case Transit.SCALE: transform.localScale = v; break;
			}
		} else {
			if(ease == Easing.Stab || ease == Easing.Nope)
				dest = start; //return to normal
			switch(transit) {
				case Transit.POSITION: transform.localPosition = dest; break;
				case Transit.ROTATION: transform.localRotation = Quaternion.Euler(dest); break;
				case Transit.SCALE: transform.localScale = dest; break;
			}
		}
		return t >= steps;
	}

	public void Finish() {
		t = steps - 1; //don't want UpdateMove to return true now, but we want to finish all processing, including the final UpdateMove
		UpdateMove();
		active = false;
	}
}
