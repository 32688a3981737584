/*
 * Tape-style delay: each block is linearly resampled to a length set by DelayTime, run through a
 * fixed 65536-sample circular line with feedback, resampled back to block size and crossfaded with
 * the input. DelayTime changes how many line samples each block fills, like tape speed, so one
 * pass through the line lasts about DelayTime seconds.
 */
using System;

using UnityEngine;

public class TapeDelay : AudioFilterBase
{
    const int STAGE_POWER = 16;

    [Range(0.1f, 3f)]
    public float DelayTime = 1f;
    [Range(0f, 1f)]
    public float Feedback = 0.5f;
    [Range(0f, 1f)]
    public float Dry = 1f;
    [Range(0f, 1f)]
    public float Wet = 1f;
    [Range(0f, 1f)]
    public float Mix = 1f;

    public override bool Bypass { get => _bypass;
        set => _bypass = value;
    }

    [SerializeField]
    bool _bypass = false;

    int _dspBufferSize;
    int _sampleRate;
    int _channelCount;

    int _writeHead;
    int _cachedResBufferLen;

    float[] _delayedBuffer;
    float[] _outputBuffer;
    float[] _resampleBuffer;

    float _lastDelayTime;

    void Awake()
    {
        UnityEngine.AudioConfiguration config = AudioSettings.GetConfiguration();
        AudioSettings.GetDSPBufferSize(out _dspBufferSize, out int _);
        _sampleRate = AudioSettings.outputSampleRate;
        _channelCount = Mathf.Clamp(AudioUtil.GetUnityChannels(config.speakerMode), 1, 2);
        _writeHead = 0;
        _lastDelayTime = DelayTime;

        int stageLen = (int)Math.Pow(2, STAGE_POWER);

        _delayedBuffer = new float[stageLen];
        float ratio = _delayedBuffer.Length / (float)_channelCount / DelayTime / _sampleRate;
        // Equals dspBufferSize * 65536 / (DelayTime * sampleRate), the channel count cancelling:
        // 1024 frames at 48000 Hz with DelayTime 1 give 1398.
        _cachedResBufferLen = (int)(_dspBufferSize * _channelCount * ratio);

        // Sized for the longest block, at the 0.1 s slider minimum: about 13981 for 1024 frames at
        // 48000 Hz.
        _resampleBuffer = new float[(int)(stageLen / 0.1f / _sampleRate * _dspBufferSize)];
        _outputBuffer = new float[_dspBufferSize * _channelCount];
    }

    public override void UpdateVariables()
    {
    }

    public override void ProcessSamples(ref float[] data, int channels)
    {
        if (_bypass)
            return;

        if (DelayTime != _lastDelayTime)
        {
            float ratio = _delayedBuffer.Length / (float)_channelCount / DelayTime / _sampleRate;
            var cachedResBufferLen = (int)(_dspBufferSize * _channelCount * ratio);

            // Only this buffer is cleared; the delay line keeps its contents and replays them at
            // the new speed.
            for(int i = 0; i < _resampleBuffer.Length; ++i)
            {
                _resampleBuffer[i] = 0;
            }

            _lastDelayTime = DelayTime;
            _cachedResBufferLen = cachedResBufferLen;
        }

        ResampleTo(data, _resampleBuffer, _cachedResBufferLen);

        for (int i = 0; i < _cachedResBufferLen; i++)
        {
            // _writeHead is always in [0, length), so this wraps to readHead == _writeHead: the
            // sample written one full pass ago, read just before being overwritten.
            int readHead = _writeHead - _delayedBuffer.Length;

            if (readHead < 0)
                readHead = _delayedBuffer.Length + readHead;

            float thisData = _resampleBuffer[i];

            _resampleBuffer[i] = thisData * Dry + _delayedBuffer[readHead] * Wet;
            // Each pass, repeats are scaled by Feedback again.
            _delayedBuffer[_writeHead] = thisData + _delayedBuffer[readHead] * Feedback;

            _writeHead++;
            _writeHead %= _delayedBuffer.Length;
        }

        ResampleFrom(_resampleBuffer, _outputBuffer, _cachedResBufferLen);

        for (int i = 0; i < data.Length; i++)
        {
            data[i] = _outputBuffer[i] * Mix + data[i] * (1f - Mix);
        }
    }
    
    void ResampleTo(float[] from, float[] to, int toLength)
    {
        to[0] = from[0];
        to[toLength - 1] = from[from.Length - 1];

        for (int i = 1; i < toLength - 1; ++i)
        {
            // E.g. 2048 inputs to 1398 outputs puts i=1 at 1.465: 53.5% of sample 1 plus 46.5% of
            // sample 2; i < toLength-1 keeps lowerIndex+1 in range.
            float percentIn = (float)i * (from.Length - 1) / (toLength - 1);
            int lowerIndex = (int)percentIn;            
            to[i] = from[lowerIndex] + (from[lowerIndex + 1] - from[lowerIndex]) * (percentIn - lowerIndex);
        }
    }
    
    void ResampleFrom(float[] from, float[] to, int fromLength)
    {
        to[0] = from[0];
        to[to.Length - 1] = from[fromLength - 1];

        for (int i = 1; i < to.Length - 1; ++i)
        {
            float percentIn = (float)i * (fromLength - 1) / (to.Length - 1);
            int lowerIndex = (int)percentIn;
            to[i] = from[lowerIndex] + (from[lowerIndex + 1] - from[lowerIndex]) * (percentIn - lowerIndex);
        }
    }
}
