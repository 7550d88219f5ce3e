using UnityEngine;

/// <summary>
/// Simple debug script to place some breakpoints
/// </summary>
public class OnEnableBreakpoint : MonoBehaviour {

    /// <summary>
    /// Logs to the console on enable and disable, to help trace activation order.
    /// </summary>
    void OnDisable()
    {
        Debug.Log("PrintOnDisable: script was disabled");
    }
    void OnEnable()
    {
        Debug.Log("PrintOnEnable: script was enabled");
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
