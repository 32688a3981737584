/*
 * Holds references to three audio assets (head, loop and tail) and exposes each as an
 * ISoundCueProvider. Getters cast the stored asset to the interface, and setters cast the
 * interface back to an AudioAsset for serialization.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Loop Container", menuName = "Audio/Loop Container", order = 238)]
public class AudioLoopContainer : AudioAsset, ISoundBankable {
    [SerializeField]
    AudioAsset _head;

    [SerializeField]
    AudioAsset _loop;

    [SerializeField]
    AudioAsset _tail;

    public ISoundCueProvider Head {
        get {
            // Unity's overloaded null check also treats destroyed assets as null, so callers get a
            // true null instead of a dead object.
            return (_head == null)? null : (ISoundCueProvider)_head;
        }

        set {
            // Assigning a provider that is not an AudioAsset throws InvalidCastException.
            _head = (AudioAsset)value;
        }
    }

    public ISoundCueProvider Loop {
        get {
            return (_loop == null)? null : (ISoundCueProvider)_loop;
        }

        set {
            _loop = (AudioAsset)value;
        }
    }

    public ISoundCueProvider Tail {
        get {
            return (_tail == null)? null : (ISoundCueProvider)_tail;
        }

        set {
            _tail = (AudioAsset)value;
        }
    }

    void OnValidate() {
    }
}
