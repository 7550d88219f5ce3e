/*
 * Plays the wheel stop sound effect when StopWheelSound is called.
 */
using UnityEngine;

public class GamblingStopWheelSound : MonoBehaviour 
{
    public void StopWheelSound()
    {
        CityBuilderManager.AudioSFX.Play("gamble_wheel_stop");
    }
}
