using UnityEngine;
/// <summary>
/// This class allows a scene to have <see cref="SoundCue"/>s attached to it.
/// This lets designers easily edit cues and use an editor tool to preview their setup in-scene.
/// </summary>
public class SoundCuePreviewer : MonoBehaviour
{
    /// <summary>
    /// The cue this component previews in the scene.
    /// </summary>
    public SoundCue Cue;
}
