/*
 * Asset of settings for reverb detection: mixer, physics layers, material config, ray count,
 * range, detection angles, diffusion, plus curves that map measured values to room size and
 * outdoorness; it holds data only.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "New Dynamic Reverb Config", menuName = "Audio/Dynamic Reverb Config", order = 255)]
public class DynamicReverbConfig : AudioAsset
{
    public AudioMixer Mixer;
    public bool Basic = false;
    public LayerMask Layers;
    public AudioMaterialConfig MaterialConfig;
    public bool EnableEcho;

    public int RaysAmount = 4;
    [Min(10f)]
    public int CollideInfoSize = 50;
    [Min(1f)]
    public float DetectionRange = 80f;
    [Range(-90, 90)]
    public float DetectionAngleLow = -6f;
    [Range(-90, 90)]
    public float DetectionAngleHigh = 90f;
    [Range(0f, 100f)]
    public float InitialDiffusion = 50f;
    /// <summary>
    /// Both curves default to identity over 0 to 100.
    /// </summary>
    public AnimationCurve RoomSizeCurve = AnimationCurve.Linear(0f, 0f, 100f, 100f);
    public AnimationCurve OutdoornessCurve = AnimationCurve.Linear(0f, 0f, 100f, 100f);
}
