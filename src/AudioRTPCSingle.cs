/*
 * Term value backed by one curve-based AudioRTPC. It asks the X provider for the curve's X input
 * and evaluates the curve, or returns the Y axis default when the provider has no value for that X
 * type.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioRTPCSingle : IAudioRTPCValue
{
    [SerializeField] private AudioRTPC.YAxisType _yAxis;
    [SerializeField] private AudioRTPC _rtpc;

    public AudioRTPC.YAxisType YAxis
    {
        get => _yAxis;
        set => _yAxis = value;
    }
    
    public AudioRTPC RTPC => _rtpc;

    public AudioRTPCSingle(AudioRTPC.XAxisType xType, AudioRTPC.YAxisType yType)
    {
        _yAxis = yType;
        _rtpc = new AudioRTPC(xType, yType);
    }
    
    public AudioRTPCY GetValue(IAudioRTPCXProvider xProvider)
    {
        if (xProvider.GetX(_rtpc.XAxis, out var x))
        {
            return _rtpc.GetValue(new AudioRTPCX(_rtpc.XAxis, x));
        }

        // The fallback uses this wrapper's axis, not the axis stored in the inner AudioRTPC.
        return new AudioRTPCY(_yAxis, AudioRTPC.GetYDefaultValue(_yAxis));
    }
    
    public void ChangeRTPC(AudioRTPC.XAxisType xType, AudioRTPC.YAxisType yType, AnimationCurve curve)
    {
        // A new AnimationCurve is built from the source keys, so the two terms do not share a
        // curve instance.
        _rtpc = new AudioRTPC(xType, yType)
        {
            Curve = new AnimationCurve(curve.keys)
        };
    }
}
