using System.Linq;
using Tangle.App;
using Tangle.App.Preferences;
using Tangle.App.Services.AudioFX;
using Tangle.App.Unity;
using Tangle.Player;
using UnityEngine;
using UnityEngine.UI;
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

    // In the player's session, CursorAudio (bound by SessionViewInstaller once the session has connected) sounds
    // the cursor being shown and hidden from the navigation toolbar.
    [Fact]
    public void TurningTheCursorOnAndOffInASessionPlaysItsSounds()
    {
        AppHarness.Boot();
        var session = AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var cursor = (Toggle)Wiring.Get(session.Resolve<INavigationToolbar>(), "cursorToggle");
        bool Playing(AudioKey key) => AudioManager.Instance.AudioPool.PlayingSources.Any(s => s.clip == ((SoundCue)AudioManager.Instance.GloablSoundBank.FindAsset(key.Key)).Clip);

        ScreenSupport.Click(cursor);
        Assert.True(Playing(AudioKey.MOVEMODECURSOR_ON));
        ScreenSupport.Click(cursor);
        Assert.True(Playing(AudioKey.MOVEMODECURSOR_OFF));
    }
}
