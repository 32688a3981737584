/*
 * Asset holding the occlusion settings that the occlusion components copy in Initialize.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Audio Occlusion Config", menuName = "Audio/Occlusion Config", order = 255)]
public class AudioOcclusionConfig : AudioAsset
{
    public bool BasicOcclusion;

    public LayerMask Layers;
    public float MinDistance = 1.0f;
    public float MaxDistance = 50.0f;
    public AudioMaterialConfig MaterialConfig;
    public bool StartOccluded;
    /// <summary>
    /// Length of AudioOcclusion's sample ring buffer; values below 2 are raised to 2.
    /// </summary>
    public int DetectionSize = 50;
    /// <summary>
    /// Samples per pass; AudioOcclusion warm-up runs DetectionSize / UpdateRate passes.
    /// </summary>
    public int UpdateRate = 1;
    public QueryTriggerInteraction QueryTriggerInteraction = QueryTriggerInteraction.Ignore;
    public bool UseHighShelfFilter = false;
    [Range(-30, 0)] public float FilterMinGain = -20;
    [Range(0.3f, 0.8f)] public float FilterQ = 0.6f;
    [Range(20, 22050)] public float FilterFrequency = 250;
}
