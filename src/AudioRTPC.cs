/*
 * Maps one game-side input value, such as a distance or speed, onto one audio parameter through an
 * AnimationCurve. GetValue takes the input as an AudioRTPCX and returns an AudioRTPCY; each struct
 * pairs an axis type with its value. The static helpers supply a neutral value and a legal range
 * for each output axis.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioRTPC
{
    public enum XAxisType
    {
        ListenerDistance = 00,
        // 0m - 30m
        ScreenDistanceX = 10,
        // 0% - 100%
        ScreenDistanceY = 20,
        // 0% - 100%
        CameraDistance = 30,
        // 0m - 30m
        PlayerDistance = 40,
        // 0m - 30m
        Distance = 50,
        // 0m - 30m (for following AudioObjects)
        Speed = 60,
        // 0 - 5
        OcclusionLevel = 70,
        // 0-1
    }

    public enum YAxisType
    {
        Volume = 00,
        // 0 - 1
        Pitch = 10,
        // (0.1+)
        Panning = 20,
        // -1 - 1
        SpatialBlend = 30,
        // 0 - 1
        Spread = 40,
        // 0 - 360
    }

    public XAxisType XAxis;
    public YAxisType YAxis;
    public AnimationCurve Curve;

    public AudioRTPC(XAxisType xType, YAxisType yType)
    {
        XAxis = xType;
        YAxis = yType;
        // The default curve is the identity on 0–1, so an input of 0.4 maps to 0.4 until the curve
        // is edited.
        Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }

    public AudioRTPCY GetValue(AudioRTPCX x)
    {
        float value;
        // An input for a different axis type does not drive this mapping, so the output falls back
        // to the axis default instead of evaluating the curve.
        if (x.Type == XAxis)
        {
            value = Curve.Evaluate(x.Value);
            value = ClampYValue(YAxis, value);
            return new AudioRTPCY(YAxis, value);
        }

        value = GetYDefaultValue(YAxis);
        return new AudioRTPCY(YAxis, value);
    }

    public static float GetYDefaultValue(YAxisType yType)
    {
        // Volume and Pitch default to 1, which leaves a sound unchanged, and the listed others
        // default to 0. Any unlisted value also returns 1.
        switch (yType)
        {
            case YAxisType.Volume:
            case YAxisType.Pitch:
            default:
                return 1f;
            case YAxisType.Panning:
            case YAxisType.SpatialBlend:
            case YAxisType.Spread:
                return 0f;
        }
    }

    public static float ClampYValue(YAxisType yType, float val)
    {
        // Pitch has only a floor. For example, Spread 400 becomes 360, Panning -1.5 becomes -1 and
        // Pitch 0.02 becomes 0.1. Unlisted types pass through unchanged.
        switch (yType)
        {
            case YAxisType.Volume:
            case YAxisType.SpatialBlend:
                return Mathf.Clamp01(val);
            case YAxisType.Pitch:
                return Mathf.Max(0.1f, val);
            case YAxisType.Panning:
                return Mathf.Clamp(val, -1f, 1f);
            case YAxisType.Spread:
                return Mathf.Clamp(val, 0f, 360f);
        }

        return val;
    }
}

[Serializable]
public struct AudioRTPCX
{
    public readonly AudioRTPC.XAxisType Type;
    public readonly float Value;

    public AudioRTPCX(AudioRTPC.XAxisType type, float val)
    {
        Type = type;
        Value = val;
    }
}

[Serializable]
public struct AudioRTPCY
{
    public readonly AudioRTPC.YAxisType Type;
    public readonly float Value;

    public AudioRTPCY(AudioRTPC.YAxisType type, float val)
    {
        Type = type;
        Value = val;
    }
}
