using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The audio library's singleton. Initialize builds it from an AudioConfig: the pool of controllers
/// and sources, the reference manager, the listener, the reverb and the settings volumes. Play
/// starts a cue on a pooled controller. Each frame it drives the five update lists that library
/// objects register in, and rings the AudioClock alarms of each list before it.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    private AudioConfig _config;
    private AudioVolume[] _settingsVolumes;
    private readonly HashSet<IAudioBehaviour>[] _updateSets = new HashSet<IAudioBehaviour>[5];
    private readonly List<IAudioBehaviour> _ticking = new List<IAudioBehaviour>();
    private float _slowTimer;
    private double _lastDSPTime;
    private Camera _activeCamera;

    public AudioReferenceManager AudioReferenceManager { get; private set; }
    public AudioPool AudioPool { get; private set; }
    public AudioListenerController ListenerController { get; private set; }
    public AudioDynamicReverb AudioDynamicReverb { get; private set; }
    public AudioBasicReverb AudioBasicReverb { get; private set; }
    public AudioRTPCXProvider DefaultRTPCXProvider { get; private set; }
    public SoundBank GloablSoundBank { get; private set; }
    public Transform PlayerTransform { get; set; }

    /// <summary>
    /// The camera the listener follows and screen RTPCs use; Camera.main unless one is set.
    /// </summary>
    public Camera ActiveCamera { get => _activeCamera ? _activeCamera : Camera.main; set => _activeCamera = value; }

    /// <summary>
    /// The user volume of the UI settings group, which every cue on a UI bus plays through.
    /// </summary>
    public AudioVolume UIVolume => _settingsVolumes[(int)AudioSettingsGroupType.UI];

    public HashSet<IAudioBehaviour> LateUpdateSet => _updateSets[(int)AudioUpdateType.LateUpdate];
    public HashSet<IAudioBehaviour> SlowUpdateSet => _updateSets[(int)AudioUpdateType.SlowUpdate];

    public static Vector3 ListenerPosition => Instance && Instance.ListenerController ? Instance.ListenerController.transform.position : Vector3.zero;

    /// <summary>
    /// Where the active camera's centre ray meets the floor (y = 0), or the origin when it does not.
    /// </summary>
    public Vector3 CameraCenterRayFloorIntersect
    {
        get
        {
            Camera c = ActiveCamera;
            if (!c) return Vector3.zero;
            var ray = new Ray(c.transform.position, c.transform.forward);
            return new Plane(Vector3.up, Vector3.zero).Raycast(ray, out float enter) ? ray.GetPoint(enter) : Vector3.zero;
        }
    }

    /// <summary>
    /// Runs once; later calls keep the first setup.
    /// </summary>
    public static void Initialize(AudioConfig config)
    {
        if (Instance) return;
        if (!config)
        {
            Debug.LogError("AudioManager can't initialize without an AudioConfig!");
            return;
        }
        var go = new GameObject("AudioManager");
        DontDestroyOnLoad(go);
        Instance = go.AddComponent<AudioManager>();
        Instance.Setup(config);
    }

    private void Setup(AudioConfig config)
    {
        _config = config;
        for (int i = 0; i < _updateSets.Length; i++) _updateSets[i] = new HashSet<IAudioBehaviour>();
        _settingsVolumes = new AudioVolume[System.Enum.GetValues(typeof(AudioSettingsGroupType)).Length];
        for (int i = 0; i < _settingsVolumes.Length; i++)
            _settingsVolumes[i] = new AudioVolume(i < config.SettingsVolumes.Length ? config.SettingsVolumes[i] : 1f, (AudioSettingsGroupType)i + " Settings Vol");

        AudioReferenceManager = new AudioReferenceManager();
        AudioReferenceManager.Initialize();

        GameObject prefab = config.SourcePrefab;
        if (!prefab)
        {
            prefab = Child("Audio Source Template");
            var template = prefab.AddComponent<AudioSource>();
            template.playOnAwake = false;
            template.enabled = false;
        }
        AudioPool = gameObject.AddComponent<AudioPool>();
        AudioPool.Initialize(prefab, config.SourceCount, Child("Audio Sources").transform, config.ControllerCount, Child("Audio Controllers").transform);
        RegisterBehaviour(AudioUpdateType.Update, AudioPool);

        ListenerController = Child("Audio Listener").AddComponent<AudioListenerController>();
        ListenerController.Initialize(config.ListenerFollowsCamera);

        if (config.Reverb && config.Reverb.Basic)
        {
            AudioBasicReverb = gameObject.AddComponent<AudioBasicReverb>();
            AudioBasicReverb.Initialize(config.Reverb.Mixer);
        }
        else if (config.Reverb)
        {
            AudioDynamicReverb = gameObject.AddComponent<AudioDynamicReverb>();
            AudioDynamicReverb.Initialize(config.Reverb);
        }

        DefaultRTPCXProvider = config.DefaultRTPCXProvider ? config.DefaultRTPCXProvider : ScriptableObject.CreateInstance<AudioRTPCXProvider>();
        GloablSoundBank = config.GlobalSoundBank;
        if (GloablSoundBank) GloablSoundBank.LoadBank();
        _lastDSPTime = AudioClock.DSPTime;
    }

    private GameObject Child(string childName)
    {
        var child = new GameObject(childName);
        child.transform.SetParent(transform);
        return child;
    }

    /// <summary>
    /// Starts a cue on a pooled controller and returns it, or null when nothing plays: no manager or
    /// cue, the cue's (or one of its VCAs') voice limit is reached or cooldown still runs, no
    /// controller is free, or the controller fails. Voices count from when they start playing; a
    /// delay of 0 keeps the cue's own delay. A null owner stands for the manager, so the sound is
    /// not taken for one whose owner was destroyed.
    /// </summary>
    public static AudioSourceController Play(SoundCue cue, Vector3 worldPosition = default, Object owner = null, IAudioRTPCXProvider xProvider = null,
        bool rtpc = true, Transform followTransform = null, double delay = 0d, float fadeInOverride = -1f, AudioClip clipOverride = null,
        FuncOneOut<AudioRTPC.XAxisType, float, bool> getXFunc = null, params IAudioVolume[] volumes)
    {
        if (!Instance || !cue) return null;
        AudioReferenceManager refs = Instance.AudioReferenceManager;
        if (cue.VoiceLimit > 0 && refs.GetVoiceCount(cue) >= cue.VoiceLimit)
        {
            Log("Voice limit reached, not played.", cue, owner, true, default(Color));
            return null;
        }
        if (cue.Cooldown > 0f && !refs.CheckIfCooldown(cue, (float)AudioClock.DSPTime))
        {
            Log("Cooling down, not played.", cue, owner, true, default(Color));
            return null;
        }
        foreach (var vca in cue.VCAs ?? new VoltageControlledAmplifier[0])
            if (vca && ((vca.VoiceLimit > 0 && vca.PlayingASCs.Count >= vca.VoiceLimit) || (vca.Cooldown > 0f && !vca.CheckIfCooldown(AudioClock.DSPTime))))
            {
                Log("VCA " + vca.name + " limits it, not played.", cue, owner, true, default(Color));
                return null;
            }

        AudioSourceController controller = Instance.AudioPool.GetController();
        if (!controller) return null;
        if (controller.Play(cue, worldPosition, owner ? owner : Instance, xProvider, rtpc, followTransform, delay, fadeInOverride, clipOverride, getXFunc, volumes ?? new IAudioVolume[0]))
            return controller;
        Instance.AudioPool.FreeController(controller);
        return null;
    }

    /// <summary>
    /// A throttled play does not start the cue again while a voice of it still plays (a burst of
    /// clicks sounds once).
    /// </summary>
    public static AudioSourceController Play(SoundCue cue, bool throttle)
    {
        if (throttle && Instance && cue && Instance.AudioReferenceManager.GetVoiceCount(cue) > 0) return null;
        return Play(cue);
    }

    public static void RegisterBehaviour(AudioUpdateType type, IAudioBehaviour behaviour)
    {
        if (Instance && behaviour != null) Instance._updateSets[(int)type].Add(behaviour);
    }

    public static void DeregisterBehaviour(AudioUpdateType type, IAudioBehaviour behaviour)
    {
        if (Instance) Instance._updateSets[(int)type].Remove(behaviour);
    }

    /// <summary>
    /// The user volume of a settings group; every cue on a bus of that group plays through it.
    /// </summary>
    public static AudioVolume GetAudioSettingsVolume(AudioSettingsGroupType group) => Instance ? Instance._settingsVolumes[(int)group] : null;

    /// <summary>
    /// Verbose messages (hibernation, refused plays) show only with the config's VerboseLogging.
    /// </summary>
    public static void Log(string message, SoundCue cue, Object context, bool verbose, Color color)
    {
        if (verbose && !(Instance && Instance._config.VerboseLogging)) return;
        string text = "[Audio] " + (cue ? cue.name + ": " : "") + message;
        if (color != default(Color)) text = "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
        Debug.Log(text, context);
    }

    void Update() => Tick(AudioUpdateType.Update, Time.deltaTime);

    void FixedUpdate() => Tick(AudioUpdateType.FixedUpdate, Time.fixedDeltaTime);

    void LateUpdate()
    {
        ListenerController.UpdateListener();
        Tick(AudioUpdateType.LateUpdate, Time.deltaTime);
        // DSP updates follow the audio clock, which moves in whole output buffers.
        double dspTime = AudioClock.DSPTime;
        if (dspTime > _lastDSPTime)
        {
            Tick(AudioUpdateType.DSPUpdate, (float)(dspTime - _lastDSPTime));
            _lastDSPTime = dspTime;
        }
        _slowTimer += Time.deltaTime;
        if (_slowTimer >= _config.SlowUpdateInterval)
        {
            Tick(AudioUpdateType.SlowUpdate, _slowTimer);
            _slowTimer = 0f;
        }
        AudioReferenceManager.AudioLateUpdate();
        if (AudioDynamicReverb) AudioDynamicReverb.UpdateReverb();
    }

    /// <summary>
    /// Behaviours may (de)register during the tick, e.g. a controller moving to the slow list as it
    /// hibernates: the tick runs over a copy and skips those no longer registered.
    /// </summary>
    private void Tick(AudioUpdateType type, float deltaTime)
    {
        AudioClock.RingAlarms(type);
        HashSet<IAudioBehaviour> set = _updateSets[(int)type];
        _ticking.Clear();
        _ticking.AddRange(set);
        foreach (IAudioBehaviour b in _ticking)
        {
            if (!set.Contains(b) || !b.Initialized) continue;
            switch (type)
            {
                case AudioUpdateType.Update: b.AudioUpdate(deltaTime); break;
                case AudioUpdateType.FixedUpdate: b.AudioFixedUpdate(deltaTime); break;
                case AudioUpdateType.LateUpdate: b.AudioLateUpdate(deltaTime); break;
                case AudioUpdateType.DSPUpdate: b.AudioDSPUpdate(deltaTime); break;
                case AudioUpdateType.SlowUpdate: b.AudioSlowUpdate(deltaTime); break;
            }
        }
    }

    void OnDestroy()
    {
        if (Instance != this) return;
        Instance = null;
        AudioClock.ClearAlarms();
    }
}
