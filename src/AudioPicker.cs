/*
 * Selects one of several audio assets by matching a numeric input against per-item ranges, either
 * integer or float depending on InputType. OnValidate, also run from OnEnable, records the lowest
 * minimum and highest maximum across all items. Pick uses those bounds to clamp out-of-range input
 * to the edge items. Each Pick overload scans items in order and falls back to DefaultAsset,
 * logging a warning when called with the wrong input kind.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Audio Picker", menuName = "Audio/Audio Picker", order = 234)]
public class AudioPicker : AudioAsset, ISoundBankable
{
    [System.Serializable]
    public class PickerItem
    {
        public AudioAsset Asset;
        public float FloatMin;
        public float FloatMax;
        public int IntMin;
        public int IntMax;
    }

    public enum PickerInputType
    {
        Int,
        Float,
    }

    public PickerInputType InputType;
    public AudioAsset DefaultAsset;
    public bool ClampInput;
    public PickerItem[] Items;

    /// <summary>
    /// Overall bounds for the current InputType only; the other pair keeps its start values.
    /// </summary>
    Int32 _minInt;
    Int32 _maxInt;
    float _minFloat;
    float _maxFloat;

    private void OnEnable()
    {
        OnValidate();
    }

    private void OnValidate()
    {
        // Start values that the items' bounds replace in the scan below.
        _minInt = Int32.MaxValue;
        _maxInt = Int32.MinValue;
        _minFloat = Single.MaxValue;
        _maxFloat = Single.MinValue;

        if(Items == null)
            return;

        for(int i = 0; i < Items.Length; i++)
        {
            if(InputType == PickerInputType.Int)
            {
                if(Items[i].IntMin < _minInt)
                    _minInt = Items[i].IntMin;

                if(Items[i].IntMax > _maxInt)
                    _maxInt = Items[i].IntMax;
            }
            else if(InputType == PickerInputType.Float)
            {
                if(Items[i].FloatMin < _minFloat)
                    _minFloat = Items[i].FloatMin;

                if(Items[i].FloatMax > _maxFloat)
                    _maxFloat = Items[i].FloatMax;
            }
        }
    }

    public AudioAsset Pick(int input)
    {
        if(InputType == PickerInputType.Int)
        {
            for(int i = 0; i < Items.Length; i++)
            {
                PickerItem item = Items[i];

                // Ranges are half-open [min, max); e.g. with items A [0,10) and B [10,20), input
                // 10 picks B. With ClampInput, 25 also picks B, because B's max equals the overall
                // maximum 20.
                if(input >= item.IntMin && input < item.IntMax
                    || (ClampInput && input < item.IntMin && item.IntMin == _minInt)
                    || (ClampInput && input > item.IntMax && item.IntMax == _maxInt))
                {
                    return item.Asset;
                }
                else if(input == item.IntMax)
                {
                    bool lastItem = true;

                    for(int j = 0; j < Items.Length; j++)
                    {
                        if(item != Items[j] && Items[j].IntMin == item.IntMax)
                        {
                            lastItem = false;
                            break;
                        }
                    }

                    if(lastItem)
                        return item.Asset;

                }
            }
        }
        else
            Debug.LogWarning($"{name} is trying pick with an int input, but it only accepts {InputType}!");

        return DefaultAsset;
    }

    public AudioAsset Pick(float input)
    {
        if(InputType == PickerInputType.Float)
        {
            for(int i = 0; i < Items.Length; i++)
            {
                PickerItem item = Items[i];

                // Same matching as the int overload, except that with ClampInput an input equal to
                // the overall maximum is caught by the clamp test.
                if(input >= item.FloatMin && input < item.FloatMax
                    || (ClampInput && input < item.FloatMin && item.FloatMin == _minFloat)
                    || (ClampInput && input >= item.FloatMax && item.FloatMax == _maxFloat))
                {
                    return item.Asset;
                }
                else if(input == item.FloatMax)
                {
                    bool lastItem = true;

                    for(int j = 0; j < Items.Length; j++)
                    {
                        if(item != Items[j] && Items[j].FloatMin == item.FloatMax)
                        {
                            lastItem = false;
                            break;
                        }
                    }

                    if(lastItem)
                        return item.Asset;

                }
            }
        }
        else
            Debug.LogWarning($"{name} is trying pick with an float input, but it only accepts {InputType}!");

        return DefaultAsset;
    }
}
