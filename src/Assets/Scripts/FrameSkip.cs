// Whether this frame is skipped, for scripts that step once a frame at the game's rate. The host runs
// frames at that rate, so none is skipped.
public static class FrameSkip {
  public static bool yes;
}
