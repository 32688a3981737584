/*
 * A node in an RTPC expression tree that pairs a TermType and a Y axis with a value object chosen
 * by that type. The value object can be a constant, a single curve, a wrapper around another
 * asset, or a list of sub-terms. Construction and ChangeType always replace the value with a new
 * object for the type. ChangeYAxis pushes a new axis down through the tree, and Clone rebuilds a
 * deep copy on a chosen axis. Evaluation forwards to the value object, except for None, which logs
 * an error and returns the axis default.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioRTPCTerm
{
    public enum TermType
    {
        Constant,
        RTPC,
        RTPCAsset,
        Multiply,
        Sum,
        Subtraction,
        Max,
        Min,
        None
    }
    
    [SerializeField] private TermType _type;
    [SerializeField] private AudioRTPC.YAxisType _yAxis;
    /// <summary>
    /// SerializeReference lets Unity store this interface-typed field together with its concrete
    /// class, which a plain SerializeField cannot do.
    /// </summary>
    [SerializeReference] private IAudioRTPCValue _value;

    public TermType Type => _type;
    public AudioRTPC.YAxisType YAxis => _yAxis;
    public IAudioRTPCValue Value => _value;
    
    /// <summary>
    /// constantValue is used only for Constant and asset only for RTPCAsset. A supplied wrapper is
    /// stored as it is, without being copied, and its own Y axis is not changed to match yAxisType.
    /// </summary>
    public AudioRTPCTerm(TermType termType = TermType.Constant, AudioRTPC.YAxisType yAxisType = AudioRTPC.YAxisType.Volume, float constantValue = 1f, AudioRTPCAssetWrapper asset = null)
    {
        _yAxis = yAxisType;
        _type = termType;

        switch (_type)
        {
            case TermType.Constant:
            // Constant is also the fallback, so a None term still holds a constant value object,
            // which GetValue never reads.
            default:
                _value = new AudioRTPCConstant(yAxisType, constantValue);
                break;
            case TermType.RTPC:
                // Every new RTPC term starts with ListenerDistance as its X input.
                _value = new AudioRTPCSingle(AudioRTPC.XAxisType.ListenerDistance, yAxisType);
                break;
            case TermType.RTPCAsset:
                if(asset!=null) _value = asset;
                else _value = new AudioRTPCAssetWrapper(yAxisType, null);
                break;
            case TermType.Multiply:
            case TermType.Sum:
            case TermType.Subtraction:
            case TermType.Max:
            case TermType.Min:
                _value = new AudioRTPCSubTerms(termType, yAxisType);
                break;
        }
    }

    public AudioRTPCY GetValue(IAudioRTPCXProvider xProvider)
    {
        if (_type == TermType.None)
        {
            Debug.LogError("AudioRTPCSubTerms has a wrong type assigned, will return default value");
            return new AudioRTPCY(_yAxis, AudioRTPC.GetYDefaultValue(_yAxis));
        }
        
        return Value.GetValue(xProvider);
    }
    
    public void ChangeYAxis(AudioRTPC.YAxisType yType)
    {
        _yAxis = yType;

        switch (_value)
        {
            case AudioRTPCConstant ctVal:
                ctVal.YAxis = _yAxis;
                break;
            case AudioRTPCSingle singleVal:
                singleVal.YAxis = _yAxis;
                // The inner AudioRTPC has its own Y axis, so it is updated together with the
                // wrapper's axis.
                singleVal.RTPC.YAxis = _yAxis;
                break;
            case AudioRTPCSubTerms subTerms:
                subTerms.YAxis = _yAxis;
                // A null child array ends the method here; the node's own axis has already
                // changed.
                if (subTerms.SubTerms == null) return;
                for (int i = 0; i < subTerms.SubTerms.Length; i++)
                {
                    // Each child is moved to the same axis, so AudioRTPCSubTerms.GetValue, which
                    // skips children on other axes, still counts every child.
                    subTerms.SubTerms[i]._yAxis = _yAxis;
                    subTerms.SubTerms[i].ChangeYAxis(_yAxis);
                }
                break;
            case AudioRTPCAssetWrapper assetWrapper:
                assetWrapper.YAxis = _yAxis;
                // An attached asset on another axis is dropped, which leaves an empty wrapper that
                // CheckNullRTPCAsset reports.
                if(assetWrapper.Asset && assetWrapper.Asset.YAxis != _yAxis) assetWrapper.AssignAsset(null);
                break;
        }
    }
    
    /// <summary>
    /// The old value is thrown away, not converted. A constant restarts at the axis default (the
    /// constructor uses 1 instead), a curve restarts as a new ListenerDistance RTPC, and sub-terms
    /// restart as two new RTPC children.
    /// </summary>
    public void ChangeType(TermType termType)
    {
        _type = termType;

        switch (_type)
        {
            case TermType.Constant:
            default:
                _value = new AudioRTPCConstant(_yAxis, AudioRTPC.GetYDefaultValue(_yAxis));
                break;
            case TermType.RTPC:
                _value = new AudioRTPCSingle(AudioRTPC.XAxisType.ListenerDistance, _yAxis);
                break;
            case TermType.RTPCAsset:
                _value = new AudioRTPCAssetWrapper(_yAxis, null);
                break;
            case TermType.Multiply:
            case TermType.Sum:
            case TermType.Subtraction:
            case TermType.Max:
            case TermType.Min:
                _value = new AudioRTPCSubTerms(_type, _yAxis);
                break;
        }
    }
    
    public static AudioRTPCTerm Clone(AudioRTPCTerm sourceTerm, AudioRTPC.YAxisType newYAxis)
    {
        if (sourceTerm == null) return null;

        // The constructor already creates a value object of the matching class, and each case
        // below overwrites it with the source's data.
        var term = new AudioRTPCTerm(sourceTerm.Type, newYAxis);

        switch (sourceTerm.Value)
        {
            case AudioRTPCConstant ctVal:
                ((AudioRTPCConstant)term._value).ChangeValue(ctVal.ConstantValue);
                ((AudioRTPCConstant)term._value).YAxis = newYAxis;
                break;
            case AudioRTPCSingle single:
                ((AudioRTPCSingle)term._value).ChangeRTPC(single.RTPC.XAxis, newYAxis, single.RTPC.Curve);
                ((AudioRTPCSingle)term._value).YAxis = newYAxis;
                break;
            case AudioRTPCSubTerms subTerms:
                var subTermsArray = new AudioRTPCTerm[subTerms.SubTerms.Length];

                for (int i = 0; i < subTermsArray.Length; i++)
                {
                    // Children are cloned recursively onto the same newYAxis, so the copy shares
                    // no term nodes with the source.
                    subTermsArray[i] = Clone(subTerms.SubTerms[i], newYAxis);
                }
                ((AudioRTPCSubTerms)term._value).ChangeSubTerms(subTerms.Type, newYAxis, subTermsArray);
                ((AudioRTPCSubTerms)term._value).YAxis = newYAxis;
                break;
            case AudioRTPCAssetWrapper assetWrapper:
                ((AudioRTPCAssetWrapper)term._value).YAxis = newYAxis;
                ((AudioRTPCAssetWrapper)term._value).AssignAsset(assetWrapper.Asset);
                break;
        }
        
        return term;
    }
    
}
