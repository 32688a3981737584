/*
 * Static helpers for audio code: level and pitch conversions between decibels, linear gain,
 * semitones and pitch ratios; a modulo that stays non-negative; rounding with clamping; channel
 * counts per Unity speaker mode; and rejection sampling of random directions limited to angle
 * bands. The list shuffle and NextFloat draw from one shared System.Random, while the point
 * generators use UnityEngine.Random.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public static class AudioUtil
{
    /// <summary>
    /// Floor used by LinearToDecibels, so zero or negative gain maps to 20 * log10(0.0001) = -80 dB
    /// instead of the logarithm of zero.
    /// </summary>
    public const float Epsilon = 0.0001f;

    /// <summary>
    /// Shared by Shuffle and NextFloat, so both advance the same random sequence.
    /// </summary>
    public static readonly System.Random RNG = new System.Random();

    /// <summary>
    /// Frequency ratio of one equal-tempered semitone, about 1.0595; its twelfth power is 2, one
    /// octave.
    /// </summary>
    static readonly float s_twelfthRootOfTwo = Mathf.Pow(2f, 1f / 12f);

    /// <summary>
    /// Fisher-Yates shuffle in place: n walks down from the end and each slot swaps with a random
    /// index in [0, n], so every permutation is equally likely; lists of 0 or 1 items are
    /// unchanged.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = RNG.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }

    public static float NextFloat()
    {
        double mantissa = RNG.NextDouble() * 2.0 - 1.0;
        // Random power of two from 2^-126 to 2^127 (Next's upper bound is exclusive), scaling a
        // mantissa in [-1, 1); e.g. mantissa 0.5 with 2^3 gives 4.
        double exponent = Math.Pow(2.0, RNG.Next(-126, 128));
        return (float)(mantissa * exponent);
    }

    public static float DecibelsToLinear(float db)
    {
        // Amplitude rule 10^(dB/20): 0 dB gives 1, -6 dB about 0.501, -20 dB gives 0.1.
        return Mathf.Pow(10.0f, db / 20f);
    }

    /// <param name="lin">Should be in the range of [0, 1]</param>
    public static float LinearToDecibels(float lin)
    {
        // E.g. 0.5 gives about -6.02 dB, 1 gives 0 dB, and anything at or below Epsilon gives -80
        // dB.
        float db = Mathf.Max(lin, Epsilon);
        db = Mathf.Log10(db) * 20f;
        return db;
    }

    public static float SemitoneToPitch(float semitone)
    {
        // 2^(semitone/12) clamped to [0, 4]: 12 gives 2, -12 gives 0.5, and anything above 24
        // semitones stops at 4.
        float newPitch = Mathf.Clamp(Mathf.Pow(s_twelfthRootOfTwo, semitone), 0f, 4f);
        return newPitch;
    }

    public static float PitchToSemitone(float pitch)
    {
        // Only warns; the log is still taken, so 0 yields negative infinity and negative input
        // yields NaN.
        if (pitch <= 0f)
            Debug.LogWarning($"AudioUtil.PitchToSemitone({pitch}) is invalid because input is less than or equal to zero!");
        // Inverse of SemitoneToPitch without its clamp: pitch 2 gives 12, pitch 0.5 gives -12.
        float newPitch = Mathf.Log(pitch, s_twelfthRootOfTwo);
        return newPitch;
    }

    public static int Modulo(int dividend, int divisor)
    {
        int val = dividend % divisor;
        dividend = val;
        // C# % keeps the dividend's sign, so a negative remainder is shifted up by the divisor:
        // Modulo(-7, 3) is -1 + 3 = 2; a zero divisor throws DivideByZeroException.
        return val < 0 ? (dividend + divisor) : dividend;
    }

    public static float Modulo(float dividend, float divisor)
    {
        // Floored modulo: Modulo(-7.5f, 3f) = -7.5 - 3 * floor(-2.5) = -7.5 + 9 = 1.5.
        return dividend - divisor * Mathf.Floor(dividend / divisor);
    }

    public static float RoundAndClamp01(float value, int digits = 2)
    {
        // Math.Round rounds midpoints to even by default, then the clamp applies; e.g. 1.006
        // rounds to 1.01 and clamps to 1.
        return Mathf.Clamp01((float)Math.Round(value, digits));
    }

    public static float RoundAndClamp(float value, float min, float max, int digits = 2)
    {
        return Mathf.Clamp((float)Math.Round(value, digits), min, max);
    }

    public static int GetUnityChannels(AudioSpeakerMode speakerMode)
    {
        switch (speakerMode)
        {
            case AudioSpeakerMode.Mono:   return 1;
            case AudioSpeakerMode.Quad:   return 4;
            case AudioSpeakerMode.Surround:     return 5;
            case AudioSpeakerMode.Mode5point1:  return 6;
            case AudioSpeakerMode.Mode7point1:  return 8;
            // Stereo and any mode not listed above fall through to 2 channels.
            case AudioSpeakerMode.Stereo:
            default: return 2;
        }
    }

    /// <summary>
    /// Computes the local position of a point in world space i.e. InverseTransformPoint()
    /// </summary>
    public static Vector3 InverseTransformPoint(Vector3 transformPos, Quaternion transformRotation, Vector3 transformScale, Vector3 pos)
    {
        // Inverts the full TRS matrix, so every scale component must be non-zero for a meaningful
        // inverse.
        return Matrix4x4.TRS(transformPos, transformRotation, transformScale).inverse.MultiplyPoint3x4(pos);
    }

    public static Vector3 GenerateRandomPointForward(Transform center, float minY = -1f)
    {
        // Capped at 0.9 so some of the front hemisphere always remains acceptable; -1 sets no
        // height limit.
        minY = Mathf.Clamp(minY, -1f, 0.9f);

        Vector3 result;
        Vector3 localPoint;
        do
        {
            result = UnityEngine.Random.insideUnitSphere;
            // Tests the direction in the center's local frame, retrying without an iteration limit
            // until it faces forward (local z >= 0) and sits at or above minY; the returned value
            // is the world-space offset, not center.position plus it.
            localPoint = center.InverseTransformPoint(center.position + result).normalized;
        }
        while (localPoint.z < 0f || localPoint.y < minY);

        return result;
    }

    /// <param name="lowestAngle">The bottom angle on the sphere at which spherically sampled game objects appear. (Parallel with ground plane = 0)</param>
    /// <param name="highestAngle">The top angle on the sphere at which spherically sampled game objects appear. (Parallel with ground plane = 0)</param>
    public static Vector3 GenerateRandomPointUpward(Vector3 center, float lowestAngle, float highestAngle)
    {
        // Degrees become heights on the unit sphere: -6 and 90 degrees give y bounds of about
        // -0.105 and 1.
        float lowestY = Mathf.Sin(Mathf.Deg2Rad * lowestAngle);
        float highestY = Mathf.Sin(Mathf.Deg2Rad * highestAngle);

        // Compared after the sine, so e.g. 60 and 120 degrees both give about 0.866 and are
        // rejected, as are equal angles.
        if (highestY > lowestY)
        {
            Vector3 result;
            Vector3 localPoint;
            do
            {
                result = UnityEngine.Random.insideUnitSphere;
                // With identity rotation and unit scale this is just result.normalized; sampling
                // repeats until its y lies inside the band.
                localPoint = InverseTransformPoint(center, Quaternion.identity, Vector3.one, center + result).normalized;
            }
            while (localPoint.y < lowestY || localPoint.y > highestY);

            return result;
        }
        else
        {
            Debug.LogError($"Can't generate random point because the highestAngle {highestAngle} is lower than the lowestAngle {lowestAngle}");
            return Vector3.zero;
        }
    }

    /// <param name="lowestAngle">The bottom angle on the sphere at which spherically sampled game objects appear. (Parallel with ground plane = 0)</param>
    /// <param name="highestAngle">The top angle on the sphere at which spherically sampled game objects appear. (Parallel with ground plane = 0)</param>
    public static Vector3 GenerateRandomPointUpward(Transform center, float lowestAngle, float highestAngle)
    {
        float lowestY = Mathf.Sin(Mathf.Deg2Rad * lowestAngle);
        float highestY = Mathf.Sin(Mathf.Deg2Rad * highestAngle);

        if (highestY > lowestY)
        {
            Vector3 result;
            Vector3 localPoint;
            do
            {
                result = UnityEngine.Random.insideUnitSphere;
                // Unlike the Vector3 overload, the band is measured in the center's local frame,
                // so it tilts with the transform's rotation; the offset returned is still
                // unrotated.
                localPoint = center.InverseTransformPoint(center.position + result).normalized;
            }
            while (localPoint.y < lowestY || localPoint.y > highestY);

            return result;
        }
        else
        {
            Debug.LogError($"Can't generate random point because the highestAngle {highestAngle} is lower than the lowestAngle {lowestAngle}");
            return Vector3.zero;
        }
    }
}
