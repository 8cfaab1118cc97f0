/*
 * Moves a sprite ballistically each frame. It damps the speed per axis, adds gravity, and snaps
 * the position to whole pixels. It marks itself inactive once off screen.
 */
using UnityEngine;

public class GravityGfx : Gfx
{
    public bool killOffScreen;
    public Vector3 gravity;
    public Vector3 speed;
    public Vector3 damping;

    public GravityGfx(SpriteRenderer renderer, Vector3 pos, Vector3 speed, Vector3 damping, Vector3 gravity) : base()
    {
        this.renderer = renderer;
        gameObject = renderer.gameObject;
        transform = renderer.transform;

        this.v = pos;
        this.speed = speed;
        this.gravity = gravity;
        this.damping = damping;

        active = true;
        killOffScreen = true;

        objPos = new Vector3();
    }

    public override void Main()
    {
        // The z speed is not damped. Example: speed.y 2, damping.y 0.5 and gravity.y -1 give a new
        // speed.y of 0.
        speed.x *= damping.x;
        speed.y *= damping.y;
        speed += gravity;

        v += speed;

        objPos.x = Mathf.Floor(v.x);
        objPos.y = Mathf.Floor(v.y);
        objPos.z = transform.localPosition.z;
        transform.localPosition = objPos + Tile.PIX_FIX;

        if (killOffScreen && !gc.OnScreen(objPos.x, objPos.y, 16))
            active = false;
    }
}
