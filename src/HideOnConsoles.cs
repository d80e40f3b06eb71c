using UnityEngine;

/// <summary>
/// Awake is empty, so this component has no effect at present.
/// </summary>
public class HideOnConsoles : MonoBehaviour
{
    void Awake()
    {

    }
}
