/*
 * Quits the application through Application.Quit when Exit is called.
 */
using UnityEngine;

public class ExitApp : MonoBehaviour {

    public void Exit()
    {
        Application.Quit();
    }
}
