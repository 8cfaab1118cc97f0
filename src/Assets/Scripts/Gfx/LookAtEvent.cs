/*
 * Pans the camera from its current spot to the average position of a list of tiles, runs an action
 * there, and pans back to the camera's target. It is a state machine advanced by one Main call per
 * frame. INIT captures both ends, GOTO and RETURN drive an EaseGfx until it reports inactive, and
 * the pause states count down fixed delays. If lookAts holds two or more entries when the return
 * would start, the event ends at the destination instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LookAtEvent
{
    public const int GOTO_FRAMES = 15;
    public const int RETURN_FRAMES = 15;

    public const int GOTO_PAUSE_DELAY = 10;
    public const int RETURN_PAUSE_DELAY = 10;

    public enum State { INIT, GOTO, GOTO_PAUSE, WATCH, RETURN_PAUSE, RETURN, FINISH };
    public delegate double Ease(double t, double b, double c, double d);

    public bool active;
    public CameraControl c;
    public State state;
    public Ease ease;
    public List<Tile> targets;
    public Action action;
    public EaseGfx gfx;

    public Vector3 dest;
    public Vector3 home;
    public int count;
    public int delay;

    public LookAtEvent(CameraControl c, List<Tile> targets, Action action)
    {
        this.c = c;
        this.targets = targets;
        this.action = action;

        active = true;
        state = State.INIT;
    }

    public void Main()
    {
        switch (state)
        {
            case State.INIT:
                home = c.cam.transform.localPosition;
                dest = Tile.AveragePosition(targets);
                // Keeps the camera's depth so only x and y are eased.
                dest.z = home.z;

                gfx = new EaseGfx(c.cam.gameObject, home, dest, Easing.QuadEaseInOut, GOTO_FRAMES, EaseGfx.Transit.POSITION);
                state = State.GOTO;
                break;
            case State.GOTO:
                if (gfx.active)
                {
                    gfx.Main();
                }
                else
                {
                    // The state changes on the call that finds gfx already inactive, without a
                    // further gfx.Main.
                    count = GOTO_PAUSE_DELAY;
                    state = State.GOTO_PAUSE;
                }
                break;
            case State.GOTO_PAUSE:
                // A count of 10 takes 10 calls to reach 0 and an 11th call to enter WATCH.
                if (count > 0)
                    count--;
                else
                    state = State.WATCH;
                break;
            case State.WATCH:
                // The action runs exactly once, then the event moves straight on to the return
                // pause.
                action();
                count = RETURN_PAUSE_DELAY;
                state = State.RETURN_PAUSE;
                break;
            case State.RETURN_PAUSE:
                if (count > 0)
                {
                    count--;
                }
                else if (c.lookAts.Count >= 2)
                {
                    active = false;
                }
                else
                {
                    state = State.RETURN;
                    // The return goes to c.target rather than to the position recorded in INIT.
                    home = c.target; // return to player
                    home.z = c.cam.transform.localPosition.z;
                    gfx = new EaseGfx(c.cam.gameObject, dest, home, Easing.QuadEaseInOut, RETURN_FRAMES, EaseGfx.Transit.POSITION);
                }
                break;
            case State.RETURN:
                if (gfx.active)
                {
                    gfx.Main();
                }
                else
                {
                    c.SkipPan();
                    state = State.FINISH;
                    active = false;
                }
                break;
        }
    }

}
