/*
 * Runs a two-phase lift-off for a sprite and a balloon drawn above it. First, a 30-step
 * BackEaseOut hover raises it 16 units. Then an 18-step QuintEaseIn climb raises it 100 more units
 * while both sprites fade out, after which active is cleared. Both DepthSorters have lockCol set,
 * and their zPos follows the movement.
 */
using UnityEngine;

public class BalloonGfx : Gfx {
	
	public enum State {
		
		HOVER,
		BYE
		
	}
	
	public delegate double Ease(double t, double b, double c, double d);
	
	public const float BALLOON_GAP = 28;
	
	public SpriteRenderer balloonRenderer;
	public DepthSorter balloonDs;
	
	public Anim anim;
	public Anim balloonAnim;
	
	public float startZPos; // From the depth sorter
	
	public Vector3 floor;
	public Vector3 start;
	public Vector3 current;
	public Vector3 dest;
	
	public float t;
	public float steps;
	public float alpha;
	
	public Ease ease;
	
	public string liftScene;
	
	public State state;
	
	public BalloonGfx(SpriteRenderer renderer, SpriteRenderer balloonRenderer, DepthSorter ds, DepthSorter balloonDs,
	                  Anim anim, Anim balloonAnim, string liftScene) : base(renderer) {
		
		killMethod = KillMethod.NONE;
		
		this.ds = ds;
		this.balloonDs = balloonDs;
		
		this.balloonRenderer = balloonRenderer;
		
		this.anim = anim;
		this.balloonAnim = balloonAnim;
		this.liftScene = liftScene;
				
		ds.lockCol = balloonDs.lockCol = true;
		
		// Depth at construction; later depth is this plus how far the sprite has risen above
		// start.
		startZPos = ds.zPos;
		
		start = current = v = transform.localPosition;
		dest = start + new Vector3(0f, 16f);
		
		ease = Easing.BackEaseOut;
		
		t = 0f;
		steps = 30f;
		state = State.HOVER;
		
		active = true;
		
	}
	
	public override void Main() {
		
		t++;
				
		v.y = (float)ease(t, current.y, dest.y - current.y, steps);
		
		// Eases from 1 toward 0 over the same steps but is applied only in the BYE phase.
		alpha = (float)ease(t, 1, -1, steps);

		// The step on which t reaches steps is not drawn; it switches phase or ends the effect
		// instead.
		if (t < steps) {
			
			objPos.x = Mathf.Round(v.x) + Tile.PIX_FIX.x;
			objPos.y = Mathf.Round(v.y) + Tile.PIX_FIX.y;
			objPos.z = v.z;
		
			transform.localPosition = objPos;
			
			balloonRenderer.transform.localPosition = objPos + new Vector3(0, BALLOON_GAP);
			
			ds.zPos = startZPos + (objPos.y - start.y);
			
			balloonDs.zPos = startZPos + BALLOON_GAP;
			
			if (state == State.BYE)
				renderer.color = balloonRenderer.color = new Color(1f, 1f, 1f, alpha);
			
		}
		
		else {
			
			if (state == State.HOVER) {
				
				// The climb starts from the hover end point, so it goes from start+16 to
				// start+116.
				current = dest;
				dest += new Vector3(0, 100);
				ease = Easing.QuintEaseIn;
				t = 0;
				steps = 18;
				state = State.BYE;
				
				anim.SetScene(liftScene);
				
			}
			
			else
				active = false;
			
		}
		
	}
	
	public override void Kill(bool pool = true) {
		
		active = false;
		anim.active = false;
		balloonAnim.active = false;
		
		gc.DestroySpriteObj(renderer, ds);
		gc.DestroySpriteObj(balloonRenderer, balloonDs);
		
	}
	
}
