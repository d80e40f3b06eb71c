/*
 * Logs each enable and disable of this component, passing itself as the log context.
 */
using UnityEngine;

public class LogOnDisable : MonoBehaviour
{
    private void OnEnable()
    {
        Debug.Log(this + " was enabled", this);
    }
    private void OnDisable()
    {
        Debug.Log(this + " was disabled", this);
    }
}
