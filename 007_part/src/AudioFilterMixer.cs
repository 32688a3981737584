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

}
