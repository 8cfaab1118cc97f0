/*
 * Base type for per-frame sprite effects. It holds the sprite's renderer, transform and position,
 * and it offers pixel-snapped placement and alpha fading. It also chooses how the object is
 * removed. Subclasses override Main for their per-frame motion and may override Kill. All
 * instances share the static gc and the static scratch vector objPos.
 */
using UnityEngine;

public class Gfx
{
    public enum KillMethod { NONE, LEVEL_SPRITE_POOL, DESTROY_OBJ };

    public static GameController gc;
    public bool active;
    public GameObject gameObject;
    public Transform transform;
    public SpriteRenderer renderer;
    public Animator animator;
    public Vector3 v;
    public KillMethod killMethod;
    public DepthSorter ds; // level sprites need their DepthSorter
    public int gfxNum;
    public static int gfxCount;

    // NOTE: this constructor must be overridden when applicable
    public Gfx(SpriteRenderer r = null)
    {
        if (r != null)
        {
            renderer = r;
            gameObject = r.gameObject;
            transform = r.transform;
        }

        killMethod = KillMethod.DESTROY_OBJ;

        // Pre-increment, so the first instance created gets 1.
        gfxNum = (++gfxCount);
    }

    /// <summary>
    /// One vector shared by every instance, so its value is only meaningful right after the call
    /// that wrote it.
    /// </summary>
    protected static Vector3 objPos = new Vector3();
    public virtual void Main()
    {
    }

    public virtual void Kill (bool pool = true)
    {
        // NONE matches no case, so Kill does nothing for it.
        switch (killMethod)
        {
            case KillMethod.LEVEL_SPRITE_POOL:
                gc.DestroySpriteObj(renderer, ds, pool);
                break;
            case KillMethod.DESTROY_OBJ:
                if (ds != null)
                    ds.active = false;

                GameObject.Destroy(gameObject);
                break;
        }
    }

    public void SetPosition (float x, float y, float z = 0)
    {
        v.x = x;
        v.y = y;
        v.z = z;

        // Only the transform is snapped to whole pixels, while v keeps the exact value.
        objPos.x = Mathf.Round(x);
        objPos.y = Mathf.Round(y);
        objPos.z = z;

        transform.localPosition = objPos;
    }

    public void SetPosFromMap (float x, float y, Map map)
    {
        v.x = x;
        // Flips y from map space: with pixelHeight 240, a y of 40 becomes 200.
        v.y = map.pixelHeight - y;

        objPos.x = Mathf.Round(x);
        objPos.y = Mathf.Round(v.y);
        objPos.z = 0;

        transform.localPosition = objPos;
    }

    public void FadeAlpha(float step)
    {
        Color c = renderer.color;
        float a = c.a + step;

        // Clamped to 0..1, so an alpha of 0.9 stepped by 0.2 gives 1.
        if (a < 0)
            a = 0;
        if (a > 1)
            a = 1;

        c.a = a;
        renderer.color = c;
    }
}
