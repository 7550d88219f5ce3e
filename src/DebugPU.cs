/*
 * Logs a message each time this component is enabled or disabled.
 */
using UnityEngine;

public class DebugPU : MonoBehaviour {
    void OnEnable()
    {
        Debug.Log("ENABLED");
    }
    void OnDisable()
    {
        Debug.Log("DISABLED");
    }
}
