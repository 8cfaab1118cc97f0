/*
 * Drifts a leaf sprite with a sine-driven sway and settles it where it meets a map tile. It fades
 * the leaf by height and then flickers it out. Each Main call updates speed and position, looks up
 * the tile underneath, and writes screen position and depth. It then runs the visibility
 * countdown.
 */
using UnityEngine;

public class LeafDebrisGfx : Gfx
{
    public const float DAMPING = 0.9f;
    public const float GRAVITY = 0.025f;
    public const int DELAY = 90;
    public const int FLICKER_DELAY = 15;

    public const float FADE_DEPTH = 32f;
    public const float FADE_STEP = 0.03125f;

    public float r;
    public float rStep;
    public bool killOffScreen;
    public Vector3 speed;
    public float gravity;
    public float damping;
    public Pos p;
    public bool landed;
    public int count;
    public Color showCol;

    public static float sin;
    public static float vx, vy, avx, avy, cx, cy;
    public static Tile.Dir dir;

    public LeafDebrisGfx(SpriteRenderer renderer, DepthSorter ds, Vector3 v) : base()
    {
        active = true;
        this.renderer = renderer;
        this.ds = ds;
        gameObject = renderer.gameObject;
        transform = renderer.transform;
        this.v = v;

        r = Rng.GetFloat(1);
        rStep = Rng.GetFloat(-0.25f, 0.25f);
        gravity = GRAVITY + 0.0125f * Rng.GetFloat(1);
        damping = DAMPING;
        speed.x = Rng.GetFloat(-gravity, gravity);

        count = DELAY;
        showCol = Tile.SHOW_COL;
        killOffScreen = true;
        killMethod = KillMethod.LEVEL_SPRITE_POOL;

        // The leaf starts hidden until the first Main call overwrites the alpha in the countdown
        // step.
        renderer.color = Tile.HIDE_COL;
    }

    public static Rect tile = new Rect(0f, 0f, Tile.SIZE, Tile.SIZE);

    public override void Main()
    {
        speed.x *= damping;
        speed.y *= damping;
        speed.z = damping * speed.z + gravity;

        // wind
        r += rStep;
        // r advances by rStep each frame, so sin swings between -1 and 1. This pushes x both ways
        // but only ever adds to z speed.
        sin = Mathf.Sin(r);

        speed.x += sin * gravity * 6;
        speed.z += Mathf.Abs(sin) * gravity;

        v += speed;

        Tile tile = null;
        // Dividing by 16 and flooring gives the tile key.
        p.x = Mathf.FloorToInt(v.x * 0.0625f);
        p.y = Mathf.FloorToInt(v.y * 0.0625f);

        gc.map.tiles.TryGetValue(p, out tile);

        // Landing happens over a tile with z strictly between 0 and 3.2. There z is zeroed and
        // gravity removed, and damping 0.1 stops the leaf within a few frames.
        if (tile != null && v.z > 0f && v.z < 3.2f) 
        {
            v.z = 0;
            gravity = 0;
            damping = 0.1f;
            landed = true;
        }

        objPos.x = Mathf.Floor(v.x);
        // Height is added to y before the flip into screen space.
        objPos.y = Mathf.Floor(gc.map.pixelHeight - (v.y + v.z));
        objPos.z = transform.localPosition.z;

        transform.localPosition = objPos + Tile.PIX_FIX;
        ds.zPos = 15.7f - v.z;

        // leaf gfx die if gone far above screen
        if (killOffScreen)
        {
            if (v.z > FADE_DEPTH || !gc.OnScreen(objPos.x, objPos.y, 16))
            {
                active = false;
                return;
            }
        }

        if (count > 0)
        {
            count--;
            showCol = renderer.color;

            if (v.z > 0) 
                showCol.a = 1 - (v.z * FADE_STEP);
            else
                showCol.a = 1;

            if (count <= FLICKER_DELAY)
            {
                // During the last 15 frames, even counts hide the leaf, which gives the flicker.
                if ((count & 1) != 1)
                    showCol.a = 0;

                if (count == 0)
                    active = false;
            }

            renderer.color = showCol;
        }
    }
}
