/*
 * Exercises the audio library end to end. Cue, bus and config assets are built in code and copied
 * with Instantiate, so OnEnable runs on the authored values. The config is registered under the
 * resource name the manager loads, and AudioManager is initialised from it. Tests then play a cue
 * and check the pooled source and the product of the volume chain. They also check voice-limit and
 * cooldown refusals, and that a filter added to a playing controller changes the samples a later
 * component receives.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Job 25 through the audio library calls BrisafenAudioFXService makes: initialise from the "audio config"
// asset, find the key in the global bank, AudioPlayHelper.Play with the caller's volume.
public class AudioLibraryTests
{
    // An asset as its file would hold it: fields authored, then loaded (OnEnable sees them).
    static T Asset<T>(Action<T> author) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        author(asset);
        return Object.Instantiate(asset);
    }

    /// <summary>
    /// Writes a private instance field by reflection; an unknown field name makes GetField return
    /// null, and SetValue then throws.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static SoundCue Cue(float seconds, Action<SoundCue> author = null)
    {
        // A mono clip at 48000 samples a second, so 0.25 seconds gives 12000 samples, every one
        // 0.5: a constant tone.
        var clip = AudioClip.Create("tone", (int)(48000 * seconds), 1, 48000, false);
        clip.SetData(Enumerable.Repeat(0.5f, clip.samples).ToArray(), 0);
        var bus = Asset<AudioBus>(b => { b.AudioSettingsGroup = AudioSettingsGroupType.UI; b.BusVolume.Value = 0.8f; });
        return Asset<SoundCue>(c => { c.Clip = clip; c.Volume.Value = 0.5f; Set(c, "_bus", bus); author?.Invoke(c); });
    }

    static void Setup(SoundCue click)
    {
        var bank = Asset<SoundBank>(b => b.Entries.Add(new SoundBankEntry("click", click)));
        Resources.Register("audio config", Asset<AudioConfig>(c => { c.GlobalSoundBank = bank; c.SourceCount = 4; }));
        AudioManager.Initialize(Resources.Load<AudioConfig>("audio config"));
    }

    [Fact]
    public void SoundFoundByNamePlaysItsClipOnAPooledSourceThroughTheVolumeChain()
    {
        EngineLoop.Reset();
        var cue = Cue(0.25f);
        Setup(cue);
        // The UI settings factor in the product checked below: 0.5 x 0.8 x 0.5 x 0.9 = 0.18.
        AudioManager.Instance.UIVolume.Value = 0.5f;

        var sound = AudioManager.Instance.GloablSoundBank.FindAsset("click");
        var controller = AudioPlayHelper.Play(sound, Vector3.zero, volumes: new AudioVolumeStruct(0.9f));
        EngineLoop.RunFrame();

        var source = controller.AudioSource;
        Assert.Contains(source, AudioManager.Instance.AudioPool.PlayingSources);
        Assert.Same(cue.Clip, source.clip);
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f * 0.8f * 0.5f * 0.9f, source.volume, 5); // cue x bus x UI settings x caller
        EngineLoop.RunUntil(() => AudioManager.Instance.AudioPool.PlayingSources.Count == 0);
        Assert.False(source.isPlaying);
    }

    [Fact]
    public void VoiceLimitAndCooldownRefusePlays()
    {
        EngineLoop.Reset();
        var limited = Cue(0.2f, c => Set(c, "_voiceLimit", 1));
        var cooling = Cue(0.1f, c => Set(c, "_cooldown", 1f));
        Setup(limited);

        Assert.NotNull(AudioManager.Play(limited));
        // A voice limit of 1 refuses a second play while the first still sounds; once the voice
        // count falls to zero after the 0.2 s clip, a play succeeds again.
        Assert.Null(AudioManager.Play(limited));
        EngineLoop.RunUntil(() => AudioManager.Instance.AudioReferenceManager.GetVoiceCount(limited) == 0);
        Assert.NotNull(AudioManager.Play(limited));

        Assert.NotNull(AudioManager.Play(cooling));
        // Thirty frames into the one-second cooldown a play is refused; after 35 more frames it is
        // allowed.
        EngineLoop.RunFrames(30);
        Assert.Null(AudioManager.Play(cooling));
        EngineLoop.RunFrames(35);
        Assert.NotNull(AudioManager.Play(cooling));
    }

    class Probe : MonoBehaviour
    {
        public float[] Last { get; private set; }
        /// <summary>
        /// Keeps a copy of the latest buffer passed to the filter callback, so the test can read it
        /// after the callback returns.
        /// </summary>
        void OnAudioFilterRead(float[] data, int channels) => Last = (float[])data.Clone();
    }

    [Fact]
    public void AFilterReachesTheSamples()
    {
        EngineLoop.Reset();
        var cue = Cue(2f);
        Setup(cue);
        var controller = AudioManager.Play(cue);
        EngineLoop.RunFrame();
        var probe = controller.AudioSource.gameObject.AddComponent<Probe>();
        EngineLoop.RunUntil(() => probe.Last != null);
        Assert.Equal(0.5f * 0.5f * 0.8f, probe.Last.Max(), 4); // the clip sample x cue x bus volume

        controller.AddFilter(AudioFilterType.HighPassFilter);
        Object.Destroy(probe);
        probe = controller.AudioSource.gameObject.AddComponent<Probe>(); // after the filter mixer
        EngineLoop.RunFrames(10);
        Assert.True(probe.Last.Skip(probe.Last.Length / 2).All(s => Math.Abs(s) < 0.01f)); // a high-pass stops the constant tone
    }
}
