/*
 * Contract for occlusion components: Initialize from a config, then UpdateOcclusion refreshes
 * OccLvl.
 */
using UnityEngine;

public abstract class AudioOcclusionBase : MonoBehaviour
{
    public BiquadFilters Filter;

    public abstract float OccLvl { get; protected set; }
    public abstract void Initialize(AudioOcclusionConfig config);
    public abstract void UpdateOcclusion();
}
