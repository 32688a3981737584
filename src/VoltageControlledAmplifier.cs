/*
 * A ScriptableObject VCA that holds a volume plus a Normalizer volume and tracks which
 * AudioSourceControllers are playing through it. RegisterASC adds a controller, stamps
 * LastPlayedTime and registers this object for late updates with the AudioManager. A stop callback
 * removes the controller and deregisters once the set is empty. Each late update,
 * CalculateNormalizer eases Normalizer toward a factor that scales the playing controllers'
 * combined attenuation down to _normalizeAgainstSum.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// This class allows arbitrary values to be passed into FMOD VCAs or a custom VCA-for-buses system.
/// </summary>
[CreateAssetMenu(fileName = "New VCA", menuName = "Audio/VCA", order = 276)]
public class VoltageControlledAmplifier : AudioAsset, IAudioBehaviour
{
    #region PRIVATE MEMBERS
    [SerializeField] private AudioVolume _volume = new AudioVolume(1, "");
    [Tooltip("If it's above 0, all ASCs that reference this VCA will have their attenuation volume normalized so that they add up to this number")]
    [SerializeField] private float _normalizeAgainstSum = -1;
    [SerializeField, HideInInspector] private float _cachedVolume = 1;
    [SerializeField, Min(0)] private int _voiceLimit = 0;
    [SerializeField, Min(0)] private float _cooldown = 0;
    /// <summary>
    /// Easing rate per second; multiplied by deltaTime it gives the Lerp factor for one frame, e.g.
    /// a 0.02 s frame gives 0.1.
    /// </summary>
    public const float LERP_SPEED = 5;
    public AudioVolume Normalizer { get; private set; } = new AudioVolume(1f, "");
    public HashSet<AudioSourceController> PlayingASCs { get; private set; } = new HashSet<AudioSourceController>();
    #endregion
    #region GETTERS AND SETTERS
    public AudioVolume Volume => _volume;
    public float NormalizeAgainstSum => _normalizeAgainstSum;
    public int VoiceLimit => _voiceLimit;
    public float Cooldown => _cooldown;
    public double LastPlayedTime { get; private set; }
    public bool Initialized { get; private set; }
    #endregion

    #region BUILT IN
    void OnEnable()
    {
        // Resets runtime state on enable: the volume is rebuilt under the asset's name from the
        // cached value clamped to 0–1, and the normalizer is recreated only when normalization is
        // on.
        PlayingASCs.Clear();
        _volume = new AudioVolume(1f, name);
        _volume.Value = Mathf.Clamp01(_cachedVolume);
        if (NormalizeAgainstSum > 0) Normalizer = new AudioVolume(1, name + " normalizer");
        Initialized = true;
    }
    void OnValidate()
    {

    }
    #endregion

    #region AUDIO BEHAVIOUR STUFF
    public void RegisterASC(AudioSourceController asc)
    {
        if (!asc || !AudioManager.Instance) return;
        PlayingASCs.Add(asc);
        AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);
        asc.AddEventOnStop((c) =>
        {
            // When the ASC stops, this VCA will remove it from its set.
            PlayingASCs.Remove(c);
            // When there are no more, we'll deregister the AudioBehaviour so that it doesn't spend resources
            // trying to normalize with no ASCs.
            if (PlayingASCs.Count == 0) AudioManager.DeregisterBehaviour(AudioUpdateType.LateUpdate, this);
        });
        // Registering an ASC is the same thing as playing one
        LastPlayedTime = AudioClock.DSPTime;
    }
    public void CalculateNormalizer(float deltaTime)
    {
        // With fewer than two controllers, or with normalization off, the normalizer eases back to
        // 1.
        if (PlayingASCs.Count < 2 || _normalizeAgainstSum <= 0)
        {
            Normalizer.Value = Mathf.Lerp(Normalizer.Value, 1, deltaTime * LERP_SPEED);
        }
        else
        {
            float sum = 0;
            float largest = 0;
            foreach (AudioSourceController asc in PlayingASCs)
            {
                float val = asc.AudioSource ? asc.AttenuationVol : 0;
                sum += val;
                largest = Mathf.Max(largest, val);
            }
            if (sum == 0)
                Normalizer.Value = Mathf.Lerp(Normalizer.Value, 1, deltaTime * LERP_SPEED);
            else
            {
                // Example: a limit of 1 with attenuations 0.8 and 0.6 gives sum 1.4 and largest
                // 0.8, so target = min(0.8, 1) = 0.8 and the normalizer eases toward 0.8 / 1.4 ≈
                // 0.57.
                float target = Mathf.Min(largest * Mathf.Max(_normalizeAgainstSum, 1), _normalizeAgainstSum);
                Normalizer.Value = Mathf.Lerp(Normalizer.Value, Mathf.Clamp01(target / sum), deltaTime * LERP_SPEED);
            }
        }
    }
    public bool CheckIfCooldown(double currentTime)
    {
        // The comparison is strictly greater, so with a Cooldown of 0 any elapsed time passes;
        // LastPlayedTime stays 0 until the first RegisterASC.
        return (currentTime - LastPlayedTime > Cooldown);
    }
    public void AudioLateUpdate(float deltaTime)
    {
        CalculateNormalizer(deltaTime);
    }
    // Unused
    public void AudioUpdate(float deltaTime) { }
    public void AudioFixedUpdate(float deltaTime) { }
    public void AudioDSPUpdate(float deltaTime) { }
    public void AudioSlowUpdate(float deltaTime) { }
    #endregion
}
