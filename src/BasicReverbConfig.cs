/*
 * Asset holding one preset of reverb and echo settings, created through the Audio submenu of the
 * asset creation menu; the class carries data only and applies nothing itself. Each Range
 * attribute only bounds the Inspector slider, so values assigned from code are not clamped.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Basic Reverb Config", menuName = "Audio/Basic Reverb Config", order = 255)]
public class BasicReverbConfig : AudioAsset
{
    /// <summary>
    /// Dry and room levels share a -10000 to 0 range, so 0 is the highest value these fields allow.
    /// </summary>
    [Range(-10000f, 0f)]
    public float DryLevel = -200f;

    [Range(-10000f, 0f)]
    public float Room = -225f;
    [Range(-10000f, 0f)]
    public float RoomHF = -500f;
    [Range(-10000f, 0f)]
    public float RoomLF = -430f;

    [Range(0.1f, 20f)]
    public float DecayTime = 0.95f;
    [Range(0.1f, 2f)]
    public float DecayHFRatio = 0.55f;

    [Range(-10000f, 1000f)]
    public float Reflections = -1200f;
    [Range(0f, 0.3f)]
    public float ReflectDelay = 0.03f;

    [Range(-10000f, 2000f)]
    public float Reverb = -230f;
    [Range(0f, 0.1f)]
    public float ReverbDelay = 0.02f;

    [Range(20f, 20000f)]
    public float HFReference = 4800f;
    [Range(20f, 1000f)]
    public float LFReference = 280f;

    [Range(0f, 100f)]
    public float Diffusion = 50f;
    [Range(0f, 100f)]
    public float Density = 60f;

    [Range(1f, 5000f)]
    public float EchoDelay = 500f;
    [Range(0f, 1f)]
    public float EchoDecay = 0f;
    [Range(0f, 16f)]
    public float EchoChannels = 0f;
    [Range(0f, 1f)]
    public float EchoDry = 1f;
    [Range(0f, 1f)]
    public float EchoWet = 0f;
}
