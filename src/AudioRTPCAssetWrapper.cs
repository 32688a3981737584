/*
 * Term value that defers to another AudioRTPCAsset and keeps the Y axis it expects, so only an
 * asset on that axis can be attached.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioRTPCAssetWrapper : IAudioRTPCValue
{
    [SerializeField] private AudioRTPC.YAxisType _yAxis;
    [SerializeField] private AudioRTPCAsset _asset;

    public AudioRTPC.YAxisType YAxis
    {
        get => _yAxis;
        set => _yAxis = value;
    }
    
    public AudioRTPCAsset Asset => _asset;

    public AudioRTPCAssetWrapper(AudioRTPC.YAxisType yType, AudioRTPCAsset asset)
    {
        _yAxis = yType;
        _asset = asset;
    }
    
    public AudioRTPCY GetValue(IAudioRTPCXProvider xProvider)
    {
        // Throws while no asset is assigned; CheckNullRTPCAsset finds that case before evaluation.
        return _asset.GetValue(xProvider);
    }
    
    public void AssignAsset(AudioRTPCAsset asset)
    {
        if (asset == null)
        {
            _asset = null;
            return;
        }
        // An asset on another axis is ignored without any message, and the previous asset stays.
        if (asset.YAxis == _yAxis)
        {
            _asset = asset;
        }
    }
}
