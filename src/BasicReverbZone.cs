/*
 * Trigger volume that reports the player collider's entry and exit to the shared AudioBasicReverb
 * from AudioManager.Instance, passing itself so the reverb knows which zone changed. Setup is
 * retried on trigger entry, since the player transform may not exist yet at Start.
 */
using UnityEngine;

public class BasicReverbZone : MonoBehaviour
{
    public BasicReverbConfig Config;

    AudioBasicReverb _basicReverb;
    Collider _playerCollider;

    /// <summary>
    /// Both checks use Unity's object truth test, so a destroyed reverb or collider counts as
    /// uninitialized.
    /// </summary>
    public bool Initialized => _basicReverb && _playerCollider;
    public bool InZone { get; private set; }

    void Start()
    {
        Initialize();
        if (!GetComponent<Collider>().isTrigger)
            Debug.LogError(gameObject.name + "'s BasicReverbZone will not work becuase the attached collider is not a trigger");
    }

    void OnTriggerEnter(Collider other)
    {
        if (!Initialized)
            Initialize();
        if (!Initialized)
            return;

        if (other == _playerCollider)
        {
            InZone = true;
            _basicReverb.EnterReverbZone(this);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!Initialized)
            return;

        if (other == _playerCollider)
        {
            InZone = false;
            _basicReverb.ExitReverbZone(this);
        }
    }

    void OnDisable()
    {
        // Exit is reported on disable even when InZone is already false.
        if (!Initialized)
            return;

        InZone = false;
        _basicReverb.ExitReverbZone(this);
    }

    void Initialize()
    {
        _basicReverb = AudioManager.Instance.AudioBasicReverb;
        if (AudioManager.Instance.PlayerTransform)
            _playerCollider = AudioManager.Instance.PlayerTransform.GetComponent<Collider>();
    }
}
