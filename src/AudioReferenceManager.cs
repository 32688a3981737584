/*
 * Tracks which clips are playing or recently played so their audio data can be unloaded after
 * sitting idle. It also keeps per-asset voice sets and last play times for voice limits and
 * cooldowns. Playback code reports clips through AddClipPlaying and RemoveClipPlaying. After
 * Initialize, AudioLateUpdate advances idle timers and unloads clips whose timer passes the
 * threshold. Sound banks are tracked in static members shared by every instance, and a clip
 * counted there is never unloaded by the idle timer. Voices are registered per SoundCue, random
 * container or blend container, each in its own dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioReferenceManager
{
    /// <summary>
    /// A list, not a set: a clip playing twice appears twice, and only removing the last copy
    /// starts its idle timer.
    /// </summary>
    private List<AudioClip> _clipsPlaying = new List<AudioClip>();
    private HashSet<AudioClip> _clipsLoaded = new HashSet<AudioClip>();
    /// <summary>
    /// Idle seconds per loaded clip. A value of 0 means in use with the timer stopped; any positive
    /// value is counting toward unloadThreshold.
    /// </summary>
    private Dictionary<AudioClip, float> _loadedClipIdleTimeLookup = new Dictionary<AudioClip, float>();

    /// <summary>
    /// Scratch set reused each update to hold removals, since _clipsLoaded cannot be changed while
    /// it is being enumerated.
    /// </summary>
    private HashSet<AudioClip> _clipsToRemove = new HashSet<AudioClip>();

    private Dictionary<SoundCue, HashSet<AudioSourceController>> _soundCueVoicesLookup = new Dictionary<SoundCue, HashSet<AudioSourceController>>();
    private Dictionary<AudioRandomContainer, HashSet<AudioSourceController>> _randomContainerVoicesLookup = new Dictionary<AudioRandomContainer, HashSet<AudioSourceController>>();
    private Dictionary<AudioBlendContainer, HashSet<AudioSourceController>> _blendContainerVoicesLookup = new Dictionary<AudioBlendContainer, HashSet<AudioSourceController>>();

    private Dictionary<SoundCue, float> _soundCuePlayTimes = new Dictionary<SoundCue, float>();
    private Dictionary<AudioRandomContainer, float> _randomContainerPlayTimes = new Dictionary<AudioRandomContainer, float>();

    // Sound banks
    private static HashSet<SoundBank> _loadedSoundBanks = new HashSet<SoundBank>();
    public static HashSet<SoundBank> LoadedSoundBanks => _loadedSoundBanks;
    /// <summary>
    /// Number of loaded sound banks that include each clip. A clip present here is exempt from idle
    /// unloading.
    /// </summary>
    private static Dictionary<AudioClip, int> _clipsLoadedBySoundBanksCount = new Dictionary<AudioClip, int>();
    public static Dictionary<AudioClip, int> ClipsLoadedBySoundBanksCount => _clipsLoadedBySoundBanksCount;

    public List<AudioClip> ClipsPlaying => _clipsPlaying;
    public HashSet<AudioClip> ClipsLoaded => _clipsLoaded;
    public Dictionary<AudioClip, float> LoadedClipIdleTimeLookup => _loadedClipIdleTimeLookup;

    public Dictionary<SoundCue, HashSet<AudioSourceController>> SoundCueVoicesLookup => _soundCueVoicesLookup;
    public Dictionary<AudioRandomContainer, HashSet<AudioSourceController>> RandomContainerVoicesLookup => _randomContainerVoicesLookup;
    public Dictionary<AudioBlendContainer, HashSet<AudioSourceController>> BlendContainerVoicesLookup => _blendContainerVoicesLookup;
    public Dictionary<SoundCue, float> SoundCuePlayTimes => _soundCuePlayTimes;
    public Dictionary<AudioRandomContainer, float> RandomContainerPlayTimes => _randomContainerPlayTimes;

    private bool _anyClipLoading = false;
    public bool AnyClipLoading => _anyClipLoading;
    private static float unloadThreshold = 60f;
    public static float UnLoadThreshold => unloadThreshold;

    private bool _initialized;
    public bool Initialized => _initialized;

    public void Initialize()
    {
        _initialized = true;
    }

    public void AudioLateUpdate()
    {
        if (!_initialized) return;

        // Walks backward so RemoveAt does not skip the element after a removed one.
        for (int i = _clipsPlaying.Count - 1; i >= 0; i--)
        {
            if (_clipsPlaying[i].loadState == AudioDataLoadState.Unloaded)
            {
                _clipsPlaying.RemoveAt(i);
            }
        }
        
        _anyClipLoading = false;
        foreach (AudioClip clip in _clipsLoaded)
        {
            // Tracking is dropped for destroyed clips, unloaded clips, and clips still Loading
            // after unloadThreshold + 10 idle seconds (70 with the default 60).
            if (!clip || clip.loadState == AudioDataLoadState.Unloaded || (clip.loadState == AudioDataLoadState.Loading && _loadedClipIdleTimeLookup[clip] > unloadThreshold + 10f))
                _clipsToRemove.Add(clip);

            // A clip counts as loading only within its first 10 idle seconds, and while any such
            // clip exists, no clip is unloaded in this update.
            if (clip && clip.loadState == AudioDataLoadState.Loading && _loadedClipIdleTimeLookup[clip] < 10f)
                _anyClipLoading = true;
        }

        foreach (AudioClip clip in _clipsToRemove)
        {
            _clipsLoaded.Remove(clip);
            _loadedClipIdleTimeLookup.Remove(clip);
        }
        _clipsToRemove.Clear();

        foreach (AudioClip clip in _clipsLoaded)
        {
            // Timers advance only once started and while timeScale is not zero; in-use clips stay
            // at 0.
            if (_loadedClipIdleTimeLookup[clip] > 0 && Time.timeScale != 0)
            {
                _loadedClipIdleTimeLookup[clip] += Time.deltaTime;
                // With the default threshold, a clip whose timer started at 0.1 is unloaded after
                // about 60 seconds of scaled time. On a later update, once its load state reads
                // Unloaded, it is dropped from tracking.
                if (!_anyClipLoading && _loadedClipIdleTimeLookup[clip] > unloadThreshold &&
                    !_clipsLoadedBySoundBanksCount.ContainsKey(clip) && clip.loadState == AudioDataLoadState.Loaded)
                {
                    clip.UnloadAudioData();
                }
            }
        }
    }

    public void AddClipPlaying(AudioClip clip)
    {
        _clipsPlaying.Add(clip);
        _clipsLoaded.Add(clip);
        // Setting the timer to 0 stops idle counting, even if the clip was already counting toward
        // unload.
        _loadedClipIdleTimeLookup[clip] = 0;
    }

    public void RemoveClipPlaying(AudioClip clip)
    {
        // An unloaded clip is removed from the playing list by AudioLateUpdate instead, so it is
        // left alone here.
        if (clip.loadState == AudioDataLoadState.Unloaded) return;

        if (_clipsPlaying.Remove(clip))
        {
            // Only when no copy remains does the clip start idling. Adding 0.1 lifts the timer off
            // 0 so AudioLateUpdate begins counting; a clip added twice needs two removals before
            // this runs.
            if (!_clipsPlaying.Contains(clip))
            {
                _clipsLoaded.Add(clip);
                _loadedClipIdleTimeLookup[clip] += 0.1f;
            }
        }
        else Debug.LogWarning("AudioReferenceManager: trying to remove " + clip.name + " but it's not present in the playing list");
    }

    public bool CheckIfClipInUse(AudioClip clip)
    {
        if (_clipsLoadedBySoundBanksCount.ContainsKey(clip) || _clipsPlaying.Contains(clip))
            return true;
        return false;
    }

    /// <summary>
    /// Static, so the threshold applies to every instance; zero or negative input restores 60
    /// seconds.
    /// </summary>
    public static void ChangeUnloadTimerThreshold(float time)
    {
        if (time <= 0) time = 60f;
        unloadThreshold = time;
    }

    public static void LoadSoundBank(SoundBank bank)
    {
        // Each clip's count rises by one per bank that includes it, and its audio data is
        // requested at once.
        _loadedSoundBanks.Add(bank);
        foreach (AudioClip clip in bank.AllClips)
        {
            IncreaseClipSoundBankCount(clip);
        }
    }

    public static void UnloadSoundBank(SoundBank bank)
    {
        _loadedSoundBanks.Remove(bank);
        // Counts fall by one, and a key disappears when it drops below 1. Audio data is not
        // unloaded here; only the clip's exemption from idle unloading ends.
        foreach (AudioClip clip in bank.AllClips)
        {
            DecreaseClipSoundBankCount(clip);
        }
    }

    public static void IncreaseClipSoundBankCount(AudioClip clip)
    {
        if (_clipsLoadedBySoundBanksCount.ContainsKey(clip)) _clipsLoadedBySoundBanksCount[clip]++;
        else _clipsLoadedBySoundBanksCount[clip] = 1;
        clip.LoadAudioData();
    }

    public static void DecreaseClipSoundBankCount(AudioClip clip)
    {
        if (_clipsLoadedBySoundBanksCount.ContainsKey(clip)) _clipsLoadedBySoundBanksCount[clip]--;
        if (_clipsLoadedBySoundBanksCount.ContainsKey(clip) && _clipsLoadedBySoundBanksCount[clip] < 1) _clipsLoadedBySoundBanksCount.Remove(clip);
    }

    public void RegisterVoice(SoundCue cue, AudioSourceController controller)
    {
        if (_soundCueVoicesLookup.TryGetValue(cue, out var hashSet))
            hashSet.Add(controller);
        else
        {
            _soundCueVoicesLookup[cue] = new HashSet<AudioSourceController>();
            _soundCueVoicesLookup[cue].Add(controller);
        }
        // The latest registration time is kept for the cooldown check, stored as float although
        // PlayedDSPTime is double.
        _soundCuePlayTimes[cue] = (float)controller.PlayedDSPTime;
    }

    /// <summary>
    /// Deregistering leaves the set in place even when it becomes empty, and GetVoiceCount then
    /// reports 0.
    /// </summary>
    public void DeregisterVoice(SoundCue cue, AudioSourceController controller)
    {
        if (_soundCueVoicesLookup.TryGetValue(cue, out var hashSet))
            hashSet.Remove(controller);
    }

    public int GetVoiceCount(SoundCue cue)
    {
        if (_soundCueVoicesLookup.TryGetValue(cue, out var hashSet))
            return hashSet.Count;
        return 0;
    }

    public void RegisterVoice(AudioRandomContainer container, AudioSourceController controller)
    {
        if (_randomContainerVoicesLookup.TryGetValue(container, out var hashSet))
            hashSet.Add(controller);
        else
        {
            _randomContainerVoicesLookup[container] = new HashSet<AudioSourceController>();
            _randomContainerVoicesLookup[container].Add(controller);
        }
        _randomContainerPlayTimes[container] = (float) controller.PlayedDSPTime;
    }

    public void DeregisterVoice(AudioRandomContainer container, AudioSourceController controller)
    {
        if (_randomContainerVoicesLookup.TryGetValue(container, out var hashSet))
            hashSet.Remove(controller);
    }

    public int GetVoiceCount(AudioRandomContainer container)
    {
        if (_randomContainerVoicesLookup.TryGetValue(container, out var hashSet))
            return hashSet.Count;
        return 0;
    }

    /// <summary>
    /// Blend containers record no play time, so no cooldown is tracked for them here.
    /// </summary>
    public void RegisterVoice(AudioBlendContainer container, AudioSourceController controller)
    {
        if (_blendContainerVoicesLookup.TryGetValue(container, out var hashSet))
            hashSet.Add(controller);
        else
        {
            _blendContainerVoicesLookup[container] = new HashSet<AudioSourceController>();
            _blendContainerVoicesLookup[container].Add(controller);
        }
    }

    public void DeregisterVoice(AudioBlendContainer container, AudioSourceController controller)
    {
        if (_blendContainerVoicesLookup.TryGetValue(container, out var hashSet))
            hashSet.Remove(controller);
    }

    public int GetVoiceCount(AudioBlendContainer container)
    {
        if (_blendContainerVoicesLookup.TryGetValue(container, out var hashSet))
            return hashSet.Count;
        return 0;
    }

    /// <summary>
    /// Returns true when the cue may play: it was never registered, or at least Cooldown seconds
    /// have passed since its last registration. With cooldown 2, last time 10.0 and now 11.5, the
    /// gap is 1.5 &lt; 2, so the result is false.
    /// </summary>
    public bool CheckIfCooldown(SoundCue cue, float newTime)
    {
        if (_soundCuePlayTimes.TryGetValue(cue, out var time))
        {
            if (newTime - time < cue.Cooldown) return false;
        }
        return true;
    }

    public bool CheckIfCooldown(AudioRandomContainer container, float newTime)
    {
        if (_randomContainerPlayTimes.TryGetValue(container, out var time))
        {
            if (newTime - time < container.Cooldown) return false;
        }
        return true;
    }
}
