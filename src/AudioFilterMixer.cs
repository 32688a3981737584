using System.Buffers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class AudioFilterMixer : MonoBehaviour
{
    public List<IAudioFilter> Filters;
    private float[] _cachedData;

    /// <summary>
    /// Settable only from within this assembly.
    /// </summary>
    public bool SynthesizerMode { get; internal set; }

    /// <summary>
    /// Stays false until Filters is assigned.
    /// </summary>
    public bool Initialized => Filters != null;


    void Awake()
    {
        AudioSettings.GetDSPBufferSize(out int bufferLength, out int _);
         int channels = AudioUtil.GetUnityChannels(AudioSettings.speakerMode);
        // Scratch buffer for one DSP block of interleaved samples. For example, 1024 frames × 2
        // channels = 2048 floats.
        _cachedData = new float[bufferLength * channels];
    }

    /// <summary>
    /// Runs each block of the source's samples through the filters in list order. They work on the
    /// scratch buffer (a filter may swap it through its ref), which is then copied to the output.
    /// In synthesizer mode the filters make the sound themselves, so they start from silence.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        if (!Initialized) return;
        if (_cachedData == null || _cachedData.Length != data.Length) _cachedData = new float[data.Length];
        if (SynthesizerMode) System.Array.Clear(_cachedData, 0, _cachedData.Length);
        else System.Array.Copy(data, _cachedData, data.Length);
        for (int i = 0; i < Filters.Count; i++)
            if (Filters[i] != null) Filters[i].ProcessSamples(ref _cachedData, channels);
        System.Array.Copy(_cachedData, data, Mathf.Min(data.Length, _cachedData.Length));
    }
}
