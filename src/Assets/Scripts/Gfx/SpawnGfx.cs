/*
 * Plays a short flashing hop on a spawned sprite by swapping in the flash material and bouncing
 * the sprite for 11 frames. Release then restores position, depth and the original material. Kill
 * only calls Release, at most once, and never destroys the object.
 */
using UnityEngine;

public class SpawnGfx : Gfx
{
    public const float GRAV = 1.2f;
    public const float DAMP = 0.98f;

    public Material startMaterial;
    public float startZPos;
    public Vector3 startV;
    public int count;
    public float hop;
    public float vy;
    public float flashStep;
    public bool released;

    public SpawnGfx(SpriteRenderer r, DepthSorter ds) : base(r)
    {
        killMethod = KillMethod.NONE;
        this.ds = ds;
        this.count = 12;
        this.startMaterial = r.material;

        startZPos = ds.zPos;
        startV = transform.localPosition;

        r.material = Lib.inst.flashMaterial;

        hop = 0;
        vy = -8;
        flashStep = 1f / count;

        active = true;
    }

    public override void Main ()
    {
        count--;
        if (count > 0)
        {
            vy = (vy * DAMP) + GRAV;
            // On the first frame, vy becomes -8 * 0.98 + 1.2 = -6.64, so hop rises by 6.64.
            // Gravity then turns it around, and a negative hop bounces back from 0.
            hop -= vy;

            if (hop < 0)
            {
                vy = -vy;
                hop = 0;
            }

            transform.localPosition = startV + new Vector3(0f, hop);
            ds.zPos = startZPos + hop;

            // The flash amount falls from 11/12 toward 1/12 as count drops.
            renderer.material.SetFloat(Lib.flashAmountId, flashStep * count);
        }
        else
        {
            active = false;
        }
    }

    public void Release ()
    {
        transform.localPosition = startV;
        ds.zPos = startZPos;
        renderer.material = startMaterial;
        active = false;
        released = true;
    }

    public override void Kill(bool pool = true)
    {
        if (!released)
            Release();
    }
}
