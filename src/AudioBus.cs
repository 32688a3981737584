using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Where a cue's sound goes: the mixer group its source outputs to, the bus volume, and the settings
/// group whose user volume (AudioManager.GetAudioSettingsVolume) joins the volume chain.
/// </summary>
[CreateAssetMenu(fileName = "New Audio Bus", menuName = "Audio/Audio Bus", order = 270)]
public class AudioBus : AudioAsset
{
    public AudioSettingsGroupType AudioSettingsGroup;
    public AudioVolume BusVolume = new AudioVolume(1f, "Bus Vol");
    public AudioMixerGroup MixerGroup;
}
