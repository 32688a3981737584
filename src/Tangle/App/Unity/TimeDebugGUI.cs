/*
 * Shows Unity's clock values as read-only "Time" options in the SRDebugger panel and raises change
 * notifications so the panel shows live values. The constructor registers the instance with
 * SRDebug, Tick raises PropertyChanged for all six properties, and Dispose removes the
 * registration. Tick and Dispose implement Zenject's ITickable and IDisposable.
 */
using System.ComponentModel;
using UnityEngine;
using Zenject;
using SRDebugger;
using System;

namespace Tangle.App.Unity
{
    class TimeDebugGUI: INotifyPropertyChanged, ITickable, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        [Category("Time")]
        [DisplayName("Scaled Time")]
        public float ScaledTime { get => Time.time; }
        [Category("Time")]
        [DisplayName("Unscaled Time")]
        public float UnscaledTime { get => Time.unscaledTime; }
        [Category("Time")]
        [DisplayName("Scaled Time Difference")]
        public float ScaledTimeDifference { get => Time.unscaledTime - Time.time; }
        [Category("Time")]
        [DisplayName("Time Scale")]
        public float TimeScale => Time.timeScale;
        [Category("Time")]
        [DisplayName("Delta Time")]
        public float DeltaTime => Time.deltaTime;
        [Category("Time")]
        [DisplayName("Smooth Delta Time")]
        public float SmoothDeltaTime => Time.smoothDeltaTime;

        public TimeDebugGUI()
        {
            // If SRDebug has no instance yet, nothing is registered and Dispose later has nothing
            // to remove.
            SRDebug.Instance?.AddOptionContainer(this);
        }
        

        [Ignore]
        public void Tick()
        {
            // Each string must match a property name exactly, or that value is not refreshed in
            // the panel.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScaledTime"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnscaledTime"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ScaledTimeDifference"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TimeScale"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DeltaTime"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SmoothDeltaTime"));
        }
        [Ignore]
        public void Dispose()
        {
            SRDebug.Instance?.RemoveOptionContainer(this);
        }
    }
}
