/*
 * Defines an asset that plays one cue picked at random from a list, avoiding an immediate repeat,
 * with volume and pitch drawn from editable ranges. Play first checks the voice limit and cooldown
 * against AudioManager's AudioReferenceManager. It then picks a cue, combines delays, appends this
 * container's volume to the caller's volumes and starts playback through AudioManager.Play. The
 * resulting controller is registered as a voice of this container and deregistered on pause or
 * stop, and those registrations feed the voice count and the cooldown check.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Random Container", menuName = "Audio/Random Container", order = 235)]
public class AudioRandomContainer : AudioAsset, ISoundCueProvider, ISoundBankable
{
    [SerializeField] private float _minVolume = 1f, _maxVolume = 1f;
    public float MinVolume => _minVolume;
    public float MaxVolume => _maxVolume;
    [SerializeField] private float _minPitch = 1f, _maxPitch = 1f;
    public float MinPitch => _minPitch;
    public float MaxPitch => _maxPitch;
    [SerializeField, Min(0)] private int _voiceLimit;
    /// <summary>
    /// How many times this cue can be played at the same time.
    /// </summary>
    public int VoiceLimit => _voiceLimit;
    [SerializeField, Min(0)] private float _cooldown;
    /// <summary>
    /// How longer does it need to wait before it can play again. Every request before the cooldown expires will be denied.
    /// </summary>
    public float Cooldown => _cooldown;
    [SerializeField, Min(0)] private float _delay;
    /// <summary>
    /// How much time does it need to wait before playing the clip.
    /// </summary>
    public float Delay => _delay;
    public SoundCue[] Cues;

    /// <summary>
    /// Index of the last cue returned, with -1 meaning none. It is not serialized, so it starts
    /// over whenever the asset is enabled.
    /// </summary>
    private int _lastIndex = -1;

    private void OnEnable()
    {
        _lastIndex = -1;
    }

    private void OnValidate()
    {
        _minVolume = AudioUtil.RoundAndClamp01(_minVolume, 2);
        _maxVolume = AudioUtil.RoundAndClamp01(_maxVolume, 2);
        // Pitch values are rounded to two decimals and kept within 0.1–3; for example, 3.456
        // rounds to 3.46 and clamps to 3.
        _minPitch = Mathf.Clamp((float)System.Math.Round(_minPitch, 2), 0.1f, 3f);
        _maxPitch = Mathf.Clamp((float)System.Math.Round(_maxPitch, 2), 0.1f, 3f);

        // An inverted range is resolved by lowering the minimum to the maximum, not by swapping:
        // min 0.9 and max 0.5 become 0.5 and 0.5.
        if (_minVolume > _maxVolume) _minVolume = _maxVolume;
        if (_minPitch > _maxPitch) _minPitch = _maxPitch;
    }
    
    public SoundCue GetCue()
    {
        if (Cues == null || Cues.Length == 0) return null;
        if (Cues.Length == 1) return Cues[0];

        int index = -1;
        // Up to five draws try to avoid the previous index, and if all five hit it, the repeat is
        // kept. With two cues and even odds that happens on 1 in 32 calls. While _lastIndex is -1,
        // the first draw is always accepted.
        for (int i = 0; i < 5; i++)
        {
            index = AudioUtil.RNG.Next(0, Cues.Length);
            if (index != _lastIndex)
            {
                break;
            }
        }
        var cue = Cues[index];
        
        // A null entry is still returned but does not become the last index, so it does not block
        // the next draw.
        if (cue)
            _lastIndex = index;
        else Debug.LogError($"AudioRandomContainer {name} is returning a null cue at index {index}. Please check!", this);

        return cue;
    }

    public HashSet<SoundCue> GetAllCues()
    {
        HashSet<SoundCue> cueSet = new HashSet<SoundCue>();
        for (int i = 0; i < Cues.Length; i++)
        {
            if (Cues[i])
                cueSet.Add(Cues[i]);
        }
        return cueSet;
    }

    public AudioVolumeStruct GetVolume()
    {
        // Equal bounds skip the random draw.
        if (_minVolume == _maxVolume) return new AudioVolumeStruct(Mathf.Clamp01(_minVolume), "Random Container Vol");
        
        float vol = Mathf.Clamp01(Random.Range(_minVolume, _maxVolume));
        return new AudioVolumeStruct(vol, "Random Container Vol");
    }

    public float GetPitch()
    {
        if (_minPitch == _maxPitch) return Mathf.Clamp(_minPitch, 0.1f, 3f);
        
        return Mathf.Clamp(Random.Range(_minPitch, _maxPitch), 0.1f, 3f);
    }

    /// <summary>
    /// Gets a random cue and plays it. If the cue exists, it will add a container volume as well. Returns the controller created, or, if failed, null.
    /// </summary>
    public AudioSourceController Play(Vector3 worldPos = default, Object owner = null,
        IAudioRTPCXProvider xProvider = null, bool rtpc = true, Transform followTransform = null, double delayOverride = 0.0,
        float fadeInOverride = -1f, AudioClip clipOverride = null,
        FuncOneOut<AudioRTPC.XAxisType, float, bool> getXFunc = null,
        params IAudioVolume[] volumes)
    {
        // A voice limit of 0 means no limit, and a cooldown of 0 skips the timing check.
        if (_voiceLimit > 0 && AudioManager.Instance.AudioReferenceManager.GetVoiceCount(this) >= _voiceLimit) return null;
        if (_cooldown > 0 && !AudioManager.Instance.AudioReferenceManager.CheckIfCooldown(this, (float)AudioClock.DSPTime)) return null;

        SoundCue cue = GetCue();
        AudioSourceController controller = null;
        if (cue)
        {
            // The override replaces the container delay only when positive, and the cue's own
            // delay is always added. Container 0.5 with cue 0.2 gives 0.7; an override of 1.0
            // gives 1.2.
            double delay = delayOverride > 0.0 ? delayOverride : _delay;
            delay += cue.Delay;
            
            if (volumes.Length > 0)
            {
                // The caller's volumes are copied, and this container's randomized volume is
                // appended as the last entry.
                IAudioVolume[] list = new IAudioVolume[volumes.Length + 1];
                // Fill volumes into list
                for (int i = 0; i < volumes.Length; i++)
                {
                    list[i] = volumes[i];
                }
                list[list.Length - 1] = GetVolume();

                controller = AudioManager.Play(cue, worldPos, owner, xProvider, rtpc, followTransform, delay, fadeInOverride, clipOverride, getXFunc, list);
            }
            else controller = AudioManager.Play(cue, worldPos, owner, xProvider, rtpc, followTransform, delay, fadeInOverride, clipOverride, getXFunc, GetVolume());

            if (controller)
            {
                float pitch = GetPitch();
                // A pitch of exactly 1 is not written to the controller.
                if (pitch != 1f) controller.ScriptablePitch = pitch;
                // A delayed voice is registered only when playback starts, so while waiting it
                // neither counts toward the voice limit nor sets the cooldown time.
                if (delay > 0.0) controller.AddEventOnPlay(c => { AudioManager.Instance.AudioReferenceManager.RegisterVoice(this, c); });
                else AudioManager.Instance.AudioReferenceManager.RegisterVoice(this, controller);
                // Pausing also deregisters the voice, so a paused controller frees a slot under
                // the voice limit.
                controller.AddEventOnPause(c => { AudioManager.Instance.AudioReferenceManager.DeregisterVoice(this, c); });
                controller.AddEventOnStop(c => { AudioManager.Instance.AudioReferenceManager.DeregisterVoice(this, c); });
            }
        }
        return controller;
    }
}
