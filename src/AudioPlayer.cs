/*
 * Component that plays its assigned audio asset through an AudioEvent, optionally on enable, and
 * can stop it on disable.
 */
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
    public AudioAsset Asset;
    public bool PlayOnEnable;
    public bool StopOnDisable = true;
    public bool FollowTransform = true;

    private AudioEvent _audioEvent;
    public AudioEvent AudioEvent => _audioEvent;

    private void Awake()
    {
        // Random containers shouldn't initialize it here, but due to their Curve rolloff, it is needed.
        if(Asset)
            _audioEvent = new AudioEvent(Asset, this);
    }

    private void OnEnable()
    {
        if(PlayOnEnable)
            Play();
    }

    private void OnDisable()
    {
        if(StopOnDisable)
            Stop();
    }

    public void Play()
    {
        if(!Asset)
            return;

        // A fresh event is made when none exists or the last one is not initialized; a changed
        // Asset stops the old event before replacing it.
        if(_audioEvent == null || !_audioEvent.Initialized)
            _audioEvent = new AudioEvent(Asset, this);
        // If the audio is changed, reset AudioEvent.
        else if(_audioEvent.Asset != Asset)
        {
            _audioEvent.Stop();
            _audioEvent = new AudioEvent(Asset, this);
        }

        // Following passes this transform so the sound tracks it; otherwise the sound stays at the
        // current position.
        if(FollowTransform)
            _audioEvent.Play(default, this, transform);
        else
            _audioEvent.Play(transform.position, this);
    }

    public void Stop()
    {
        if(_audioEvent != null)
            _audioEvent.Stop();
    }

    #region Gizmos
    void OnDrawGizmosSelected()
    {
    }
    #endregion
}
