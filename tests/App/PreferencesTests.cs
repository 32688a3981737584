using System.Collections.Generic;
using System.IO;
using Tangle.App.Preferences;
using UnityEngine;
using Xunit;

// Job 6 through PreferencesInstaller: JsonPreferences keeps the prefs in a JSON file under the persistent
// data path, so a container built again (the app started again) reads what the last one stored.
public class PreferencesTests
{
    [Fact]
    public void PreferencesSurviveARebuiltContainer()
    {
        AppSupport.Reset();
        var prefs = AppSupport.Container().Resolve<IPreferencesProvider>();
        prefs.UIScaling.SetValue(1.5f);
        prefs.VideoEnabled.SetValue(true);
        Assert.True(prefs.VideoEnabled.GetValue()); // locked behind pro, which the feature set UnityAppInstaller binds grants
        prefs.MicEnabled.SetValue(true); // mic and video are not kept between sessions
        prefs.UserVolumesDictionary.SetValue(new Dictionary<string, float> { ["7"] = 0.25f }); // a dictionary's first save adds it
        prefs.LastStatusMessage["Commons"] = "brb";
        prefs.Dispose();

        var again = AppSupport.Container().Resolve<IPreferencesProvider>();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "preferences-local.json")));
        Assert.Equal(1.5f, again.UIScaling.GetValue());
        Assert.False(again.MicEnabled.GetValue());
        Assert.False(again.VideoEnabled.GetValue());
        Assert.Equal(0.25f, again.UserVolumesDictionary["7"]);
        Assert.Equal("brb", again.LastStatusMessage["Commons"]);
    }
}
