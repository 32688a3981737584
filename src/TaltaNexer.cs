/*
 * Bitcrusher filter working in place on the interleaved buffer: it holds each channel's value over
 * blocks of frames to lower the effective rate, quantizes to steps of 1/2^(BitDepth-1), can ramp
 * between blocks and downmix to mono, and blends with the dry signal.
 */
using UnityEngine;

public class TaltaNexer : AudioFilterBase
{
    [Range(2, 24)]
    public int BitDepth = 24;
    [Range(512, 48000)]
    public int CrushRate = 48000;
    [Range(0f, 1f)]
    public float DryWet = 1f;
    [Range(0f, 1f)]
    public float Smooth = 1f;
    public bool Mono;

    public override bool Bypass { get => _bypass;
        set => _bypass = value;
    }

    [SerializeField]
    bool _bypass = false;

    int _sampleRate;

    void Awake()
    {
        _sampleRate  = AudioSettings.outputSampleRate;
    }

    public override void UpdateVariables()
    {
    }

    public override void ProcessSamples(ref float[] data, int channels)
    {
        if (_bypass)
            return;

        // Frames per held block, truncated: at 48000 Hz, CrushRate 48000 gives 48000/24000 = 2 and
        // 512 gives 48000/256 = 187.
        int crushDelta = (int)(_sampleRate / Mathf.Min(_sampleRate, CrushRate / 2f));
        // 24 bits gives 8388608 levels per unit, 2 bits gives 2.
        int m = (int)Mathf.Pow(2, BitDepth - 1f);
        int skip = channels * crushDelta;
        // ln(BitDepth+1)/ln 25 is 1 at 24 bits and about 0.68 at 8 bits, so lower depths come out
        // quieter.
        float volMod = Mathf.Log(BitDepth + 1f) / Mathf.Log(24 + 1f);

        if (Mono)
        {
            float tempData = 0f;
            
            for (int i = 0; i < data.Length; ++i)
            {
                tempData += data[i];

                if (i % channels == channels - 1)
                {
                    float avg = tempData / channels;

                    for(int j = 0; j < channels; ++j)
                    {
                        data[i - j] = avg;
                    }
                    tempData = 0f;
                }
            }
        }

        for (int i = 0; i < data.Length; i += skip)
        {
            for (int j = 0; j < channels && i + j < data.Length; ++j)
            {
                int channelStart = i + j;
                float currData = data[channelStart];
                float interpolate = Mathf.Round(currData * m) / m * volMod;
                float rate;

                // Slope toward the next block's quantized sample across crushDelta frames; the
                // final block has no successor and gets no ramp.
                if (Smooth > 0f && channelStart + skip < data.Length)
                {
                    float nextData = Mathf.Round(data[channelStart + skip] * m) / m;
                    rate = (nextData - currData) / crushDelta;
                }
                else
                    rate = 0f;

                rate *= volMod;

                for (int k = 0; k < crushDelta && channelStart + k * channels < data.Length; k++)
                {
                    currData = data[channelStart + k * channels];
                    float crushedData = channelStart + skip < data.Length ? interpolate + k * rate : currData * volMod;
                    // Smooth 0 gives a flat staircase of held values; DryWet then mixes in the
                    // original sample, read just before it is overwritten.
                    data[channelStart + k * channels] = (crushedData * Smooth + interpolate * (1f - Smooth)) * DryWet + currData * (1f - DryWet);
                }


            }
        }
    }
}
