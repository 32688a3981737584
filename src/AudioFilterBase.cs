/*
 * Abstract MonoBehaviour base for IAudioFilter components; subclasses supply the sample
 * processing, a variable refresh and a bypass flag.
 */
using System.Buffers;

using UnityEngine;
using UnityEngine.Rendering;

public abstract class AudioFilterBase : MonoBehaviour, IAudioFilter
{
    public abstract void UpdateVariables();
    public abstract void ProcessSamples(ref float[] data, int channels);
    public abstract bool Bypass { get; set; }
}
