/*
 * Keeps the zones the player is inside in entry order and writes the newest zone's preset to the
 * mixer on every enter or exit. Initialize has to run first, because Apply does nothing while
 * Mixer is unset.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Reverb from presets: the zone the player entered last sets the mixer's reverb and echo
/// parameters from its BasicReverbConfig; outside every zone the reverb is off.
/// </summary>
public class AudioBasicReverb : MonoBehaviour
{
    /// <summary>
    /// Ordered by entry with the newest last and no duplicates; only the last element's config is
    /// ever applied.
    /// </summary>
    private readonly List<BasicReverbZone> _zones = new List<BasicReverbZone>();

    public AudioMixer Mixer { get; private set; }

    public void Initialize(AudioMixer mixer)
    {
        Mixer = mixer;
        // Always starts in bypass, even if zones were entered earlier, because their configs are
        // not reapplied here.
        Apply(null);
    }

    public void EnterReverbZone(BasicReverbZone zone)
    {
        // Removing first moves a re-entered zone to the end instead of listing it twice.
        _zones.Remove(zone);
        _zones.Add(zone);
        Apply(zone.Config);
    }

    public void ExitReverbZone(BasicReverbZone zone)
    {
        _zones.Remove(zone);
        // Falls back to the newest zone still held. Enter A then B and leave B: A's config is
        // reapplied. Leave A instead: the list is [B] and B is written again. Leave the last zone:
        // bypass.
        Apply(_zones.Count > 0 ? _zones[_zones.Count - 1].Config : null);
    }

    private void Apply(BasicReverbConfig c)
    {
        if (!Mixer) return;
        if (!c)
        {
            // The same bypass values AudioDynamicReverb writes: dry signal only.
            Mixer.SetFloat("DryLevel", 0f);
            Mixer.SetFloat("Room", -10000f);
            Mixer.SetFloat("EchoDry", 1f);
            Mixer.SetFloat("EchoWet", 0f);
            return;
        }
        Mixer.SetFloat("DryLevel", c.DryLevel);
        Mixer.SetFloat("Room", c.Room);
        Mixer.SetFloat("RoomHF", c.RoomHF);
        Mixer.SetFloat("RoomLF", c.RoomLF);
        Mixer.SetFloat("DecayTime", c.DecayTime);
        Mixer.SetFloat("DecayHFRatio", c.DecayHFRatio);
        Mixer.SetFloat("Reflections", c.Reflections);
        Mixer.SetFloat("ReflectDelay", c.ReflectDelay);
        Mixer.SetFloat("Reverb", c.Reverb);
        Mixer.SetFloat("ReverbDelay", c.ReverbDelay);
        Mixer.SetFloat("HFReference", c.HFReference);
        Mixer.SetFloat("LFReference", c.LFReference);
        Mixer.SetFloat("Diffusion", c.Diffusion);
        Mixer.SetFloat("Density", c.Density);
        Mixer.SetFloat("EchoDelay", c.EchoDelay);
        Mixer.SetFloat("EchoDecay", c.EchoDecay);
        Mixer.SetFloat("EchoChannels", c.EchoChannels);
        Mixer.SetFloat("EchoDry", c.EchoDry);
        Mixer.SetFloat("EchoWet", c.EchoWet);
    }
}
