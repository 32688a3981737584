/*
 * ProcessSamples reads the coefficients that UpdateVariables stored and rewrites the interleaved
 * buffer in place, keeping two samples of input and output history per channel. Only Awake calls
 * UpdateVariables here, so a change to Type, Frequency, Q or Gain is heard only after
 * UpdateVariables runs again.
 */
using System;
using UnityEngine;

/// <summary>
/// A second-order IIR filter with the Audio EQ Cookbook (R. Bristow-Johnson) coefficients. Gain is
/// in dB and only shapes the shelf and peaking types. UpdateVariables recomputes the coefficients
/// from Type, Frequency, Q and Gain; ProcessSamples filters each channel with its own history.
/// </summary>
public class BiquadFilters : AudioFilterBase
{
    public enum FilterType { Allpass, LowPass, HighPass, Notch, LowShelf, HighShelf, PeakingEQ }

    [field: SerializeField] public FilterType Type { get; set; } = FilterType.LowPass;
    [field: SerializeField] public float Q { get; set; } = 0.707f;
    [field: SerializeField] public float Frequency { get; set; } = 1000f;
    [field: SerializeField] public float Gain { get; set; }

    [SerializeField] private bool _bypass;
    public override bool Bypass { get => _bypass; set => _bypass = value; }

    /// <summary>
    /// Feedforward b and feedback a coefficients, already divided by a0, so the recursion in
    /// ProcessSamples has no a0 term.
    /// </summary>
    private float _b0, _b1, _b2, _a1, _a2;
    /// <summary>
    /// Per channel, the previous two inputs (x1, x2) and outputs (y1, y2); empty until the first
    /// buffer sizes them.
    /// </summary>
    private float[] _x1 = new float[0], _x2 = new float[0], _y1 = new float[0], _y2 = new float[0];

    void Awake() => UpdateVariables();

    public override void UpdateVariables()
    {
        double rate = AudioSettings.outputSampleRate;
        // Frequency is held between 10 Hz and just under half the rate. At 48000 Hz, 30000 clamps
        // to 23520, and 1000 gives w0 = 2π·1000/48000 ≈ 0.1309 rad.
        double w0 = 2d * Math.PI * Math.Clamp(Frequency, 10d, rate * 0.49d) / rate;
        // Q is floored at 0.01 so alpha stays finite. With w0 ≈ 0.1309 and Q 0.707, alpha ≈ 0.1305
        // / 1.414 ≈ 0.0923.
        double cos = Math.Cos(w0), alpha = Math.Sin(w0) / (2d * Math.Max(Q, 0.01d));
        // A is 10^(Gain/40), so 6 dB gives A ≈ 1.413; shelf is used only by the two shelf cases.
        double A = Math.Pow(10d, Gain / 40d), shelf = 2d * Math.Sqrt(A) * alpha;
        double b0, b1, b2, a0, a1, a2;
        switch (Type)
        {
            case FilterType.Allpass:
                b0 = 1 - alpha; b1 = -2 * cos; b2 = 1 + alpha; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha;
                break;
            case FilterType.HighPass:
                b0 = (1 + cos) / 2; b1 = -(1 + cos); b2 = b0; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha;
                break;
            case FilterType.Notch:
                b0 = 1; b1 = -2 * cos; b2 = 1; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha;
                break;
            case FilterType.PeakingEQ:
                b0 = 1 + alpha * A; b1 = -2 * cos; b2 = 1 - alpha * A; a0 = 1 + alpha / A; a1 = -2 * cos; a2 = 1 - alpha / A;
                break;
            case FilterType.LowShelf:
                b0 = A * ((A + 1) - (A - 1) * cos + shelf); b1 = 2 * A * ((A - 1) - (A + 1) * cos); b2 = A * ((A + 1) - (A - 1) * cos - shelf);
                a0 = (A + 1) + (A - 1) * cos + shelf; a1 = -2 * ((A - 1) + (A + 1) * cos); a2 = (A + 1) + (A - 1) * cos - shelf;
                break;
            case FilterType.HighShelf:
                b0 = A * ((A + 1) + (A - 1) * cos + shelf); b1 = -2 * A * ((A - 1) + (A + 1) * cos); b2 = A * ((A + 1) + (A - 1) * cos - shelf);
                a0 = (A + 1) - (A - 1) * cos + shelf; a1 = 2 * ((A - 1) - (A + 1) * cos); a2 = (A + 1) - (A - 1) * cos - shelf;
                break;
            // LowPass, and any value not listed above, lands here.
            default:
                b0 = (1 - cos) / 2; b1 = 1 - cos; b2 = b0; a0 = 1 + alpha; a1 = -2 * cos; a2 = 1 - alpha;
                break;
        }
        _b0 = (float)(b0 / a0); _b1 = (float)(b1 / a0); _b2 = (float)(b2 / a0); _a1 = (float)(a1 / a0); _a2 = (float)(a2 / a0);
    }

    public override void ProcessSamples(ref float[] data, int channels)
    {
        if (_bypass) return;
        // A new channel count reallocates all four arrays, which clears the history, so filtering
        // after a layout change starts from silence.
        if (_x1.Length != channels)
        {
            _x1 = new float[channels]; _x2 = new float[channels]; _y1 = new float[channels]; _y2 = new float[channels];
        }
        for (int i = 0; i < data.Length; i++)
        {
            // Samples are interleaved: with 2 channels, indices 0, 2, 4 belong to channel 0 and
            // indices 1, 3, 5 to channel 1.
            int c = i % channels;
            float x = data[i];
            float y = _b0 * x + _b1 * _x1[c] + _b2 * _x2[c] - _a1 * _y1[c] - _a2 * _y2[c];
            _x2[c] = _x1[c]; _x1[c] = x;
            _y2[c] = _y1[c]; _y1[c] = y;
            data[i] = y;
        }
    }
}
