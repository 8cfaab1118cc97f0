using System;

// Easing curves with EaseGfx's signature: t the step, b the start, c the change, d the steps.
// Nope and Stab go out and come back to the start (a bump and a jab).
public static class Easing {
  public static double Linear(double t, double b, double c, double d) {
    return c * t / d + b;
  }

  public static double Nope(double t, double b, double c, double d) {
    return b + c * 0.25 * Math.Sin(Math.PI * t / d);
  }

  public static double Stab(double t, double b, double c, double d) {
    double h = t / d;
    return b + c * 0.5 * (h < 0.5 ? h * 2 : 2 - h * 2);
  }

  public static double QuadEaseInOut(double t, double b, double c, double d) {
    if ((t /= d / 2) < 1) return c / 2 * t * t + b;
    t--;
    return -c / 2 * (t * (t - 2) - 1) + b;
  }

  public static double CubicEaseOut(double t, double b, double c, double d) {
    t = t / d - 1;
    return c * (t * t * t + 1) + b;
  }

  public static double BackEaseOut(double t, double b, double c, double d) {
    double s = 1.70158;
    t = t / d - 1;
    return c * (t * t * ((s + 1) * t + s) + 1) + b;
  }

  public static double QuintEaseIn(double t, double b, double c, double d) {
    t /= d;
    return c * t * t * t * t * t + b;
  }
}
