/*
 * Exposes a flag that turns true once Unity raises Application.quitting, subscribed at load by
 * RunOnStart.
 */
using UnityEngine;

public static class GameUtil
{
    private static bool _isQuitting = false;

    public static bool isQuitting
    {
        get { return _isQuitting; }
    }

    [RuntimeInitializeOnLoadMethod]
    static void RunOnStart()
    {
        Application.quitting += OnQuitting;
    }

    static void OnQuitting()
    {
        _isQuitting = true;
    }
}
