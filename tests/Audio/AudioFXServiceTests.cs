using Tangle.App.Preferences;
using Tangle.App.Services.AudioFX;
using Tangle.App.Unity;
using Tangle.Player;
using UnityEngine;
using Xunit;

// Job 25 through IAudioFXService as UnityAppViewInstaller binds it, with PreferenceAudio applying the sound
// effect preferences, over the player's "audio config" (a silent cue per sound key on the UI bus).
public class AudioFXServiceTests
{
    [Fact]
    public void ASoundKeyPlaysItsCueOnAPooledSourceAtThePreferredLevel()
    {
        AppSupport.Reset();
        Assets.Register();
        var c = AppSupport.Container();
        c.BindInterfacesTo<BrisafenAudioFXService>().AsSingle().NonLazy();
        c.Instantiate<PreferenceAudio>(); // bound NonLazy beside it
        var prefs = c.Resolve<IPreferencesProvider>();
        var fx = c.Resolve<IAudioFXService>();
        prefs.AudioFXLevel.SetValue(0.5f);

        fx.Play(AudioKey.CLICK, 0.8f);
        EngineLoop.RunFrame();
        var source = Assert.Single(AudioManager.Instance.AudioPool.PlayingSources);
        Assert.Same((AudioManager.Instance.GloablSoundBank.FindAsset("click") as SoundCue).Clip, source.clip);
        Assert.True(source.isPlaying);
        Assert.Equal(0.5f * 0.8f, source.volume, 5); // cue and bus at full x the effects level x the caller's volume

        prefs.AudioFXEnabled.SetValue(false);
        EngineLoop.RunUntil(() => AudioManager.Instance.AudioPool.PlayingSources.Count == 0);
        fx.Play(AudioKey.CLICK);
        EngineLoop.RunFrame();
        Assert.Empty(AudioManager.Instance.AudioPool.PlayingSources);
    }
}
