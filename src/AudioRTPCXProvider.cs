/*
 * ScriptableObject asset that supplies X inputs to RTPC evaluation from a serialized list of
 * type/value pairs. OnEnable rebuilds a dictionary from that list, keyed by X type. GetX and SetX
 * work through the dictionary, which holds the same RTPCXData objects as the list, so SetX changes
 * show in XValues. Entries added to the list later are not seen until OnEnable runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New RTPC X Provider", menuName = "Audio/RTPC X Provider", order = 275)]
public class AudioRTPCXProvider : AudioAsset, IAudioRTPCXProvider
{
    [Serializable]
    public class RTPCXData
    {
        public AudioRTPC.XAxisType XType;
        public float Value;
    }

    public RTPCXData[] XValues;
    public Dictionary<AudioRTPC.XAxisType, RTPCXData> XValueLookup { get; private set; } =
            new Dictionary<AudioRTPC.XAxisType, RTPCXData>();

    public string XProviderIdentifier => name ?? "";

    private void OnEnable()
    {
        if(XValues==null) XValues=new RTPCXData[0];
        
        XValueLookup.Clear();
        for (int i = 0; i < XValues.Length; i++)
        {
            // When an X type appears twice, the first entry wins; later duplicates stay in the
            // array but are never read or written.
            if (!XValueLookup.TryGetValue(XValues[i].XType, out var data))
                XValueLookup.Add(XValues[i].XType, XValues[i]);
        }
    }

    public bool GetX(AudioRTPC.XAxisType xType, out float x)
    {
        if (XValueLookup.TryGetValue(xType, out var val))
        {
            x = val.Value;
            return true;
        }
        
        // A missing X type gives false, and AudioRTPCSingle then returns its Y axis default.
        x = 0f;
        return false;
    }
    
    public bool SetX(AudioRTPC.XAxisType xType, float x)
    {
        if (XValueLookup.TryGetValue(xType, out var val))
        {
            val.Value = x;
            return true;
        }
        
        // SetX never adds a missing X type; it returns false and drops the value.
        return false;
    }
}
