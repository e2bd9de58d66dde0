/*
 * Shared epsilon tolerance for floating-point comparisons: one millionth.
 */
using UnityEngine;

public static class FloatConst {
    public static double EPS = 0.000001;
}
