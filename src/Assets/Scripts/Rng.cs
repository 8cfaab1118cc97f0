using System;

// Seeded random numbers (xorshift), so that a run can be repeated from its seed.
public static class Rng {
  public static uint seed;
  static uint state = 1;

  // A seed of 0 picks one from the clock.
  public static void Init(uint s) {
    if (s == 0) s = (uint)Environment.TickCount | 1;
    seed = state = s;
  }

  static uint Next() {
    state ^= state << 13;
    state ^= state >> 17;
    state ^= state << 5;
    return state;
  }

  // 0 to n - 1.
  public static int GetInt(int n) {
    if (n <= 0) return 0;
    return (int)(Next() % (uint)n);
  }

  // 1 to n.
  public static int GetInt1(int n) {
    return GetInt(n) + 1;
  }

  public static float GetFloat(float max) {
    return (Next() / 4294967296f) * max;
  }

  public static float GetFloat(float min, float max) {
    return min + GetFloat(max - min);
  }

  public static bool CoinFlip() {
    return (Next() & 1) == 1;
  }

  public static T Pick<T>(T[] items) {
    return items[GetInt(items.Length)];
  }

  // An index drawn in proportion to its weight; with no weight at all, the first.
  public static int GetWeighted(float[] weights) {
    float total = 0;
    for (int i = 0; i < weights.Length; i++) total += weights[i];
    if (total <= 0) return 0;
    float r = GetFloat(total);
    for (int i = 0; i < weights.Length; i++) {
      r -= weights[i];
      if (r < 0 && weights[i] > 0) return i;
    }
    for (int i = weights.Length - 1; i > 0; i--) {
      if (weights[i] > 0) return i;
    }
    return 0;
  }
}
