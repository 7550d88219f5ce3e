/*
 * Runs a countdown on a System.Timers.Timer that ticks every second and raises OnTimeOver when the
 * remaining time reaches zero. LaunchTimer replaces any running timer, and each tick subtracts the
 * real time elapsed from _TimeSpan. Pause stores the remaining span, and Resume relaunches from
 * it. Ticks, and so OnTimeOver handlers, run on a thread pool thread rather than Unity's main
 * thread.
 */
using UnityEngine;
using System;
using System.Timers;

public class CityBuilderTimer : MonoBehaviour
{
    private Timer _Timer;
    private TimeSpan _TimeSpan;
    private bool _OnPause;
    private TimeSpan _TimeRemaining;
    private DateTime _LastElapsed;

    public event System.Action OnTimeOver
    {
        add { _OnTimeOver += value; }
        remove { _OnTimeOver -= value; }
    }

    private event System.Action _OnTimeOver;

    public void LaunchTimer(int t)
    {
        // The cast truncates the result. For example, with the multiplier at 0.5, t = 125 becomes
        // 62 seconds. The TimeSpan constructor normalizes large second counts, so 3725 becomes 1 h
        // 2 min 5 s.
        int lTime = (int)(t * (CityBuilderManager.TGodMode ? CityBuilderManager.MTimer : 1f));
        LaunchTimer(new TimeSpan(0, 0, lTime));
    }

    public void LaunchTimer(TimeSpan tS)
    {
        // The old handler is detached and the old timer disposed, so an earlier countdown cannot
        // keep subtracting from the new span.
        if (_Timer != null)
        {
            _Timer.Stop();
            _Timer.Elapsed -= _Timer_Elapsed;
            _Timer.Dispose();
        }
        _Timer = new Timer(1000);
        _Timer.Elapsed += new ElapsedEventHandler(_Timer_Elapsed);
        _Timer.Start();
        _LastElapsed = DateTime.UtcNow;
        _TimeSpan = tS;
    }

    /// <summary>
    /// Return the time in second.
    /// </summary>
    public int GetTimerSecond()
    {
        int lResult = 0;
        // Only positive parts are added and milliseconds are dropped. For example, 1 d 2 h 3 min 4
        // s gives 93784, and a span that went negative gives 0.
        if (_TimeSpan.Days > 0)
        {
            lResult += 86400 * _TimeSpan.Days;
        }
        if (_TimeSpan.Hours > 0)
        {
            lResult += 3600 * _TimeSpan.Hours;
        }
        if (_TimeSpan.Minutes > 0)
        {
            lResult += 60 * _TimeSpan.Minutes;
        }
        if (_TimeSpan.Seconds > 0)
        {
            lResult += _TimeSpan.Seconds;
        }
        return lResult;
    }

    public string GetTimer()
    {
        string lResult = string.Empty;
        // Formats by the largest non-zero unit: 1 h 5 min 9 s shows "01:05:09", while 45 s shows
        // "45". Days show "DDjHH:MM" without seconds. Zero or negative spans give an empty string.
        if (_TimeSpan.Days > 0)
        {
            lResult = string.Format("{0:00}j{1:00}:{2:00}", _TimeSpan.Days, _TimeSpan.Hours, _TimeSpan.Minutes);
        }
        else if (_TimeSpan.Hours > 0)
        {
            lResult = string.Format("{0:00}:{1:00}:{2:00}", _TimeSpan.Hours, _TimeSpan.Minutes, _TimeSpan.Seconds);
        }
        else if (_TimeSpan.Minutes > 0)
        {
            lResult = string.Format("{0:00}:{1:00}", _TimeSpan.Minutes, _TimeSpan.Seconds);
        }
        else if (_TimeSpan.Seconds > 0)
        {
            lResult = string.Format("{0:00}", _TimeSpan.Seconds);
        }

        return lResult;
    }

    public void Pause()
    {
        if (_TimeSpan.TotalSeconds > 0)
        {
            _OnPause = true;
            _Timer.Stop();
            _TimeRemaining = _TimeSpan;
        }
    }

    public void Resume()
    {
        if (_OnPause)
        {
            _OnPause = false;
            LaunchTimer(_TimeRemaining);
        }
    }

    public bool TimerIsOnPause()
    {
        return _OnPause;
    }

    public bool TimerIsInProgress()
    {
        if (_Timer == null)
        {
            // Reports true before any launch and while paused. Otherwise it reports whether the
            // timer is still enabled.
            return true;
        }

        if (_OnPause)
        {
            return true;
        }

        return _Timer.Enabled;
    }

    public void SkipTimer()
    {
        if (_TimeSpan.TotalSeconds > 0)
        {
            // Stops ticking without zeroing _TimeSpan and without raising OnTimeOver.
            _Timer.Stop();
        }
    }

    private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        DateTime dT = e.SignalTime.ToUniversalTime();

        // Subtracts the actual wall time since the last tick, not a fixed second, so late ticks
        // still count in full. Converting both values to UTC lets the local SignalTime stored
        // below be compared with the UTC start time.
        TimeSpan tS = dT.ToUniversalTime().Subtract(_LastElapsed.ToUniversalTime());
        _TimeSpan = _TimeSpan.Subtract(tS);

        _LastElapsed = e.SignalTime;

        if (_TimeSpan.TotalSeconds <= 0)
        {
            _Timer.Stop();
            if (_OnTimeOver != null)
            {
                _OnTimeOver();
            }
        }
    }
}
