/*
 * Checks the localization provider's failure texts and a working lookup. A provider resolved from
 * a fresh container before anything loads reports "uninitialized", and a bare provider reports an
 * unknown table. A provider from a started tools folder formats arguments into the shipped strings
 * and reports a missing key. Text blocks on the async string, so each assertion compares a
 * finished value.
 */
using Tangle.App;
using Tangle.App.Localization;
using Tangle.App.Unity.Localization;
using UnityEngine.Localization;
using Xunit;

// Job 28 through UnityLocalizationProvider as UnityAppInstaller binds it: before and after it loads, and over the
// string tables the program ships and registers at launch.
public class LocalizationTests
{
    static string Text(ILocalizedResult result) => AppSupport.Wait(result.GetLocalizedStringAsync());

    [Fact]
    public void ATableAndKeyGiveTheTextWithItsArguments()
    {
        AppSupport.Reset();
        var c = AppSupport.Container();
        // Resolved straight after Reset, so its failure text names both the table and the key that
        // were asked for.
        var early = c.Resolve<ILocalizationProvider>().GetLocalizedResult(LocalizedTableName.LoginFlow, "UNKNOWN_ERROR");
        Assert.Equal("Loc Failure (uninitialized): LoginFlow.UNKNOWN_ERROR", Text(early));
        var bare = AppSupport.Localization(c);
        Assert.Equal("Loc Failure (invalid table): Session.Online", Text(bare.GetLocalizedResult(LocalizedTableName.Session, "Online")));
        // TryGetLocalizedResult gives false where GetLocalizedResult gives a failure text, so
        // callers can tell a miss from a real string.
        Assert.False(bare.TryGetLocalizedResult(LocalizedTableName.Session, "Online", out _));

        var localization = ToolsSupport.Start(ToolsSupport.NewFolder()).Resolve<ILocalizationProvider>();
        Assert.Equal("An unknown error occurred: 503", Text(localization.GetLocalizedResult(LocalizedTableName.LoginFlow, "UNKNOWN_ERROR", 503)));
        Assert.Equal("There are no public rooms yet.", Text(new LocalizedString(LocalizedTableName.SessionDirectory.Name, "noRoomsExistSubtitle").GetLocalizedResult("public rooms")));
        Assert.Equal("Loc Failure (invalid key): Debug.Offline", Text(localization.GetLocalizedResult(LocalizedTableName.Debug, "Offline")));
    }
}
