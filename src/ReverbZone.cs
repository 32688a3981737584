using UnityEngine;
/// <summary>
/// The ReverbZone component can be used to modulate a sound's <see cref="AudioReverbLimit"/> based on the location of the player.
/// </summary>
public class ReverbZone : MonoBehaviour
{
    #region MEMBERS
    // For both of the below, -1 means that the zone will have no impact on the property
    [SerializeField, Range(-1, 100)] private int _reverbTime = -1;
    [SerializeField, Range(-1, 100)] private int _diffusion = -1;
    // Non-standard
    [SerializeField, Range(-1, 100)] private int _roomSize = -1;
    [SerializeField, Range(-1, 100)] private int _outdoorness = -1;

    [SerializeField] private bool _echoEnabled;
    [SerializeField, Range(1, 5000f)] private float _delayTime = 500;
    [SerializeField, Range(0, 1)] private float _decay = 0;
    [SerializeField, Range(0, 16)] private float _maxChannels = 0;
    [SerializeField, Range(0, 1)] private float _dry = 1;
    //amount of delayed signal mixed in
    [SerializeField, Range(0, 1)] private float _wet = 1;

    private AudioDynamicReverb _dynamicReverb;
    private Collider _playerCollider;
    #endregion

    #region GETTERS AND SETTERS
    public float ReverbTime => _reverbTime;
    public float Diffusion => _diffusion;
    public float RoomSize => _roomSize;
    public float Outdoorness => _outdoorness;
    public bool EchoEnabled => _echoEnabled;
    public float DelayTime => _delayTime;
    public float Decay => _decay;
    public float MaxChannels => _maxChannels;
    public float Dry => _dry;
    public float Wet => _wet;
    /// <summary>
    /// Whether the <see cref="ReverbZone"/> has had its references initialized yet
    /// </summary>
    /// <value>Whether the ReverbZone has been initialized yet</value>
    public bool Initialized => _dynamicReverb && _playerCollider;
    public bool InZone { get; private set; }
    #endregion

    #region BUILT IN
    /// <summary>
    /// Fetches references early. The player collider is null if there is no player transform yet,
    /// and a later OnTriggerEnter then retries through Initialize.
    /// </summary>
    void Start()
    {
        _dynamicReverb = AudioManager.Instance.AudioDynamicReverb;
        if(AudioManager.Instance.PlayerTransform) _playerCollider = AudioManager.Instance.PlayerTransform.GetComponent<Collider>();
        // GetComponent throws here if this object has no Collider at all.
        if(!GetComponent<Collider>().isTrigger) Debug.LogError(gameObject.name + "'s ReverbZone will not work becuase the attached collider is not a trigger");
    }
    void OnTriggerEnter(Collider other)
    {
        if (!Initialized) Initialize();
        // If the references still cannot be found, the trigger event is ignored rather than
        // failing.
        if(!Initialized) return;
        if (other == _playerCollider)
        {
            InZone = true;
            _dynamicReverb.EnterReverbZone(this);
        }
    }
    void OnTriggerExit(Collider other)
    {
        // No retry happens on exit: a zone that never initialized cannot have been entered.
        if (!Initialized) return;
        if (other == _playerCollider)
        {
            InZone = false;
            _dynamicReverb.ExitReverbZone(this);
        }
    }
    void OnDisable()
    {
        // Disabling a zone counts as leaving it, even when the player is still inside, so the
        // reverb system does not keep a zone that no longer exists.
        if (!Initialized) return;
        InZone = false;
        _dynamicReverb.ExitReverbZone(this);
    }
    #endregion

    #region FUNCTIONS
    private void Initialize()
    {
        _dynamicReverb = AudioManager.Instance.AudioDynamicReverb;
        if(AudioManager.Instance.PlayerTransform) _playerCollider = AudioManager.Instance.PlayerTransform.GetComponent<Collider>();
    }
    #endregion
}
