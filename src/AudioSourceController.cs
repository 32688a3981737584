/*
 * Drives one sound cue from start to finish. Play copies the cue's clip, bus, loop flag, fade
 * times and a chain of volume multipliers into fields. PlayInternal then either starts a pooled
 * AudioSource right away or schedules it against the DSP clock. While registered for late updates
 * AudioLateUpdate runs DoUpdate, and while hibernating AudioSlowUpdate does the same. DoUpdate
 * advances fades, refreshes attenuation, RTPC and occlusion, multiplies the volume chain and
 * writes the results onto the AudioSource. When attenuation reaches zero the AudioSource goes back
 * to the pool and the play head keeps advancing from DSP time, so WakeUp can resume in place.
 */
using UnityEngine;

using UnityEngine.Audio;

using System.Collections.Generic;



/// <summary>
/// Implements IAudioRTPCXProvider itself, so the controller can answer RTPC X queries such as
/// distances and screen positions for its own position.
/// </summary>
public class AudioSourceController : MonoBehaviour, IAudioBehaviour, IAudioRTPCXProvider

{

    /// <summary>
    /// Standby covers both a paused voice and one waiting for a scheduled DSP start. Stopped means
    /// no cue is held.
    /// </summary>
    public enum AudioState { Stopped, Playing, Standby };



    /// <summary>
    /// Set once by Initialize. Play, Stop and ResetAudioSource log an error and do nothing until it
    /// is true.
    /// </summary>
    private bool _initialized = false;

    public bool Initialized { get { return _initialized; } }



    private AudioSource _audioSource = null;

    public AudioSource AudioSource { get { return _audioSource; } }



    private SoundCue _currentCue = null;

    public SoundCue Cue { get { return _currentCue; } }



    public AudioState State { get; private set; } = AudioState.Stopped;



    /// <summary>
    /// Copied from the cue and written to AudioSource.priority. It is 128 while idle.
    /// </summary>
    public int Priority { get; private set; } = 128;



    /// <summary>
    /// Every multiplier that feeds the final volume: cue, fade, attenuation, settings, bus, caller
    /// and VCA volumes. Because it is a HashSet, the same volume object added twice is multiplied
    /// in only once. ResetController clears it.
    /// </summary>
    private HashSet<IAudioVolume> _chainOfVolume = new HashSet<IAudioVolume>();

    public HashSet<IAudioVolume> ChainOfVolume { get { return _chainOfVolume; } }



    private float _finalVolume = 1f;

    private AudioVolume _attenuationVol = new AudioVolume(1f, "Attenuation Vol");

    private AudioVolume _fadeVol = new AudioVolume(1f, "Fade Vol");

    private AudioVolume _rtpcVol = new AudioVolume(1f, "RTPC Vol");

    /// <summary>
    /// -2 means "not set" for this and the other Scriptable properties. DoUpdate uses any value
    /// above -2, clamped to its axis range, in place of the computed value. ResetController puts
    /// all of them back to -2.
    /// </summary>
    public float ScriptableVolume { get; set; } = -2f;



    private float _pitch = 1f;

    public float ScriptablePitch { get; set; } = -2f;

    public float ScriptablePan { get; set; } = -2f;

    public float ScriptableSpatialBlend { get; set; } = -2f;

    public float ScriptableSpread { get; set; } = -2f;



    private List<IAudioFilter> _filters = new List<IAudioFilter>();



    /// <summary>
    /// SetupController ANDs this with the cue's HasRTPC. When it is false, PerformRTPC uses the
    /// cue's fixed values instead of curves.
    /// </summary>
    public bool RTPC { get; set; } = true;



    private UnityEngine.Object _owner = null;

    public UnityEngine.Object Owner { get { return _owner; } }

    private Transform _followTransform = null;

    public Transform FollowTransform { get { return _followTransform; } }

    private AudioClip _clip = null;

    public AudioClip Clip { get { return _clip; } }

    private AudioBus _bus = null;

    public AudioBus Bus { get { return _bus; } }

    private bool _loop = false;

    public bool Loop { get { return _loop; } }

    public float FinalVolume { get { return _finalVolume; } }

    public float AttenuationVol { get { return _attenuationVol.Value; } }

    public float FadeVol { get { return _fadeVol.Value; } }

    public float RTPCVol { get { return _rtpcVol.Value; } }

    private AudioVolume _audioSettingsVol = null;

    public float AudioSettingsVol { get { return _audioSettingsVol == null ? 1f : _audioSettingsVol.Value; } }



    public float Pitch { get { return _pitch; } }

    private float _pan = 0f;

    public float Pan { get { return _pan; } }

    private float _spatialBlend = 0f;

    public float SpatialBlend { get { return _spatialBlend; } }

    private float _spread = 0f;

    public float Spread { get { return _spread; } }

    private float _doppler = 0f;

    public float Doppler { get { return _doppler; } }



    /// <summary>
    /// Seconds into the clip. While an AudioSource is held it mirrors the source's time; otherwise
    /// DoUpdate derives it from DSP time. ResetController sets it to -1.
    /// </summary>
    private float _playHead = 0f;

    public float PlayHead { get { return _playHead; } }

    /// <summary>
    /// True only when the play head advanced since the previous DoUpdate. SetScheduledStartTime
    /// uses it to refuse rescheduling a voice that is already sounding.
    /// </summary>
    public bool PlayHeadMoving { get { return _playHead > _lastPlayHead; } }

    /// <summary>
    /// Play position at the point DSP timing counts from: the random start, the paused position or
    /// the seek target. It is added to the elapsed DSP time when no AudioSource is held.
    /// </summary>
    private float _playHeadOffset = 0f;

    private float _lastPlayHead = 0f;

    /// <summary>
    /// Negative while fading in (counts up to 0), positive while fading out (counts down to 0) and
    /// zero when no fade runs. PerformFade maps it onto _fadeVol.
    /// </summary>
    private float _fadeTimer = 0f;

    public float FadeTimer { get { return _fadeTimer; } }

    private float _targetFadeInTime = 0f;

    public float TargetFadeInTime { get { return _targetFadeInTime; } }

    private float _targetFadeOutTime = 0f;

    public float TargetFadeOutTime { get { return _targetFadeOutTime; } }

    /// <summary>
    /// DSP time at which the voice should start; 0 means none. Pause stores a negative value here
    /// that holds the remaining delay, which Play() turns back into a delay.
    /// </summary>
    private double _scheduledStartDSPTime = 0d;

    public double ScheduledStartDSPTime { get { return _scheduledStartDSPTime; } }

    /// <summary>
    /// DSP time at which DoUpdate starts the fade-out; 0 means none.
    /// </summary>
    private double _scheduledEndDSPTime = 0d;

    public double ScheduledEndDSPTime { get { return _scheduledEndDSPTime; } }

    /// <summary>
    /// DSP time when SetPlaying ran. The time elapsed since then, plus _playHeadOffset, gives the
    /// virtual play head.
    /// </summary>
    private double _playedDSPTime = 0d;

    public double PlayedDSPTime { get { return _playedDSPTime; } }



    private AudioOcclusionBase _occlusion = null;

    public AudioOcclusionBase Occlusion { get { return _occlusion; } }



    private AudioFilterMixer _filterMixer = null;

    public AudioFilterMixer FilterMixer { get { return _filterMixer; } }

    public List<IAudioFilter> Filters { get { return _filters; } }

    private bool _filterSynthesizerMode = false;
    public bool FilterSynthesizerMode
    {
        get { return _filterSynthesizerMode; }
        set
        {
            _filterSynthesizerMode = value;
            if (_filterMixer)
                _filterMixer.SynthesizerMode = value;
        }
    }
    private bool _bypassFilters = false; // Whether to bypass filter computing even though there are filters.
    public bool BypassFilters
    {
        get
        {
            if (ScriptableVolume == 0f || _finalVolume == 0f) // Override all to ignore filter computing if I'm muted
                return true;
            return _bypassFilters;
        }
        set
        {
            _bypassFilters = value;
        }
    }

    private IAudioRTPCXProvider _xProvider = null;
    public IAudioRTPCXProvider XProvider
    {
        get { return _xProvider; }
        set { _xProvider = value; }
    }
    public string XProviderIdentifier { get { return name; } }
    private FuncOneOut<AudioRTPC.XAxisType, float, bool> _getXFunc = null; // To support getting X from behaviours other than IAudioRTPCXProvider.



    public bool IsPlaying { get { return State == AudioState.Playing; } }



    /// <summary>
    /// Also requires a real AudioSource. IsPlaying alone is true too during virtual playback, while
    /// hibernating or when the pool had no source.
    /// </summary>
    public bool IsActuallyPlaying { get { return State == AudioState.Playing && AudioSource; } }



    /// <summary>
    /// True only before the scheduled start is reached. After a Pause the start time is negative,
    /// so this reads false.
    /// </summary>
    public bool IsScheduledToPlay { get { return State == AudioState.Standby && _scheduledStartDSPTime > AudioClock.DSPTime; } }



    /// <summary>
    /// A positive timer means a fade-out is running. A fade volume of exactly 0 also counts.
    /// </summary>
    public bool IsFadingOut { get { return _fadeTimer > 0f || (float)_fadeVol == 0f; } }



    /// <summary>
    /// No AudioSource is held, and the manager has moved this controller from its LateUpdate set
    /// into its SlowUpdate set, as Hibernate does.
    /// </summary>
    public bool IsHibernating

    {

        get

        {

            return !_audioSource && !AudioManager.Instance.LateUpdateSet.Contains(this) && AudioManager.Instance.SlowUpdateSet.Contains(this);

        }

    }



    /// <summary>
    /// Stop and fade-out handlers fire once and are then cleared. Play and pause handlers stay
    /// until ResetController drops all four.
    /// </summary>
    private event System.Action<AudioSourceController> _onStop;

    private event System.Action<AudioSourceController> _onFadeOut;

    private event System.Action<AudioSourceController> _onPlay;

    private event System.Action<AudioSourceController> _onPause;



    /// <summary>
    /// Must run before any Play. It passes false so that no update deregistration happens during
    /// setup.
    /// </summary>
    public void Initialize()

    {

        _initialized = true;

        ResetController(false);

    }



    /// <summary>
    /// Runs while the voice is audible. After DoUpdate, a voice whose attenuation reached exactly 0
    /// gives back its AudioSource and moves to the slow update set, unless its cue sets
    /// DontHibernate.
    /// </summary>
    public void AudioLateUpdate(float deltaTime)

    {

        DoUpdate(deltaTime);



        if ((float)_attenuationVol == 0f && State != AudioState.Stopped

            && !_currentCue.DontHibernate)

            Hibernate();

    }



    /// <summary>
    /// Runs while hibernating. As soon as attenuation rises above 0, the voice wakes and goes back
    /// to late updates.
    /// </summary>
    public void AudioSlowUpdate(float deltaTime)

    {

        DoUpdate(deltaTime);



        if ((float)_attenuationVol > 0f && State != AudioState.Stopped

            && !_currentCue.DontHibernate)

            WakeUp();

    }



    public void AudioFixedUpdate(float deltaTime)

    {



    }



    public void AudioUpdate(float deltaTime)

    {



    }



    public void AudioDSPUpdate(float deltaTime)

    {



    }



    /// <summary>
    /// Per-frame step shared by both update paths. The fade and end checks run first, so a finished
    /// voice stops before anything else is computed. The final volume is computed from the freshly
    /// updated chain before it is written to the AudioSource.
    /// </summary>
    private void DoUpdate(float deltaTime)

    {

        if (!_initialized) return;



        // A source that stopped on its own, such as a non-looping clip at its end, sends the
        // controller back to the pool. A Standby source is skipped because it is paused or waiting
        // on PlayScheduled.
        if (_audioSource && !_audioSource.isPlaying)

        {

            if (State != AudioState.Standby)

            {

                AudioManager.Instance.AudioPool.FreeController(this);

            }

        }



        if (State == AudioState.Stopped)

        {

            return;

        }



        if (State == AudioState.Playing)

        {

            // The fade and end checks run only when no fade is in progress; otherwise PerformFade
            // advances the fade.
            if (_fadeTimer == 0f)

            {

                // A fade volume of zero with no timer running means a fade-out has just finished.
                if ((float)_fadeVol == 0f)

                {

                    Stop();

                    return;

                }



                // The && terms bind before ||, so the scheduled-end test stands on its own.
                // Otherwise a non-looping clip triggers once fewer than TargetFadeOutTime seconds
                // remain. Example: a 10 s clip with a 2 s fade-out and the play head moving at 8.5
                // s triggers, because 8.5 > 8. PlayHeadMoving keeps a voice that isn't advancing
                // from triggering.
                if (!_loop && _targetFadeOutTime > 0f

                    && PlayHeadMoving

                    && _playHead > _clip.length - _targetFadeOutTime

                    || (_scheduledEndDSPTime > 0d && AudioClock.DSPTime >= _scheduledEndDSPTime))

                    FadeOut(-1f);

            }

            else PerformFade(deltaTime);

        }



        if (State != AudioState.Stopped)

        {

            // Unity's Object equality makes a destroyed owner compare equal to null. A voice whose
            // owner is gone therefore fades out, unless a fade-out is already under way.
            if (_owner == null && !IsFadingOut)

            {

                Debug.LogWarning("AudioSourceController " + gameObject.name + " lost its owner, fading out or stopping!", this);

                AudioManager.Log("Lost its owner. Fading out or stopping!", _currentCue, null, false, default(Color));

                FadeOut();

                return;

            }

        }



        // Saved before the play head moves, so PlayHeadMoving compares this frame against the
        // previous one.
        _lastPlayHead = _playHead;



        if (State == AudioState.Playing)

        {

            if (_audioSource) _playHead = _audioSource.time;

            else

            {

                // Virtual play head. Example: started at DSP 100, now 103.5, offset 1, on a
                // looping 3 s clip gives 4.5 % 3 = 1.5.
                _playHead = (float)(AudioClock.DSPTime - _playedDSPTime) + _playHeadOffset;

                if (_loop) _playHead %= _clip.length;



                // While the virtual position is inside the clip, each frame tries to get an
                // AudioSource back. A non-looping clip past its end stops instead.
                if (_playHead < _clip.length || _loop)

                {

                    bool toPlay = false;

                    // A DontHibernate cue retries whenever it isn't hibernating. Any other cue
                    // retries only while it can be heard.
                    if (_currentCue.DontHibernate)

                    {

                        if (!IsHibernating) toPlay = true;

                    }

                    else if ((float)_attenuationVol > 0f)

                        toPlay = true;



                    if (toPlay) PlayAudioSource();

                }

                else

                {

                    Stop();

                    return;

                }

            }

        }



        if (_followTransform)

            transform.position = _followTransform.position;



        // Attenuation eases toward the curve value by AttenuationLerp times deltaTime, or jumps
        // straight to it when the lerp is 0. Example: a lerp of 10 at dt 0.016 closes 16% of the
        // gap.
        float targetAV = AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Volume, _currentCue.Attenuation.GetValue(this).Value);

        _attenuationVol.Value = _currentCue.AttenuationLerp > 0f ? Mathf.Lerp(_attenuationVol.Value, targetAV,

            _currentCue.AttenuationLerp * deltaTime) : targetAV;



        PerformRTPC(RTPC, deltaTime);



        _doppler = _currentCue.Doppler;

        Priority = _currentCue.Priority;



        if (_occlusion)

        {

            PerformOcclusion();

        }



        _finalVolume = CalculateVolume();



        if (_audioSource)

        {

            _audioSource.transform.position = transform.position;

            // Scriptable values above -2 override the computed ones. They are clamped to their
            // axis range here but never stored back into the fields.
            _audioSource.volume = ScriptableVolume > -2f ? AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Volume, ScriptableVolume) : _finalVolume;

            _audioSource.pitch = ScriptablePitch > -2f ? AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Pitch, ScriptablePitch) : _pitch;

            _audioSource.panStereo = ScriptablePan > -2f ? AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Panning, ScriptablePan) : _pan;

            _audioSource.spatialBlend = ScriptableSpatialBlend > -2f ? AudioRTPC.ClampYValue(AudioRTPC.YAxisType.SpatialBlend, ScriptableSpatialBlend) : _spatialBlend;

            _audioSource.spread = ScriptableSpread > -2f ? AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Spread, ScriptableSpread) : _spread;



            // The filter mixer lives on the AudioSource's object. It is attached once filters
            // exist, reusing a mixer already there, and removed when the last filter is gone.
            if (_filters.Count > 0 && !_filterMixer)

            {

                if (!_audioSource.gameObject.TryGetComponent(out _filterMixer)) _filterMixer = _audioSource.gameObject.AddComponent<AudioFilterMixer>();

                _filterMixer.Filters = _filters;

                _filterMixer.SynthesizerMode = _filterSynthesizerMode;

            }

            else if (_filters.Count == 0 && _filterMixer)

            {

                Destroy(_filterMixer);

                _filterMixer = null;

            }

        }



        // Walks backward so that RemoveAt doesn't shift entries not yet visited. Null entries are
        // dropped, and the rest get the current bypass flag.
        for (int i = _filters.Count - 1; i >= 0; i--)

        {

            if (_filters[i] == null)

            {

                _filters.RemoveAt(i);

                continue;

            }



            _filters[i].Bypass = BypassFilters;

            _filters[i].UpdateVariables();

        }

    }



    /// <summary>
    /// Entry point for a new cue. The initialization and null-cue checks just return false, while
    /// setup or start failures also reset the controller. A delayOverride of 0 falls back to the
    /// cue's Delay, and a negative fadeInOverride falls back to its FadeIn. volumes are extra
    /// multipliers added to the chain.
    /// </summary>
    internal bool Play(SoundCue cue, Vector3 worldPosition = default, UnityEngine.Object owner = null, IAudioRTPCXProvider xProvider = null, bool rtpc = true,

        Transform followTransform = null, double delayOverride = 0d, float fadeInOverride = -1f, AudioClip clipOverride = null,

        FuncOneOut<AudioRTPC.XAxisType, float, bool> getXFunc = null,

        params IAudioVolume[] volumes)

    {

        if (!_initialized)

        {

            Debug.LogError("AudioSourceController " + gameObject.name + " can't play because it's not initialized yet!", this);

            return false;

        }



        if (!cue)

        {

            string ownerName = owner ? owner.name : "null";

            Debug.LogError("AudioSourceController " + gameObject.name + " can't play because the cue is null. owner: " + ownerName, this);

            return false;

        }



        _currentCue = cue;

        _owner = owner;

        _followTransform = followTransform;



        // With a follow target, the position comes from that target in SetupController and in each
        // DoUpdate instead.
        if (!_followTransform)

            transform.position = worldPosition;



        // The caller's provider wins, and the cue's own provider is the fallback.
        if (xProvider == null && cue.RTPCXProvider)

            xProvider = cue.RTPCXProvider;



        XProvider = xProvider;



        RTPC = rtpc;



        _getXFunc = getXFunc;



        bool setupSuccess = SetupController(fadeInOverride, clipOverride, volumes);



        if (!setupSuccess)

        {

            ResetController();

            return false;

        }



        double targetDelay = delayOverride > 0d ? delayOverride : _currentCue.Delay;

        bool playSuccess = PlayInternal(targetDelay);



        if (playSuccess)

        {

            // After a successful start, VCAs that normalize against a sum track this voice and add
            // their normalizer to the volume chain. VCAs with only a voice limit or cooldown just
            // track it.
            if (Cue.VCAs != null)

            {

                for (int i = 0; i < Cue.VCAs.Length; i++)

                {

                    if (Cue.VCAs[i].NormalizeAgainstSum > 0f)

                    {

                        Cue.VCAs[i].RegisterASC(this);

                        _chainOfVolume.Add(Cue.VCAs[i].Normalizer);

                    }

                    else if (Cue.VCAs[i].VoiceLimit > 0 || Cue.VCAs[i].Cooldown > 0f)

                        Cue.VCAs[i].RegisterASC(this);

                }

            }

        }

        else ResetController();



        return playSuccess;

    }



    /// <summary>
    /// Gets or steals a pooled source and starts it now. It returns false when no source could be
    /// had, and the voice then runs virtually from DSP time.
    /// </summary>
    private bool PlayAudioSource()

    {

        bool success = SetupAudioSource();



        if (success) _audioSource.Play();



        return success;

    }



    /// <summary>
    /// Same as PlayAudioSource, but the source waits for _scheduledStartDSPTime on the audio clock.
    /// </summary>
    private bool PlayAudioSourceScheduled()

    {

        bool success = SetupAudioSource();



        if (success) _audioSource.PlayScheduled(_scheduledStartDSPTime);



        return success;

    }



    /// <summary>
    /// Handlers run before State becomes Playing. Clearing the scheduled start makes
    /// IsScheduledToPlay false and makes a later stale alarm do nothing.
    /// </summary>
    private void SetPlaying(SoundCue cue)

    {

        OnPlay();



        State = AudioState.Playing;

        _playedDSPTime = AudioClock.DSPTime;

        _scheduledStartDSPTime = 0d;



        AudioManager.Instance.AudioReferenceManager.RegisterVoice(cue, this);

    }



    /// <summary>
    /// Handlers run while the cue and owner are still set. ResetController then clears the state,
    /// the AudioSource is scrubbed and returned, and the controller goes back to the pool.
    /// </summary>
    public void Stop()

    {

        if (!_initialized)

        {

            Debug.LogError("AudioSourceController " + gameObject.name + " can't stop because it's not initialized yet!", this);

            return;

        }



        if (State == AudioState.Stopped)

        {

            Debug.LogWarning("AudioSourceController " + gameObject.name + " can't stop because it's already stopped", this);

            return;

        }



        AudioManager.Instance.AudioReferenceManager.DeregisterVoice(_currentCue, this);

        State = AudioState.Stopped;

        OnStop();



        ResetController();



        ResetAudioSource();

        AudioManager.Instance.AudioPool.FreeController(this);

    }



    /// <summary>
    /// Handlers always fire, even when the voice then stops at once. A non-negative override
    /// replaces the cue's fade-out time. A Standby voice, or a fade time of 0 or less, stops
    /// immediately.
    /// </summary>
    public void FadeOut(float fadeOutOverride = -1f)

    {

        OnFadeOut();



        if (fadeOutOverride >= 0f)

            _targetFadeOutTime = fadeOutOverride;



        if (State == AudioState.Playing && _targetFadeOutTime > 0f)

        {

            // The timer starts at the current fade volume times the fade time. Example: fade
            // volume 0.5 and a 2 s fade-out give a timer of 1, so the volume continues from 0.5
            // instead of jumping to 1. A non-looping clip caps the timer by the seconds left in
            // the clip.
            if (_loop) _fadeTimer = (float)_fadeVol * _targetFadeOutTime;

            else _fadeTimer = (float)_fadeVol * Mathf.Min(_targetFadeOutTime, _clip.length - _playHead);

        }

        else Stop();

    }



    /// <summary>
    /// Moves a playing or scheduled voice into Standby. With freeAudioSource false, the stopped
    /// AudioSource and its filter mixer stay attached; with true, the source returns to the pool.
    /// </summary>
    public void Pause(bool freeAudioSource = true)

    {

        if (State == AudioState.Stopped)

        {

            Debug.LogWarning("AudioSourceController " + gameObject.name + " can't pause because it's stopped.", this);

            return;

        }



        bool invokeOnPause = false;



        if (State == AudioState.Playing)

        {

            AudioManager.Instance.AudioReferenceManager.DeregisterVoice(_currentCue, this);

            State = AudioState.Standby;

            // Stored so the virtual play head, and a later Play, resume from this position.
            _playHeadOffset = _playHead;



            invokeOnPause = true;

        }



        // A start that hasn't been reached becomes a negative remaining delay. Example: start at
        // DSP 105, paused at 103, stores -2, and Play() then schedules the start 2 s after its own
        // call.
        if (_scheduledStartDSPTime > 0d && AudioClock.DSPTime < _scheduledStartDSPTime)

        {

            _scheduledStartDSPTime = AudioClock.DSPTime - _scheduledStartDSPTime;

            invokeOnPause = true;

        }



        if (invokeOnPause) OnPause();



        if (freeAudioSource)

            ResetAudioSource();

        else if (_audioSource)

            ResetAudioSource(false);

    }



    /// <summary>
    /// Resumes a Standby voice, honouring any delay that Pause saved.
    /// </summary>
    public bool Play()

    {

        if (State != AudioState.Standby)

        {

            Debug.LogWarning("AudioSourceController " + gameObject.name + " can't play because its State is not Standby.", this);

            return false;

        }



        double targetDelay = 0d;



        if (_scheduledStartDSPTime < 0d)

            targetDelay = -_scheduledStartDSPTime;



        bool success = PlayInternal(targetDelay);

        if (_audioSource) _playHeadOffset = 0f;



        return success;

    }



    /// <summary>
    /// A delay above 0 leaves the voice in Standby until an alarm fires; otherwise it is Playing at
    /// once. A voice that is already hibernating gets no source here. An inaudible voice that is
    /// allowed to hibernate hibernates instead of taking a source. Every path after the cue check
    /// returns true.
    /// </summary>
    private bool PlayInternal(double delay)

    {

        if (!_currentCue)

        {

            Debug.LogError("AudioSourceController " + gameObject.name + " can't play internally because currentCue is null", this);

            return false;

        }



        if (delay > 0d)

        {

            _scheduledStartDSPTime = AudioClock.DSPTime + delay;



            if (!IsHibernating)

            {

                if ((float)_attenuationVol == 0f && !_currentCue.DontHibernate)

                    Hibernate();

                else

                    PlayAudioSourceScheduled();

            }



            State = AudioState.Standby;

            // At the start time the alarm calls OnScheduledStartTimeReached during a late update,
            // and that moves the voice to Playing.
            AudioClock.AddAlarm(AudioUpdateType.LateUpdate, _scheduledStartDSPTime, OnScheduledStartTimeReached);

        }

        else

        {

            if (!IsHibernating)

            {

                if ((float)_attenuationVol == 0f && !_currentCue.DontHibernate)

                    Hibernate();

                else

                    PlayAudioSource();

            }



            SetPlaying(_currentCue);

        }



        return true;

    }



    /// <summary>
    /// Copies the cue's settings into fields and builds the volume chain. It fails only when the
    /// cue, its clip (unless overridden) or its bus is missing.
    /// </summary>
    private bool SetupController(float fadeInOverride = -1f, AudioClip clipOverride = null, params IAudioVolume[] volumes)

    {

        if (!_currentCue || (!_currentCue.Clip && !clipOverride) || !_currentCue.Bus)

        {

            Object o = this;

            if (_currentCue) o = _currentCue;

            Debug.LogError("AudioSourceController " + gameObject.name + " can't set up because currentCue is null, or its clip or bus is null!", o);

            return false;

        }



        _clip = clipOverride ? clipOverride : _currentCue.Clip;

        _bus = _currentCue.Bus;

        _loop = _currentCue.Loop;



        Priority = _currentCue.Priority;



        // The chain members multiply, so their order doesn't matter. Caller volumes and VCA
        // volumes are appended after the cue, fade, attenuation, settings and bus volumes.
        _chainOfVolume.Add(_currentCue.Volume);

        _chainOfVolume.Add(_fadeVol);

        _chainOfVolume.Add(_attenuationVol);

        // May be null when no settings volume exists for the group. AudioSettingsVol then reads as
        // 1, and the chain leaves it out.
        _audioSettingsVol = AudioManager.GetAudioSettingsVolume(Bus.AudioSettingsGroup);

        if (_audioSettingsVol != null) _chainOfVolume.Add(_audioSettingsVol);

        _chainOfVolume.Add(_bus.BusVolume);



        for (int i = 0; i < volumes.Length; i++)

        {

            _chainOfVolume.Add(volumes[i]);

        }



        if (Cue.VCAs != null)

            for (int i = 0; i < Cue.VCAs.Length; i++)

            {

                _chainOfVolume.Add(Cue.VCAs[i].Volume);

            }



        float fadeIn = fadeInOverride >= 0f ? fadeInOverride : _currentCue.FadeIn;



        _targetFadeInTime = fadeIn;

        _targetFadeOutTime = _currentCue.FadeOut;



        // A fade-in starts silent with a negative timer. Example: a FadeIn of 2 s gives a timer of
        // -2 and a fade volume of 0.
        if (_targetFadeInTime > 0f)

        {

            _fadeVol.Value = 0f;

            _fadeTimer = -_targetFadeInTime;

        }



        // Picks a random start anywhere in the clip. Otherwise the offset stays at the 0 set by
        // ResetController.
        if (_currentCue.RandomTime)

            _playHeadOffset = (float)AudioUtil.RNG.NextDouble() * _clip.length;



        _playHead = _playHeadOffset;



        if (_followTransform)

            transform.position = _followTransform.position;



        // Set directly, without a lerp, so the first frame doesn't ease in from the reset value of
        // 1.
        _attenuationVol.Value = AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Volume, _currentCue.Attenuation.GetValue(this).Value);



        // Occlusion adds a component to this object. Its optional high-shelf filter joins the
        // filter list, so the mixer processes it and PerformOcclusion drives its gain.
        if (_currentCue.OcclusionConfig)

        {

            if (_currentCue.OcclusionConfig.BasicOcclusion)

                _occlusion = gameObject.AddComponent<AudioOcclusionBasic>();

            else _occlusion = gameObject.AddComponent<AudioOcclusion>();



            _occlusion.Initialize(_currentCue.OcclusionConfig);



            if (_currentCue.OcclusionConfig.UseHighShelfFilter)

            {

                _occlusion.Filter = gameObject.AddComponent<BiquadFilters>();

                _occlusion.Filter.Type = BiquadFilters.FilterType.HighShelf;

                _occlusion.Filter.Q = _currentCue.OcclusionConfig.FilterQ;

                _occlusion.Filter.Frequency = _currentCue.OcclusionConfig.FilterFrequency;



                _filters.Add(_occlusion.Filter);

            }

        }



        if (_currentCue.VolumeRTPC != null)

        {

            // Only a volume RTPC that can change something joins the chain. A None term, or a
            // constant of exactly 1, is left out.
            if (_currentCue.VolumeRTPC.Type != AudioRTPCTerm.TermType.None

                && (_currentCue.VolumeRTPC.Type != AudioRTPCTerm.TermType.Constant

                || ((AudioRTPCConstant)_currentCue.VolumeRTPC.Value).ConstantValue != 1f)) // Validation

                _chainOfVolume.Add(_rtpcVol);

        }



        RTPC = RTPC && _currentCue.HasRTPC; // The caller's flag, set in Play, can only turn it off.

        // Evaluated once now, so the first _finalVolume already includes the RTPC values.
        PerformRTPC(RTPC, Time.deltaTime);

        _doppler = _currentCue.Doppler;



        _finalVolume = CalculateVolume();



        // From here on, the manager runs AudioLateUpdate for this controller.
        AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);



        return true;

    }



    /// <summary>
    /// Returns the fields to idle values and destroys components this controller added: the filter
    /// mixer, filter components and occlusion. -1 marks unset play head and fade times. With
    /// stopUpdating false, as Initialize passes, update registration is left alone.
    /// </summary>
    private void ResetController(bool stopUpdating = true)

    {

        State = AudioState.Stopped;



        Priority = 128;



        _playHead = -1f;

        _playHeadOffset = 0f;

        _lastPlayHead = -1f;

        _targetFadeInTime = -1f;

        _targetFadeOutTime = -1f;

        _fadeTimer = 0f;

        _fadeVol.Value = 1f;

        _attenuationVol.Value = 1f;

        _audioSettingsVol = null;

        _chainOfVolume.Clear();

        _finalVolume = 1f;

        _currentCue = null;

        _owner = null;

        _followTransform = null;

        // Puts the pooled controller at its parent's origin, or at the world origin when it has no
        // parent.
        transform.localPosition = Vector3.zero;



        _clip = null;

        _bus = null;

        _loop = false;

        _pitch = 1f;

        _pan = 0f;

        _spatialBlend = 0f;

        _spread = 0f;

        _doppler = 0f;



        _rtpcVol.Value = 1f;



        XProvider = null;

        RTPC = true;



        _scheduledStartDSPTime = 0d;

        _scheduledEndDSPTime = 0d;

        _playedDSPTime = 0d;



        ScriptableVolume = -2f;

        ScriptablePitch = -2f;

        ScriptablePan = -2f;

        ScriptableSpatialBlend = -2f;

        ScriptableSpread = -2f;



        _getXFunc = null;

        _onStop = null;

        _onFadeOut = null;

        _onPause = null;

        _onPlay = null;



        if (_filterMixer)

        {

            Destroy(_filterMixer);

            _filterMixer = null;

        }



        if (_filters.Count > 0)

        {

            for (int i = 0; i < _filters.Count; i++)

            {

                // Only filters that are components are destroyed. Other IAudioFilter objects are
                // just dropped from the list.
                if (_filters[i] is AudioFilterBase)

                    Destroy((AudioFilterBase)_filters[i]);

            }



            _filters.Clear();

        }



        if (_occlusion)

        {

            Destroy(_occlusion);

            _occlusion = null;

        }



        if (stopUpdating)

        {

            AudioManager.DeregisterBehaviour(AudioUpdateType.LateUpdate, this);

            AudioManager.DeregisterBehaviour(AudioUpdateType.SlowUpdate, this);

        }

    }



    /// <summary>
    /// Tries a free pooled source first and steals one if none is free. It fills the source from
    /// the controller's current values, including the play head, so a woken voice resumes in place.
    /// </summary>
    private bool SetupAudioSource()

    {

        if (!_audioSource)

            _audioSource = AudioManager.Instance.AudioPool.GetAudioSource(this);



        if (!_audioSource)

            _audioSource = AudioManager.Instance.AudioPool.StealSource(this);



        if (_audioSource)

        {

            _audioSource.transform.position = transform.position;

            _audioSource.enabled = true;



            // Clip usage is counted only when the source was empty. This pairs with the single
            // RemoveClipPlaying in ResetAudioSource, so re-setting up a kept source doesn't count
            // twice.
            if (!_audioSource.clip)

                AudioManager.Instance.AudioReferenceManager.AddClipPlaying(_clip);

            _audioSource.clip = _clip;



            _audioSource.outputAudioMixerGroup = _bus.MixerGroup;

            _audioSource.volume = _finalVolume;

            _audioSource.loop = _loop;

            _audioSource.priority = Priority;

            _audioSource.pitch = _pitch;

            _audioSource.panStereo = _pan;

            _audioSource.spatialBlend = _spatialBlend;

            _audioSource.spread = _spread;

            _audioSource.dopplerLevel = _doppler;



            _audioSource.time = _playHead;



            if (!_filterMixer && _filters.Count > 0)

            {

                _filterMixer = _audioSource.gameObject.AddComponent<AudioFilterMixer>();

                _filterMixer.Filters = _filters;

                _filterMixer.SynthesizerMode = _filterSynthesizerMode;

            }



            return true;

        }

        else return false;

    }



    /// <summary>
    /// Stops the AudioSource and sets it back to defaults. With freeAudioSource true it also
    /// removes the filter mixer and returns the source to the pool; with false the controller keeps
    /// both.
    /// </summary>
    public void ResetAudioSource(bool freeAudioSource = true)

    {

        if (!_initialized)

        {

            Debug.LogError("AudioSourceController " + gameObject.name + " can't reset source because it's not initialized yet!", this);

        }

        else if (_audioSource)

        {

            if (_audioSource.clip)

                AudioManager.Instance.AudioReferenceManager.RemoveClipPlaying(_audioSource.clip);



            _audioSource.Stop();

            _audioSource.clip = null;

            _audioSource.outputAudioMixerGroup = null;

            _audioSource.mute = false;

            _audioSource.playOnAwake = false;

            _audioSource.loop = false;

            _audioSource.priority = 128;

            _audioSource.volume = 1f;

            _audioSource.pitch = 1f;

            _audioSource.spatialBlend = 0f;

            _audioSource.spread = 0f;

            _audioSource.panStereo = 0f;

            _audioSource.dopplerLevel = 0f;

            _audioSource.enabled = false;

            _audioSource.transform.localPosition = Vector3.zero;



            if (freeAudioSource)

            {

                if (_filterMixer)

                {

                    Destroy(_filterMixer);

                    _filterMixer = null;

                }



                AudioManager.Instance.AudioPool.FreeAudioSource(_audioSource, this);

                _audioSource = null;

            }

        }

    }



    /// <summary>
    /// Releases the AudioSource and swaps late updates for slow updates. State and play head are
    /// kept, so DoUpdate keeps advancing the play head from DSP time.
    /// </summary>
    public void Hibernate()

    {

        AudioManager.Log("Hibernating!", _currentCue, _owner, true, new Color(1f, 1f, 0.8f));



        if (_audioSource)

            ResetAudioSource();



        AudioManager.DeregisterBehaviour(AudioUpdateType.LateUpdate, this);

        AudioManager.RegisterBehaviour(AudioUpdateType.SlowUpdate, this);

    }



    /// <summary>
    /// Only a Playing voice gets a source back here. A Standby voice waits for Play or its
    /// scheduled start.
    /// </summary>
    public void WakeUp()

    {

        AudioManager.Log("Waking up!", _currentCue, _owner, true, new Color(0.8f, 1f, 1f));



        if (State == AudioState.Playing && !_audioSource)

            PlayAudioSource();



        AudioManager.DeregisterBehaviour(AudioUpdateType.SlowUpdate, this);

        AudioManager.RegisterBehaviour(AudioUpdateType.LateUpdate, this);

    }



    /// <summary>
    /// Multiplies every chain entry and clamps the product to 0..1. Example: cue 0.8, fade 0.5 and
    /// bus 1 give 0.4, while a product of 1.5 is clamped to 1.
    /// </summary>
    private float CalculateVolume()

    {

        float result = 1f;



        foreach (IAudioVolume av in _chainOfVolume)

        {

            result *= av.Value;

        }



        return Mathf.Clamp01(result);

    }



    /// <summary>
    /// Adds a multiplier during playback. A missing owner stands for AudioManager.Instance, and the
    /// owner must equal the one given to Play.
    /// </summary>
    public void AddVolume(AudioVolume vol, Object owner)

    {

        if (!owner) owner = AudioManager.Instance;



        if (owner == _owner)

            _chainOfVolume.Add(vol);

        else

            Debug.LogError("AudioSourceController " + gameObject.name + " can't add volume because the owner doesn't match!", this);

    }



    public void RemoveVolume(AudioVolume vol, Object owner)

    {

        if (!owner) owner = AudioManager.Instance;



        if (owner == _owner)

            _chainOfVolume.Remove(vol);

        else

            Debug.LogError("AudioSourceController " + gameObject.name + " can't remove volume because the owner doesn't match!", this);

    }



    /// <summary>
    /// Fade-in: the timer rises from -FadeIn to 0 and the volume is 1 + timer / FadeIn (FadeIn 2 s
    /// with timer -1.5 gives 0.25). Fade-out: the timer falls to 0 and the volume is timer /
    /// FadeOut (FadeOut 2 s with timer 1.5 gives 0.75). Passing 0 snaps the volume to 1 or 0 and
    /// ends the fade.
    /// </summary>
    private void PerformFade(float dt)

    {

        if (_fadeTimer == 0f) return;



        bool isFadeIn = _fadeTimer < 0f;



        if (isFadeIn) _fadeTimer += dt;

        else _fadeTimer -= dt;



        if (isFadeIn && _fadeTimer > 0f)

        {

            _fadeTimer = 0f;

            _fadeVol.Value = 1f;

        }

        else if (!isFadeIn && _fadeTimer < 0f)

        {

            _fadeTimer = 0f;

            _fadeVol.Value = 0f;

        }

        else

        {

            if (isFadeIn)

                _fadeVol.Value = 1f + _fadeTimer / _targetFadeInTime;

            else _fadeVol.Value = _fadeTimer / _targetFadeOutTime;

        }

    }



    /// <summary>
    /// For each axis, takes the RTPC value or the cue's static value. It eases toward that target
    /// by lerp times deltaTime, or jumps when the lerp is 0. With RTPC off, every axis snaps to the
    /// cue values and the RTPC volume goes back to 1.
    /// </summary>
    private void PerformRTPC(bool perform, float deltaTime)

    {

        if (perform)

        {

            float rtpcValue;



            rtpcValue = GetRTPCValue(AudioRTPC.YAxisType.Volume, out float volValue) ? volValue : 1f;



            _rtpcVol.Value = _currentCue.VolumeRTPCLerp > 0f ? Mathf.Lerp(_rtpcVol.Value, rtpcValue,

                    _currentCue.VolumeRTPCLerp * deltaTime) : rtpcValue;



            rtpcValue = GetRTPCValue(AudioRTPC.YAxisType.Pitch, out float pitchValue) ? pitchValue : _currentCue.Pitch;

            _pitch = _currentCue.PitchRTPCLerp > 0f ? Mathf.Lerp(_pitch, rtpcValue,

                    _currentCue.PitchRTPCLerp * deltaTime) : rtpcValue;



            rtpcValue = GetRTPCValue(AudioRTPC.YAxisType.Panning, out float panValue) ? panValue : _currentCue.Pan;

            _pan = _currentCue.PanRTPCLerp > 0f ? Mathf.Lerp(_pan, rtpcValue,

                _currentCue.PanRTPCLerp * deltaTime) : rtpcValue;



            rtpcValue = GetRTPCValue(AudioRTPC.YAxisType.SpatialBlend, out float sbValue) ? sbValue : _currentCue.SpatialBlend;

            _spatialBlend = _currentCue.SpatialBlendRTPCLerp > 0f ? Mathf.Lerp(_spatialBlend, rtpcValue,

                    _currentCue.SpatialBlendRTPCLerp * deltaTime) : rtpcValue;



            rtpcValue = GetRTPCValue(AudioRTPC.YAxisType.Spread, out float spreadValue) ? spreadValue : _currentCue.Spread;

            _spread = _currentCue.SpreadRTPCLerp > 0f ? Mathf.Lerp(_spread, rtpcValue,

                    _currentCue.SpreadRTPCLerp * deltaTime) : rtpcValue;

        }

        else

        {

            _rtpcVol.Value = 1f;

            _pitch = _currentCue.Pitch;

            _pan = _currentCue.Pan;

            _spatialBlend = _currentCue.SpatialBlend;

            _spread = _currentCue.Spread;

        }

    }



    /// <summary>
    /// Returns true only when the cue has a term for that axis and the term's result has the same
    /// axis type; the value is then clamped. Otherwise value holds the axis default, and
    /// PerformRTPC uses the cue's own setting (1 for volume).
    /// </summary>
    private bool GetRTPCValue(AudioRTPC.YAxisType type, out float value)

    {

        value = AudioRTPC.GetYDefaultValue(type);



        switch (type)

        {

            case AudioRTPC.YAxisType.Volume:

                if (_currentCue.VolumeRTPC.Type != AudioRTPCTerm.TermType.None)

                {

                    AudioRTPCY y = _currentCue.VolumeRTPC.GetValue(this);

                    if (y.Type == AudioRTPC.YAxisType.Volume)

                    {

                        value = AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Volume, y.Value);

                        return true;

                    }

                }

                break;

            case AudioRTPC.YAxisType.Pitch:

                if (_currentCue.PitchRTPC.Type != AudioRTPCTerm.TermType.None)

                {

                    AudioRTPCY y = _currentCue.PitchRTPC.GetValue(this);

                    if (y.Type == AudioRTPC.YAxisType.Pitch)

                    {

                        value = AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Pitch, y.Value);

                        return true;

                    }

                }

                break;

            case AudioRTPC.YAxisType.Panning:

                if (_currentCue.PanRTPC.Type != AudioRTPCTerm.TermType.None)

                {

                    AudioRTPCY y = _currentCue.PanRTPC.GetValue(this);

                    if (y.Type == AudioRTPC.YAxisType.Panning)

                    {

                        value = AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Panning, y.Value);

                        return true;

                    }

                }

                break;

            case AudioRTPC.YAxisType.SpatialBlend:

                if (_currentCue.SpatialBlendRTPC.Type != AudioRTPCTerm.TermType.None)

                {

                    AudioRTPCY y = _currentCue.SpatialBlendRTPC.GetValue(this);

                    if (y.Type == AudioRTPC.YAxisType.SpatialBlend)

                    {

                        value = AudioRTPC.ClampYValue(AudioRTPC.YAxisType.SpatialBlend, y.Value);

                        return true;

                    }

                }

                break;

            case AudioRTPC.YAxisType.Spread:

                if (_currentCue.SpreadRTPC.Type != AudioRTPCTerm.TermType.None)

                {

                    AudioRTPCY y = _currentCue.SpreadRTPC.GetValue(this);

                    if (y.Type == AudioRTPC.YAxisType.Spread)

                    {

                        value = AudioRTPC.ClampYValue(AudioRTPC.YAxisType.Spread, y.Value);

                        return true;

                    }

                }

                break;

            default:

                return false;

        }



        return false;

    }



    /// <summary>
    /// The filter gain scales with the occlusion level. Example: level 0.5 with a FilterMinGain of
    /// -12 gives -6.
    /// </summary>
    private void PerformOcclusion()

    {

        _occlusion.UpdateOcclusion();

        if (_occlusion.Filter)

            _occlusion.Filter.Gain = _occlusion.OccLvl * _currentCue.OcclusionConfig.FilterMinGain;

    }



    /// <summary>
    /// One-shot: handlers are cleared after firing.
    /// </summary>
    private void OnStop()

    {

        _onStop?.Invoke(this);

        _onStop = null;

    }



    public void AddEventOnStop(System.Action<AudioSourceController> action)

    {

        _onStop += action;

    }



    public void RemoveEventOnStop(System.Action<AudioSourceController> action)

    {

        _onStop -= action;

    }



    private void OnFadeOut()

    {

        _onFadeOut?.Invoke(this);

        _onFadeOut = null;

    }



    public void AddEventOnFadeOut(System.Action<AudioSourceController> action)

    {

        _onFadeOut += action;

    }



    public void RemoveEventOnFadeOut(System.Action<AudioSourceController> action)

    {

        _onFadeOut -= action;

    }



    /// <summary>
    /// Unlike the stop and fade-out handlers, pause handlers stay registered after firing.
    /// </summary>
    private void OnPause()

    {

        _onPause?.Invoke(this);

    }



    public void AddEventOnPause(System.Action<AudioSourceController> action)

    {

        _onPause += action;

    }



    public void RemoveEventOnPause(System.Action<AudioSourceController> action)

    {

        _onPause -= action;

    }



    private void OnPlay()

    {

        _onPlay?.Invoke(this);

    }



    public void AddEventOnPlay(System.Action<AudioSourceController> action)

    {

        _onPlay += action;

    }



    public void RemoveEventOnPlay(System.Action<AudioSourceController> action)

    {

        _onPlay -= action;

    }



    /// <summary>
    /// Answers RTPC X queries for this voice. Each axis tries XProvider first, then _getXFunc, then
    /// a built-in measurement. A missing camera, player transform or occlusion makes it return
    /// false with x = 0. Axes not listed go to the manager's default provider.
    /// </summary>
    public bool GetX(AudioRTPC.XAxisType xType, out float x)

    {

        x = 0;

        bool success = false;



        switch (xType)

        {

            // Always succeeds, because the listener-distance fallback needs nothing configured.
            case AudioRTPC.XAxisType.ListenerDistance:

                if (XProvider != null && XProvider.GetX(xType, out x))

                    success = true;

                else if (_getXFunc != null && _getXFunc(xType, out x))

                    success = true;

                else x = Vector3.Distance(transform.position, AudioManager.ListenerPosition);

                success = true;

                break;

            case AudioRTPC.XAxisType.ScreenDistanceX:

                if (XProvider != null && XProvider.GetX(xType, out x))

                    success = true;

                else if (_getXFunc != null && _getXFunc(xType, out x))

                    success = true;

                else

                {

                    Camera c = AudioManager.Instance.ActiveCamera;

                    if (c)

                    {

                        Vector3 viewPos = c.WorldToViewportPoint(transform.position);

                        x = viewPos.x;



                        // Off screen, the offset from the point where the camera's centre ray
                        // meets the floor becomes an unsigned angle from world right around the up
                        // axis. That angle is clamped to 45..135 degrees and mapped to 1..0.
                        // Example: 90 degrees gives 0.5, and 30 degrees clamps to 45 and gives 1.
                        if (x > 1f || x < 0f)

                        {

                            Vector3 posOffset = (transform.position - AudioManager.Instance.CameraCenterRayFloorIntersect);

                            float angle = Mathf.Clamp(Mathf.Abs(Vector3.SignedAngle(Vector3.right,

                                posOffset,

                                Vector3.up)),

                                45f, 135f);

                            x = 1f - (angle - 45f) / 90f;

                        }

                    }

                    else

                    {

                        // No error is logged while frameCount is still 0 or 1.
                        if (Time.frameCount > 1) Debug.LogError("AudioSourceController " + gameObject.name + " is trying to get ScreenDistanceX but no ActiveCamera is set in AudioManager.", this);

                        x = 0f;

                        success = false;

                        break;

                    }

                }



                success = true;

                break;

            case AudioRTPC.XAxisType.ScreenDistanceY:

                if (XProvider != null && XProvider.GetX(xType, out x))

                    success = true;

                else if (_getXFunc != null && _getXFunc(xType, out x))

                    success = true;

                else

                {

                    Camera c = AudioManager.Instance.ActiveCamera;

                    if (c)

                    {

                        Vector3 viewPos = c.WorldToViewportPoint(transform.position);

                        x = viewPos.y;



                        if (x > 1f || x < 0f)

                        {

                            // If vertically off the screen

                            Vector3 posOffset = (transform.position - AudioManager.Instance.CameraCenterRayFloorIntersect); // Position of me relative to the intersecting point between camera ray and the ground

                            float angle = Mathf.Clamp(Mathf.Abs(Vector3.SignedAngle(Vector3.forward, // Angle of 'posOffset' offsetting from 'Vector3.forward'

                                posOffset,

                                Vector3.up)),

                                45f, 135f); // An angle between 45 degree and 135 degree

                            x = 1f - (angle - 45f) / 90f; // Map the clamped angle to a value between 0 and 1

                        }

                    }

                    else

                    {

                        if (Time.frameCount > 1) Debug.LogError("AudioSourceController " + gameObject.name + " is trying to get ScreenDistanceY but no ActiveCamera is set in AudioManager.", this);

                        x = 0f;

                        success = false;

                        break;

                    }

                }



                success = true;

                break;

            case AudioRTPC.XAxisType.CameraDistance:

                if (XProvider != null && XProvider.GetX(xType, out x))

                    success = true;

                else if (_getXFunc != null && _getXFunc(xType, out x))

                    success = true;

                else

                {

                    Camera c = AudioManager.Instance.ActiveCamera;

                    if (c) x = Vector3.Distance(transform.position, c.transform.position);

                    else

                    {

                        if (Time.frameCount > 1) Debug.LogError("AudioSourceController " + gameObject.name + " is trying to get CameraDistance but no ActiveCamera is set in AudioManager.", this);

                        x = 0f;

                        success = false;

                        break;

                    }

                }

                success = true;

                break;

            case AudioRTPC.XAxisType.PlayerDistance:

                if (XProvider != null && XProvider.GetX(xType, out x))

                    success = true;

                else if (_getXFunc != null && _getXFunc(xType, out x))

                    success = true;

                else

                {

                    if (AudioManager.Instance.PlayerTransform)

                        x = Vector3.Distance(transform.position, AudioManager.Instance.PlayerTransform.position);

                    else

                    {

                        if (Time.frameCount > 1) Debug.LogError("AudioSourceController " + gameObject.name + " is trying to get PlayerDistance but no PlayerTransform is set in AudioManager.", this);

                        x = 0f;

                        success = false;

                        break;

                    }

                }

                success = true;

                break;

            case AudioRTPC.XAxisType.OcclusionLevel:

                if (XProvider != null && XProvider.GetX(xType, out x))

                    success = true;

                else if (_getXFunc != null && _getXFunc(xType, out x))

                    success = true;

                else

                {

                    if (_occlusion) x = _occlusion.OccLvl;

                    else

                    {

                        if (Time.frameCount > 1) Debug.LogError("AudioSourceController " + gameObject.name + " is trying to get OcclusionLevel but no AudioOcclusion is assigned.", this);

                        x = 0f;

                        success = false;

                        break;

                    }

                }

                success = true;

                break;

            default: // When xType is not listed above, try to get the value from other providers in the same way above.

                if (XProvider != null && XProvider.GetX(xType, out x))

                    success = true;

                else if (_getXFunc != null && _getXFunc(xType, out x))

                    success = true;

                else success = AudioManager.Instance.DefaultRTPCXProvider.GetX(xType, out x);

                break;

        }



        return success;

    }



    /// <summary>
    /// Ignores stale alarms. A start rescheduled later than this alarm, a pause (negative start) or
    /// a voice that already left Standby all make it do nothing.
    /// </summary>
    private void OnScheduledStartTimeReached(double currentTime)

    {

        if (_scheduledStartDSPTime > 0d

            && AudioClock.DSPTime >= _scheduledStartDSPTime

            && State == AudioState.Standby)

            SetPlaying(_currentCue);

    }



    /// <summary>
    /// Reschedules a Standby voice whose play head isn't moving, to a time not in the past. The end
    /// moves by the same amount when asked. Example: start 10, new start 12 and end 20 give an end
    /// of 22. A new alarm is added, and OnScheduledStartTimeReached ignores the old one.
    /// </summary>
    public bool SetScheduledStartTime(double dspTime, bool moveEnd = true, bool skipFadeOut = true)

    {

        if (State != AudioState.Standby || PlayHeadMoving || dspTime < AudioClock.DSPTime) return false;



        double diff = _scheduledStartDSPTime > 0d ? dspTime - _scheduledStartDSPTime : 0d;



        _scheduledStartDSPTime = dspTime;

        if (_audioSource) _audioSource.SetScheduledStartTime(_scheduledStartDSPTime);

        AudioClock.AddAlarm(AudioUpdateType.LateUpdate, _scheduledStartDSPTime, OnScheduledStartTimeReached);



        if (moveEnd && _scheduledEndDSPTime > 0d)

            SetScheduledEndTime(_scheduledEndDSPTime + diff, skipFadeOut);



        return true;

    }



    /// <summary>
    /// The end must come after the start. With skipFadeOut the AudioSource itself is told to end at
    /// that time; otherwise only DoUpdate reacts, starting the fade-out once DSP time reaches it.
    /// </summary>
    public bool SetScheduledEndTime(double dspTime, bool skipFadeOut = true)

    {

        if (State == AudioState.Stopped || dspTime <= _scheduledStartDSPTime) return false;



        _scheduledEndDSPTime = dspTime;

        if (_audioSource && skipFadeOut) _audioSource.SetScheduledEndTime(_scheduledEndDSPTime);



        return true;

    }



    /// <summary>
    /// Picks the offset so that elapsed DSP time plus the offset lands on targetTime within one
    /// clip length. Example: elapsed 1 s, target 5 s and a 10 s clip give an offset of 4 and a
    /// source time of (1 + 4) % 10 = 5.
    /// </summary>
    public void SeekTo(float targetTime)

    {

        _playHeadOffset = AudioUtil.Modulo(

            targetTime - (float)(AudioClock.DSPTime - _playedDSPTime), _clip.length);



        if (_audioSource)

            _audioSource.time = ((float)(AudioClock.DSPTime - _playedDSPTime) + _playHeadOffset) % _clip.length;

    }



    /// <summary>
    /// Creates the filter as a component on this controller's object. It inserts the filter at
    /// index, or appends it when index is -1; List.Insert throws for an index above the count. An
    /// unlisted type returns null and adds nothing. A held AudioSource gets a mixer if it has none.
    /// </summary>
    public AudioFilterBase AddFilter(AudioFilterType type, int index = -1)

    {

        AudioFilterBase filter = null;



        switch (type)

        {

            case AudioFilterType.AllpassFilter:

                var apFilter = gameObject.AddComponent<BiquadFilters>();

                apFilter.Type = BiquadFilters.FilterType.Allpass;

                filter = apFilter;

                break;

            case AudioFilterType.LowPassFilter:

                var lpFilter = gameObject.AddComponent<BiquadFilters>();

                lpFilter.Type = BiquadFilters.FilterType.LowPass;

                filter = lpFilter;

                break;

            case AudioFilterType.HighPassFilter:

                var hpFilter = gameObject.AddComponent<BiquadFilters>();

                hpFilter.Type = BiquadFilters.FilterType.HighPass;

                filter = hpFilter;

                break;

            case AudioFilterType.NotchFilter:

                var notchFilter = gameObject.AddComponent<BiquadFilters>();

                notchFilter.Type = BiquadFilters.FilterType.Notch;

                filter = notchFilter;

                break;

            case AudioFilterType.LowShelfFilter:

                var lsFilter = gameObject.AddComponent<BiquadFilters>();

                lsFilter.Type = BiquadFilters.FilterType.LowShelf;

                filter = lsFilter;

                break;

            case AudioFilterType.HighShelfFilter:

                var hsFilter = gameObject.AddComponent<BiquadFilters>();

                hsFilter.Type = BiquadFilters.FilterType.HighShelf;

                filter = hsFilter;

                break;

            case AudioFilterType.PeakingEQFilter:

                var eqFilter = gameObject.AddComponent<BiquadFilters>();

                eqFilter.Type = BiquadFilters.FilterType.PeakingEQ;

                filter = eqFilter;

                break;

            case AudioFilterType.TapeDelay:

                var tdFilter = gameObject.AddComponent<TapeDelay>();

                filter = tdFilter;

                break;

            case AudioFilterType.TaltaNexer:

                var crushFilter = gameObject.AddComponent<TaltaNexer>();

                filter = crushFilter;

                break;

        }



        if (filter)

        {

            if (index > -1)

                _filters.Insert(index, filter);

            else _filters.Add(filter);

        }



        if (!_filterMixer && _audioSource)

        {

            if (!_audioSource.gameObject.TryGetComponent(out _filterMixer)) _filterMixer = _audioSource.gameObject.AddComponent<AudioFilterMixer>();



            _filterMixer.Filters = _filters;

            _filterMixer.SynthesizerMode = _filterSynthesizerMode;

        }



        return filter;

    }



    /// <summary>
    /// Adopts an existing filter. Null, or a filter already listed, is ignored, but the mixer check
    /// still runs.
    /// </summary>
    public void AddFilter(IAudioFilter filter, int index = -1)

    {

        if (filter != null && !_filters.Contains(filter))

        {

            if (index > -1)

                _filters.Insert(index, filter);

            else _filters.Add(filter);

        }



        if (!_filterMixer && _audioSource)

        {

            if (!_audioSource.gameObject.TryGetComponent(out _filterMixer)) _filterMixer = _audioSource.gameObject.AddComponent<AudioFilterMixer>();



            _filterMixer.Filters = _filters;

            _filterMixer.SynthesizerMode = _filterSynthesizerMode;

        }

    }



    /// <summary>
    /// Destroys the filter if it is a component, and removes the mixer once the list is empty.
    /// </summary>
    public void RemoveFilter(IAudioFilter filter)

    {

        if (_filters.Contains(filter))

        {

            _filters.Remove(filter);

            if (filter is AudioFilterBase)

                Destroy((AudioFilterBase)filter);



            if (_filters.Count == 0 && _filterMixer)

            {

                Destroy(_filterMixer);

                _filterMixer = null;

            }

        }

    }



    private void OnDrawGizmosSelected()

    {

    }

}
