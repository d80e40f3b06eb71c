/*
 * Deactivates its GameObject in Awake when running on a console platform.
 */
using UnityEngine;

public class HideOnConsoles : MonoBehaviour
{
    void Awake()
    {
        if (Application.isConsolePlatform)
            gameObject.SetActive(false);
    }
}
