using UnityEngine;

/// <summary>
/// The audio library's setup, loaded from Resources ("audio config") and passed to
/// AudioManager.Initialize.
/// </summary>
[CreateAssetMenu(fileName = "audio config", menuName = "Audio/Audio Config", order = 200)]
public class AudioConfig : ScriptableObject
{
    /// <summary>
    /// The bank whose assets are found by name (AudioManager.GloablSoundBank); its clips stay loaded.
    /// </summary>
    public SoundBank GlobalSoundBank;
    /// <summary>
    /// Copied for each pooled source; it must hold an AudioSource. Null: a plain AudioSource.
    /// </summary>
    public GameObject SourcePrefab;
    [Min(1)] public int SourceCount = 32;
    [Min(1)] public int ControllerCount = 64;
    public bool ListenerFollowsCamera = true;
    /// <summary>
    /// Null: no reverb. A config marked Basic drives AudioBasicReverb (zone presets), otherwise
    /// AudioDynamicReverb (raycast estimate).
    /// </summary>
    public DynamicReverbConfig Reverb;
    /// <summary>
    /// X values for the RTPC axes without a built-in source (Distance, Speed).
    /// </summary>
    public AudioRTPCXProvider DefaultRTPCXProvider;
    /// <summary>
    /// The starting user volume of each settings group, indexed by AudioSettingsGroupType.
    /// </summary>
    public float[] SettingsVolumes = { 1f, 1f, 1f, 1f, 1f, 1f };
    [Min(0.01f)] public float SlowUpdateInterval = 0.25f;
    public bool VerboseLogging;
}
