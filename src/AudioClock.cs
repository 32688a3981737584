using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The audio (DSP) clock and alarms on it. An alarm fires once, in the first update of its type
/// in which the clock has reached its time, and gets the clock's time then.
/// </summary>
public static class AudioClock
{
    private static readonly List<(AudioUpdateType type, double time, Action<double> action)> _alarms = new List<(AudioUpdateType, double, Action<double>)>();

    public static double DSPTime => AudioSettings.dspTime;

    public static void AddAlarm(AudioUpdateType type, double time, Action<double> action) => _alarms.Add((type, time, action));

    /// <summary>
    /// Run by the AudioManager at each update of that type.
    /// </summary>
    internal static void RingAlarms(AudioUpdateType type)
    {
        double now = DSPTime;
        var due = _alarms.FindAll(a => a.type == type && a.time <= now);
        if (due.Count == 0) return;
        _alarms.RemoveAll(a => a.type == type && a.time <= now);
        foreach (var alarm in due) alarm.action(now);
    }

    internal static void ClearAlarms() => _alarms.Clear();
}
