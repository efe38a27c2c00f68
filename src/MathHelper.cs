/*
 * Rounds randomly up or down: 2.3 gives 3 with probability 0.3, else 2.
 */
using System;
using UnityEngine;

public static class MathHelper
{
    public static int RoundToRandomInt(float val)
    {
        int floor = Mathf.FloorToInt(val);
        int ceil = Mathf.CeilToInt(val);

        return UnityEngine.Random.value < val - floor ? ceil : floor;
    }
}
