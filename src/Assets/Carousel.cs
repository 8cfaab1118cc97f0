/*
 * Slides a row of panels sideways by one camera width per page, easing between pages over several
 * frames.
 */
using UnityEngine;

public class Carousel : MonoBehaviour {

	public int delay = 10;
	EaseGfx gfx;

	public int page;

	public int minPage = 0;
	public int maxPage = 2; // how man panels are there?

	public enum State{ IDLE, TRAVELLING};
	[HideInInspector]	public State state;
	Vector3 initPos;

	void Awake(){

		state = State.IDLE;
		initPos = transform.localPosition;
	}

	// Update is called once per frame
	void Update () {

		switch(state)
		{
			case State.TRAVELLING:

				// Steps the ease each frame until it reports inactive, then accepts Next and Prev
				// again.
				if(gfx.active) gfx.Main();
				else state = State.IDLE;
			break;
		}
	}

	public void Next(){

		// get out if we're travelling
		if(state == State.TRAVELLING) return;

		GotoPage(page+1);
	}
	
	public void Prev(){
		
		// get out if we're travelling
		if(state == State.TRAVELLING) return;
		GotoPage(page-1);
	}

	public void GotoPage(int n, bool animate = true){

		// Out-of-range pages are ignored, so Next at maxPage does nothing.
		if(n > maxPage || n < minPage) return;

		page = n;

		if(animate)
		{
			// Example: page 2 targets initPos shifted left by two WIDTH; calling this directly
			// mid-travel replaces the running ease.
			gfx = new EaseGfx(gameObject, initPos + new Vector3(-page * CameraControl.WIDTH, 0f), new EaseGfx.Ease(Easing.CubicEaseOut), delay, EaseGfx.Transit.POSITION);

			state = State.TRAVELLING;
		}
		else
		{
			transform.localPosition = initPos + new Vector3(-page * CameraControl.WIDTH, 0f);
		}
	}
}
