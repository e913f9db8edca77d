using UnityEngine;

public static class ColorHelpers
{
    /// <summary>
    /// Returns the colour with only its alpha replaced.
    /// </summary>
    public static Color SetAlpha(this Color color, float alpha)
    {
        color.a = alpha;
        return color;
    }
}
