/*
 * Combines child terms with one operation (product, sum, difference, max or min) and returns the
 * result on this node's Y axis. Any child whose Y axis differs from the node's is left out of the
 * result, so callers keep children on the same axis, as AudioRTPCTerm.ChangeYAxis does. A new node
 * starts with two RTPC-type children.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioRTPCSubTerms : IAudioRTPCValue
{
    [SerializeField] private AudioRTPC.YAxisType _yAxis;
    [SerializeField] private AudioRTPCTerm.TermType _type;
    [SerializeField] private AudioRTPCTerm[] _subTerms;

    public AudioRTPCTerm.TermType Type => _type;
    public AudioRTPCTerm[] SubTerms =>_subTerms;

    public AudioRTPC.YAxisType YAxis
    {
        get => _yAxis;
        set => _yAxis = value;
    }

    public AudioRTPCSubTerms(AudioRTPCTerm.TermType termType, AudioRTPC.YAxisType yType)
    {
        _type = termType;
        _yAxis = yType;

        // Two children by default; Subtraction reads only indexes 0 and 1, so it needs at least
        // two, and any further children are ignored.
        _subTerms = new AudioRTPCTerm[2];

        for (int i = 0; i < _subTerms.Length; i++)
        {
            _subTerms[i] = new AudioRTPCTerm(AudioRTPCTerm.TermType.RTPC, _yAxis);
        }
    }

    public void ChangeSubTerms(AudioRTPCTerm.TermType termType, AudioRTPC.YAxisType yType, AudioRTPCTerm[] subTerms)
    {
        _type = termType;
        _yAxis = yType;
        // The array reference is kept as given, so later changes to the caller's array show up
        // here.
        _subTerms = subTerms;
    }
    
    public AudioRTPCY GetValue(IAudioRTPCXProvider xProvider)
    {
        // The axis default starts the product, and it is also the result for None, unknown types
        // and a Subtraction whose operands are on other axes.
        float value = AudioRTPC.GetYDefaultValue(_yAxis);
        
        switch (Type)
        {
            case AudioRTPCTerm.TermType.Multiply:
                for (int i = 0; i < _subTerms.Length; i++)
                {
                    // With a default of d and matching children 0.5 and 0.8, the result is d ×
                    // 0.4; with no matching children it stays d.
                    if (_subTerms[i].YAxis == _yAxis)
                        value *= _subTerms[i].GetValue(xProvider).Value;
                }
                break;
            case AudioRTPCTerm.TermType.Sum:
                // The sum starts at zero, so no matching children gives 0.
                value = 0f;
                for (int i = 0; i < _subTerms.Length; i++)
                {
                    if (_subTerms[i].YAxis == _yAxis)
                        value += _subTerms[i].GetValue(xProvider).Value;
                }
                break;
            case AudioRTPCTerm.TermType.Subtraction:
                // Both operands must be on this axis, otherwise the default is kept; for example
                // 0.9 and 0.3 give 0.6.
                if (_subTerms[0].YAxis == _yAxis && _subTerms[1].YAxis == _yAxis)
                    value = _subTerms[0].GetValue(xProvider).Value - _subTerms[1].GetValue(xProvider).Value;
                break;
            case AudioRTPCTerm.TermType.Max:
                // Max starts at 0, so children that are all negative, or no matching children,
                // give 0.
                value = 0f;
                for (int i = 0; i < _subTerms.Length; i++)
                {
                    if (_subTerms[i].YAxis == _yAxis)
                        value = Mathf.Max(value, _subTerms[i].GetValue(xProvider).Value);
                }
                break;
            case AudioRTPCTerm.TermType.Min:
                // Min starts at float.MaxValue, so with no matching children the result is
                // float.MaxValue and not the axis default.
                value = float.MaxValue;
                for (int i = 0; i < _subTerms.Length; i++)
                {
                    if (_subTerms[i].YAxis == _yAxis)
                        value = Mathf.Min(value, _subTerms[i].GetValue(xProvider).Value);
                }
                break;
            case AudioRTPCTerm.TermType.None:
            default:
                Debug.LogError("AudioRTPCSubTerms has a wrong type assigned, will return default value");
                break;
        }
        
        return new AudioRTPCY(_yAxis, value);
    }
}
