using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every audio library asset: cues, containers, banks, buses and configs.
/// </summary>
public abstract class AudioAsset : ScriptableObject
{
    /// <summary>
    /// Every cue this asset can play, those of nested assets included; empty for assets that play
    /// nothing (banks, configs).
    /// </summary>
    public HashSet<SoundCue> TryGetAllCues()
    {
        var cues = new HashSet<SoundCue>();
        void Add(AudioAsset asset) { if (asset) cues.UnionWith(asset.TryGetAllCues()); }
        switch (this)
        {
            case ISoundCueProvider provider:
                cues.UnionWith(provider.GetAllCues());
                break;
            case AudioLoopContainer hlt:
                foreach (var part in new[] { hlt.Head, hlt.Loop, hlt.Tail })
                    if (part != null) cues.UnionWith(part.GetAllCues());
                break;
            case AudioPicker picker:
                Add(picker.DefaultAsset);
                foreach (var item in picker.Items ?? new AudioPicker.PickerItem[0]) Add(item.Asset);
                break;
            case AudioBlendContainer blend:
                foreach (var item in blend.Items) Add(item.Asset);
                break;
        }
        return cues;
    }

    public bool EqualsOrContainsCue(SoundCue cue) => cue && TryGetAllCues().Contains(cue);
}
