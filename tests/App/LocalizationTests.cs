using Tangle.App;
using Tangle.App.Localization;
using Tangle.App.Unity.Localization;
using UnityEngine.Localization;
using Xunit;

// Job 28 through UnityLocalizationProvider as UnityAppInstaller binds it, over a registered string table.
public class LocalizationTests
{
    static string Text(ILocalizedResult result) => AppSupport.Wait(result.GetLocalizedStringAsync());

    [Fact]
    public void ATableAndKeyGiveTheTextWithItsArguments()
    {
        AppSupport.Reset();
        var c = AppSupport.Container();
        var early = c.Resolve<ILocalizationProvider>().GetLocalizedResult(LocalizedTableName.Debug, "Online");
        Assert.Equal("Loc Failure (uninitialized): Debug.Online", Text(early));

        var localization = AppSupport.Localization(c, ("Online", "{0} of {1} online"));
        Assert.Equal("3 of 12 online", Text(localization.GetLocalizedResult(LocalizedTableName.Debug, "Online", 3, 12)));
        Assert.Equal("1 of 2 online", Text(new LocalizedString(LocalizedTableName.Debug.Name, "Online").GetLocalizedResult(1, 2)));
        Assert.Equal("Loc Failure (invalid key): Debug.Offline", Text(localization.GetLocalizedResult(LocalizedTableName.Debug, "Offline")));
        Assert.Equal("Loc Failure (invalid table): Session.Online", Text(localization.GetLocalizedResult(LocalizedTableName.Session, "Online")));
        Assert.False(localization.TryGetLocalizedResult(LocalizedTableName.Session, "Online", out _));
    }
}
