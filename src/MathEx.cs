/// <summary>
/// Additional math utilities not included Base Class Library
/// </summary>
public static class MathEx {
    /// <summary>
    /// Limits a value to with a minimum and maximum.
    /// </summary>
    /// <param name="min">Lower limit.</param>
    /// <param name="max">Upper limit.</param>
    /// <param name="val">Value.</param>
    /// <returns>
    /// val when min &lt;= val &lt;= max, 
    /// max when val &gt; max, 
    /// min when val &lt; min
    /// </returns>
    public static int Clamp(int min, int max, int val)
    {
        if (val > max) {
            return max;
        }
        else if (val < min) {
            return min;
        }
        return val;
    }
}
