/*
 * Turns this GameObject into the scene's one AudioListener and can copy the active camera's pose
 * onto it. Initialize must run first: it gets or adds a listener, destroys every other
 * AudioListener, and sets RandomPointsCenter to this transform.
 */
using UnityEngine;

public class AudioListenerController : MonoBehaviour {

    public AudioListener Listener => _listener;
    private AudioListener _listener;
    public bool Initialized => _initialized;
    private bool _initialized = false;
    public Transform RandomPointsCenter { get; set; }

    private bool _followMainCamera = false;
        
    public void Initialize(bool followMainCamera) {
        if(!_listener) {
            if(!TryGetComponent(out _listener)) {
                _listener = gameObject.AddComponent<AudioListener>();
            }
        }
        AudioListener[] listeners;
        if((listeners = FindObjectsOfType<AudioListener>()) != null) {
            for(int i = 0; i < listeners.Length; i++) {
                if(listeners[i] != _listener) {
                    Debug.Log($"AudioListenerController.Initialize(): found existing audio listeners, destroying the listener from {listeners[i].gameObject}", listeners[i].gameObject);
                    // Removes only the listener component, not its GameObject. Unity's Destroy
                    // takes effect at the end of the frame.
                    Destroy(listeners[i]);
                }
            }
        }
        _followMainCamera = followMainCamera;
        RandomPointsCenter = transform;
        _initialized = true;
    }
    public void UpdateListener() {
        if(!_initialized) return;
        // Copies the pose only while following is on and a camera is set. Otherwise the listener
        // stays where it is.
        if(_followMainCamera && AudioManager.Instance.ActiveCamera) {
            var newCamTransform = AudioManager.Instance.ActiveCamera.transform;
            transform.SetPositionAndRotation(newCamTransform.position, newCamTransform.rotation);
        }
    }
}
