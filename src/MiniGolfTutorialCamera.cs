/*
 * Adds camera gesture amounts, each clamped to 0..1. Once the sum exceeds Amplitude it advances
 * the tutorial: PinchDone during the pinch step and BallPlaced otherwise. The sum resets after
 * that and on disable.
 */
using UnityEngine;

public class MiniGolfTutorialCamera : MiniGolfTutorial
{
    public float Amplitude;
    float currentAmplitude;

    public void AddAmplitude(float d)
    {
        currentAmplitude += Mathf.Clamp01(d);
    }

    void Update()
    {
        if (currentAmplitude > Amplitude)
        {
            if (mGM.mGTM.CurrentStep == MiniGolfTutorialManager.TutorialStep.CameraPinch)
                mGM.mGTM.PinchDone();
            else
                mGM.mGTM.BallPlaced();

            currentAmplitude = 0f;
        }
    }

    void OnDisable()
    {
        currentAmplitude = 0f;
    }
}
