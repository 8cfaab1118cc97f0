/*
 * Fades a sprite in while sliding it back to its start position over DELAY frames, after an
 * optional wait. The DepthSorter moves by the same offset. Kill snaps everything back to the
 * start.
 */
using UnityEngine;

public class RiseGfx : Gfx
{
    public const int DELAY = 3;

    public float startZPos;
    public Vector3 startV;
    public int count;
    public int wait;
    public float vy;
    public float alphaStep;
    public bool up;
    public string name;

    public RiseGfx(SpriteRenderer r, DepthSorter ds, int wait = 0, bool up = true) : base(r)
    {
        float height = -16;

        this.count = DELAY;
        this.ds = ds;
        this.wait = wait;
        this.up = up;
        this.name = r.name;

        startZPos = ds.zPos;
        startV = transform.localPosition;

        transform.localPosition = startV + new Vector3(0f, height);

        float dir = up ? 1 : -1;
        Color c = renderer.color;
        c.a = 0;
        renderer.color = c;

        // height is not flipped by dir. With up true, vy is -16/3 and the sprite steps to -10.7
        // then -5.3. With up false, it is placed at -16 but then moves to +10.7.
        vy = (height / count) * dir;
        alphaStep = 1f / count;

        active = true;
    }

    public override void Main()
    {
        if (wait > 0)
        {
            wait--;
            return;
        }

        count--;
        if (count > 0)
        {
            if (transform == null)
            {
                active = false;
                Debug.Log("Transform destroyed? " + name);
                return;
            }

            transform.localPosition = startV + new Vector3(0f, count * vy);
            ds.zPos = startZPos + count * vy;
            Color c = renderer.color;
            // Alpha is 1/3 at count 2 and 2/3 at count 1, and the final frame only clears active.
            c.a = 1f - count * alphaStep;

            renderer.color = c;
        }
        else
        {
            active = false;
        }
    }

    public override void Kill(bool pool = true)
    {
        // in case rise kills something before it can mess with it
        if (transform != null)
            transform.localPosition = startV;

        ds.zPos = startZPos;
        Color c = renderer.color;
        c.a = 1;
        renderer.color = c;

        // Only a downward rise removes the object, using the DESTROY_OBJ method set by the base
        // constructor.
        if (!up)
            base.Kill(pool);
    }
}
