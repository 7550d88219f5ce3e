/*
 * Schedules random emergencies on a repeating countdown whose remaining seconds are stored in
 * CityBuilderProfileManager.timers. LaunchTimer starts the timer from the stored seconds, or marks
 * an emergency due at once when none remain. Update pauses during the tutorial or while timers is
 * null.
 */
using UnityEngine;

public class Emergency : MonoBehaviour
{
    public CityBuilderManager CBManager;
    public CityBuilderTimer Timers;
    public int BaseTime = 600;
    public float Cap = 0.5f;
    public int MaxTotalEmergencies = 5;
    public Sprite Thumbnail;

    float t;
    bool _OnEmergency;
    bool _TimerOnProgress;
    bool startTimer;

    public void LaunchTimer()
    {
        startTimer = true;
        if (CityBuilderProfileManager.timers.TimeRemainingForEmergency <= 0)
        {
            _OnEmergency = true;
        }
        else
        {
            _TimerOnProgress = true;
            Timers.LaunchTimer(CityBuilderProfileManager.timers.TimeRemainingForEmergency);
        }
    }

    private void Update()
    {
        if (CBManager.TutoManager.startTuto == true || CityBuilderProfileManager.timers == null)
            return;
        if (_TimerOnProgress)
        {
            _TimerOnProgress = Timers.TimerIsInProgress();
            if (!_TimerOnProgress)
            {
                _OnEmergency = true;
            }
            else
            {
                // Storing the remaining seconds every frame lets a later LaunchTimer resume from
                // them.
                CityBuilderProfileManager.timers.TimeRemainingForEmergency = Timers.GetTimerSecond();
            }
        }
        else if (_OnEmergency)
        {
            _OnEmergency = false;
            float status = Random.Range(0f, 1f);
            // An emergency launches only when the roll exceeds Cap. With Cap 0.5, that is about
            // half the time. The countdown restarts at BaseTime either way.
            if (status > Cap)
            {
                CBManager.LaunchEmergency();
            }
            CityBuilderProfileManager.timers.TimeRemainingForEmergency = BaseTime;
            LaunchTimer();
        }
    }
}
