using System;
using UnityEngine;

/// <summary>
/// Plays, for an intensity, every item whose range holds it; near the ends of its range an item
/// fades in over its Fade width, so neighbouring items crossfade as the intensity moves. Played
/// through AudioEvent (DefaultEvent for one-off plays).
/// </summary>
[CreateAssetMenu(fileName = "New Blend Container", menuName = "Audio/Blend Container", order = 236)]
public class AudioBlendContainer : AudioAsset, ISoundBankable
{
    [Serializable]
    public class BlendItem
    {
        public AudioAsset Asset;
        [Min(0)] public float Delay;
        public float Min;
        public float Max = 1f;
        [Min(0)] public float Fade;
    }

    public BlendItem[] Items = new BlendItem[0];

    [NonSerialized] private AudioEvent _defaultEvent;
    public AudioEvent DefaultEvent => _defaultEvent ??= new AudioEvent(this);

    /// <summary>
    /// With Min 0, Max 1 and Fade 0.2, intensity 0.1 plays the item at volume 0.5, 0.5 at 1.
    /// </summary>
    public bool InRange(int index, float intensity, out AudioVolumeStruct volume)
    {
        BlendItem item = Items[index];
        float edge = Mathf.Min(intensity - item.Min, item.Max - intensity);
        volume = new AudioVolumeStruct(item.Fade > 0f ? Mathf.Clamp01(edge / item.Fade) : 1f, name);
        return edge >= 0f;
    }
}
