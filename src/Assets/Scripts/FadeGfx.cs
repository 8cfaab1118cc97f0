/*
 * Fades a sprite's alpha linearly from start to target over count Main calls, after an optional
 * wait. Kill sets the sprite to white at the target alpha and passes on to the base Kill only when
 * destruct is set.
 */
using UnityEngine;

public class FadeGfx : Gfx {

	public int count;
	public int wait;
	public float start;
	public float target;
	public float step;
	public bool destruct;

	public FadeGfx(SpriteRenderer r, DepthSorter ds, float start, float target, int count, int wait = 0, bool destruct = false) : base(r) {
		this.renderer = r;
		this.ds = ds;
		this.start = start;
		this.target = target;
		this.count = count;
		this.wait = wait;
		this.destruct = destruct;
		Color c = renderer.color;
		c.a = start;
		renderer.color = c;
		step = (target - start) / count;
		active = true;
	}

	public override void Main() {
		if(wait > 0) {
			wait--;
		} else {
			count--;
			if(count > 0) {
				Color c = renderer.color;
				// Start 0, target 1 and count 4 give a step of 0.25 and alphas 0.25, 0.5, 0.75,
				// then inactive on the fourth call.
				c.a = target - count * step;
				renderer.color = c;
			} else {
				active = false;
			}
		}
	}

	public override void Kill(bool pool = true) {
		renderer.color = new Color(1, 1, 1, target);
		if(destruct)
			base.Kill(pool);
	}
}
