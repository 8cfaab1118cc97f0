/*
 * Moves one piece of thrown debris per frame. It damps its speed, adds gravity to a height axis z
 * and bounces off wall or occupied tiles. It either lands with a bounce on walkable ground or,
 * over a missing tile, sinks with heavier damping. It then draws at the flipped map y minus z,
 * feeds 15.7 − z to its DepthSorter, and fades or flickers until active is cleared.
 */
using UnityEngine;

public class DebrisGfx : Gfx {

	public const float BOUNCE = 0.9f;
	public const float DAMPING = 0.98f;
	public const float PIT_DAMPING = 0.68f;
	public const float GRAVITY = 0.5f;
	public const int DELAY = 45;
	public const int FLICKER_DELAY = 15;
	public const float FADE_DEPTH = 32f;
	public const float FADE_STEP = 1 / 32f;

	public bool killOffScreen;
	public Vector3 speed;
	public Vector3 size; //width, height, -
	public float damping;
	/// <summary>
	/// Once set, wall collision is skipped and horizontal damping stays at PIT_DAMPING.
	/// </summary>
	public bool falling;
	public int count;
	public Pos p;
	public Color showCol;

	public DebrisGfx(SpriteRenderer renderer, DepthSorter ds, Vector3 v, Vector3 speed, Vector3 size) : base(null) {
		this.renderer = renderer;
		this.ds = ds;
		this.gameObject = renderer.gameObject;
		this.transform = renderer.transform;
		this.v = v;
		this.speed = speed;
		this.size = size;
		damping = DAMPING;
		active = true;
		count = DELAY;
		showCol = Tile.SHOW_COL;
		killOffScreen = true;
		killMethod = KillMethod.LEVEL_SPRITE_POOL;
	}

	public static float vx;
	public static float vy;
	public static float avx;
	public static float avy;
	public static float cx;
	public static float cy;
	public static Tile.Dir dir;
	public static Rect tile = new Rect(0, 0, Tile.SIZE, Tile.SIZE);
	public override void Main() {
		speed.x *= damping;
		speed.y *= damping;
		// Positive z draws lower on screen, so gravity adds 0.5 a frame toward positive z, and
		// negative z is height above the floor.
		speed.z = DAMPING * speed.z + GRAVITY;
		v += speed;

		Tile tStand = null; //tile that entity is standing on

		if(!falling) { //debris resist tall walls by flying on top of them; falling into pits is different
			int px = Mathf.FloorToInt((v.x - size.x) / Tile.SIZE);
			int py = Mathf.FloorToInt((v.y - size.y) / Tile.SIZE);
			int qx = Mathf.FloorToInt((v.x + size.x) / Tile.SIZE);
			int qy = Mathf.FloorToInt((v.y + size.y) / Tile.SIZE);
			// Visits every tile the box v ± size touches; occupied tiles block even when they are
			// not walls.
			for(int zx=px;zx<=qx;zx++) for(int zy=py;zy<=qy;zy++) {
				p.x = zx;
				p.y = zy;
				tile.x = zx * Tile.SIZE;
				tile.y = zy * Tile.SIZE;
				gc.map.tiles.TryGetValue(p, out tStand);
				if(tStand != null && (tStand.prop & Tile.Prop.WALL) != 0 || gc.map.occupied.ContainsKey(p)) {
					if(v.x - size.x < tile.x + tile.width && v.x + size.x > tile.x && v.y - size.y < tile.y + tile.height && v.y + size.y > tile.y) {
						cx = tile.x + tile.width * 0.5f;
						cy = tile.y + tile.height * 0.5f;
						vx = v.x - cx;
						vy = v.y - cy;
						avx = Mathf.Abs(vx);
						avy = Mathf.Abs(vy);
						// Picks the side to push out through by the larger of the two center
						// offsets; DOWN here means larger map y. If the offsets are equal
						// off-axis, no test matches and the shared static dir keeps its last
						// value.
						if(v.x > cx && v.y > cy && avy < avx) dir = Tile.Dir.RIGHT;
						if(v.x > cx && v.y > cy && avy > avx) dir = Tile.Dir.DOWN;
						if(v.x < cx && v.y > cy && avy > avx) dir = Tile.Dir.DOWN;
						if(v.x < cx && v.y > cy && avy < avx) dir = Tile.Dir.LEFT;
						if(v.x < cx && v.y < cy && avy < avx) dir = Tile.Dir.LEFT;
						if(v.x < cx && v.y < cy && avy > avx) dir = Tile.Dir.UP;
						if(v.x > cx && v.y < cy && avy > avx) dir = Tile.Dir.UP;
						if(v.x > cx && v.y < cy && avy < avx) dir = Tile.Dir.RIGHT;

						if(v.y == cy && v.x > cx) dir = Tile.Dir.RIGHT;
						if(v.x == cx && v.y > cy) dir = Tile.Dir.DOWN;
						if(v.y == cy && v.x < cx) dir = Tile.Dir.LEFT;
						if(v.x == cx && v.y < cy) dir = Tile.Dir.UP;
						switch(dir) {
							case Tile.Dir.UP:
								v.y = tile.y - size.y;
								speed.y *= -1;
								break;
							case Tile.Dir.RIGHT:
								v.x = tile.x + tile.width + size.x;
								speed.x *= -1;
								break;
							case Tile.Dir.DOWN:
								v.y = tile.y + tile.height + size.y;
								speed.y *= -1;
								break;
							case Tile.Dir.LEFT:
								v.x = tile.x - size.x;
								speed.x *= -1;
								break;
						}
					}
				}
			}
		}

		p.x = Mathf.FloorToInt(v.x / Tile.SIZE);
		p.y = Mathf.FloorToInt(v.y / Tile.SIZE);

		gc.map.tiles.TryGetValue(p, out tStand);
		// Over a missing tile, sinking starts only once z is above 0, that is, below floor level.
		if (tStand == null) { //falling into pit
			if(v.z > 0) {
				damping = PIT_DAMPING;
				falling = true;
			}
		} else if ((tStand.prop & Tile.Prop.WALKABLE) != 0 && !gc.map.occupied.ContainsKey(p)) { //falling back down after being raised by speed.z
			if (v.z > 0) {
				v.z = 0;
				// Landing clamps z to 0 and reverses the vertical speed at 90% strength.
				speed.z = -speed.z * BOUNCE;
			}
		}

		objPos.x = Mathf.Floor(v.x);
		objPos.y = Mathf.Floor(gc.map.pixelHeight - (v.y + v.z));
		objPos.z = transform.localPosition.z;
		transform.localPosition = objPos + Tile.PIX_FIX;

		ds.zPos = 15.7f - v.z;

		// Ends it once it sinks past FADE_DEPTH (32) or leaves the screen, but only when
		// killOffScreen is set.
		if(killOffScreen && (v.z > FADE_DEPTH || !gc.OnScreen(objPos.x, objPos.y, 16f))) {
			active = false;
			return;
		}

		if(count > 0) {
			count--;
			showCol = renderer.color;
			if(v.z > 0)
				showCol.a = 1 - v.z * FADE_STEP;
			else
				showCol.a = 1;
			// In the last 15 frames alpha is zeroed on even counts, so the sprite blinks, and at
			// count 0 it ends hidden.
			if(count <= FLICKER_DELAY) {
				if((count & 1) != 1)
					showCol.a = 0;
				if(count == 0)
					active = false;
			}
			renderer.color = showCol;
		}
	}
}
