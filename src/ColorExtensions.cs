using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Color is a struct, so the copy is edited and the caller's value stays unchanged.
/// </summary>
public static class ColorExtensions
{
    /// <summary>
    /// Creates a new color the is the same as the color argument but with a new alpha value
    /// </summary>
    public static Color WithAlpha(this Color color, float alpha)
    {
        Color newColor = color;
        newColor.a = alpha;
        return newColor;
    }
}
