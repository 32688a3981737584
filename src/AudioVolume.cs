using System;
using UnityEngine;

/// <summary>
/// A named volume factor that can change while sounds play (cue, bus, fade, settings volumes); every
/// chain holding this object reads the new value on its next update.
/// </summary>
[Serializable]
public class AudioVolume : IAudioVolume
{
    [SerializeField] private float _value;
    [SerializeField] private string _name;

    public AudioVolume(float value, string name)
    {
        _value = value;
        _name = name;
    }

    public float Value { get => _value; set => _value = value; }

    public static implicit operator float(AudioVolume volume) => volume.Value;
}
