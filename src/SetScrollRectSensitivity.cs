/*
 * Multiplies the required ScrollRect's scroll sensitivity by 16 once in Awake, on every platform.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class SetScrollRectSensitivity : MonoBehaviour
{
    private const float WINDOWS_MULTIPLIER = 16.0f;
    void Awake()
    {
        GetComponent<ScrollRect>().scrollSensitivity *= WINDOWS_MULTIPLIER;
    }
}
