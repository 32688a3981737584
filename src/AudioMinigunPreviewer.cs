/*
 * Component that only holds a reference to an AudioMinigunContainer asset.
 */
using UnityEngine;

public class AudioMinigunPreviewer : MonoBehaviour
{
    public AudioMinigunContainer MinigunContainer;
}
