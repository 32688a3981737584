/*
 * Holds an RTPC term tree in a Unity asset so several terms can share it. GetValue forwards
 * straight to the root term, and the static checker walks the tree recursively through asset
 * wrappers and sub-terms.
 */
using System;
using UnityEngine;

public class AudioRTPCAsset : AudioAsset, IAudioRTPCValue
{
    /// <summary>
    /// Wrappers accept this asset only when this Y axis equals their own, so the field is set only
    /// through YAxis and not in the inspector.
    /// </summary>
    [NotEditable][SerializeField] private AudioRTPC.YAxisType _yAxis;

    public AudioRTPC.YAxisType YAxis { get => _yAxis; set => _yAxis = value; }

    public AudioRTPCTerm RTPC;

    private void OnEnable()
    {
        if(RTPC!=null && CheckNullRTPCAsset(RTPC)) Debug.LogError($"AudioRTPCAsset {name} has null RTPC asset reference somewhere!", this);
    }

    private void OnValidate()
    {
    }

    public AudioRTPCY GetValue(IAudioRTPCXProvider xProvider)
    {
        // Throws when RTPC is null, because the field is not checked here.
        return RTPC.GetValue(xProvider);
    }
    
    #region RTPC Utility Methods
    //--------------------
    //--- RTPC UTILITY METHODS ---
    //--------------------
    public void ValidateRTPCFile(AudioRTPCTerm term)
    {
        if (term.Value is AudioRTPCAssetWrapper)
        {
            var val = (AudioRTPCAssetWrapper)term.Value;
            // Recursion stops at wrappers and never enters the referenced asset's own tree, so
            // only a wrapper pointing directly at this asset is cleared.
            if (val.Asset == this)
            {
                val.AssignAsset(null);
                Debug.LogError("Can't assign the same RTPC Asset to itself!");
            }
        }
        else if (term.Value is AudioRTPCSubTerms)
        {
            var val = (AudioRTPCSubTerms)term.Value;
            for (int i = 0; i < val.SubTerms.Length; i++)
            {
                ValidateRTPCFile(val.SubTerms[i]);
            }
        }
    }

    public void PasteTermToRTPCAsset(AudioRTPCTerm term)
    {
        // The copy gets fresh nodes on this asset's YAxis, and wrappers whose asset has another Y
        // axis come out empty.
        RTPC = AudioRTPCTerm.Clone(term, YAxis);
    }

    public static bool CheckNullRTPCAsset(AudioRTPCTerm term)
    {
        // A None term counts as broken, the same as a wrapper with no asset.
        if (term.Type == AudioRTPCTerm.TermType.None) return true;
        if (term.Value is AudioRTPCAssetWrapper)
        {
            var val = (AudioRTPCAssetWrapper)term.Value;
            if(val.Asset == null) return true;
        }
        else if (term.Value is AudioRTPCSubTerms)
        {
            var val = (AudioRTPCSubTerms)term.Value;
            for (int i = 0; i < val.SubTerms.Length; i++)
            {
                // Stops at the first broken sub-term found, depth first.
                if(CheckNullRTPCAsset(val.SubTerms[i])) return true;
            }
        }

        return false;
    }
    #endregion
}
