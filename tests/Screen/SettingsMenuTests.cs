/*
 * Each test launches the app and reaches the settings through Open, which also checks the context
 * menu's email and log-out labels before clicking an entry by its child name. The first test sets
 * preferences beforehand, then walks every page through its category button and checks that
 * controls show the stored values and that toggles write back. The second test follows the Leave
 * entry into a confirmation pop-up and back to login. Get resolves from the App scene container,
 * and Field reads private serialized fields by name.
 */
using System.Linq;
using Tangle;
using Tangle.App;
using Tangle.App.Input;
using Tangle.App.Preferences;
using Tangle.App.Unity;
using Tangle.App.Unity.Settings;
using Tangle.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static ScreenSupport;
using Text = Tangle.Unity.UI.Text.Text;

// Job 21 at server select through the settings toggle, its menu of entries and the settings menu with its pages,
// as UnityAppViewInstaller binds them in the App scene, clicked with the stand-in mouse.
public class SettingsMenuTests
{
    /// <summary>
    /// Resolves from the App scene's container, so each call returns what the scene bound.
    /// </summary>
    static T Get<T>() => AppScene.Resolve<T>();

    /// <summary>
    /// Reads a private field by name and casts it; a wrong type throws.
    /// </summary>
    static T Field<T>(object owner, string name) => (T)Wiring.Get(owner, name);

    // At server select the toggle opens the menu of entries; an entry opens its page or runs its flow.
    static void Open(string entry)
    {
        OpenServerSelect();
        Click(Get<SettingsMenuToggle>());
        Assert.Equal("alice@tangle.test", Field<Text>(Get<SettingsContextMenu>(), "emailText").text);
        Assert.Equal("Log out", Field<Text>(Get<SettingsContextMenu>(), "leaveText").text);
        // The entry is found by child object name under the context menu, so "AudioVideo" and
        // "Leave" must match the names in the scene.
        Click(Get<SettingsContextMenu>().transform.Find(entry));
        // Choosing any entry closes the context menu.
        Assert.False(Get<SettingsContextMenu>().gameObject.activeSelf);
    }

    [Fact]
    public void EachSettingsPageShowsItsPreferencesAndAChangeIsStored()
    {
        Launch();
        var prefs = Get<IPreferencesProvider>();
        // Both preferences are set before the menu opens, so the pages must show them on first
        // display.
        prefs.LowPerfEnabled.SetValue(true);
        prefs.MicrophoneLevel.SetValue(0.4f);
        Open("AudioVideo"); // its page shows at the menu's first opening
        var menu = Get<SettingsMenu>();
        Assert.True(menu.gameObject.activeSelf);
        // One frame is run so that the pages' activation settles before it is read.
        EngineLoop.RunFrame();
        var pages = Field<SettingsPageUI[]>(menu, "settingsPageUis");
        // Each page's activeSelf is compared with whether it is the AudioVideoSettings page, so
        // exactly that one page shows.
        Assert.Equal(pages.Select(p => p is AudioVideoSettings), pages.Select(p => p.gameObject.activeSelf));
        var categories = Field<Transform>(menu, "categoryContainer").GetComponentsInChildren<SettingsMenuCategory>();
        // Assumes the category buttons and the pages share the same order; a click must set the
        // title to the category's name and leave only the matching page active.
        T Show<T>(int i) where T : SettingsPageUI
        {
            Click(categories[i]);
            Assert.Equal(categories[i].Name, Field<Text>(menu, "pageTitle").text);
            Assert.Equal(pages.Select(p => p == pages[i]), pages.Select(p => p.gameObject.activeSelf));
            return (T)pages[i];
        }
        // The toggle must first mirror the preference; one click must then invert the stored
        // value, for example true becoming false.
        void Flip(SettingsPageUI page, string toggle, IPref<bool> pref)
        {
            var before = pref.GetValue();
            Assert.Equal(before, Field<Toggle>(page, toggle).isOn);
            Click(Field<Toggle>(page, toggle));
            Assert.Equal(!before, pref.GetValue());
        }

        var general = Show<GeneralSettings>(0);
        Assert.Equal("General", categories[0].Name);
        // Expected on because LowPerfEnabled was set to true above.
        Assert.True(Field<Toggle>(general, "powerSaveToggle").isOn);
        Flip(general, "audioWiggleToggle", prefs.AudioWiggleEnabled);

        var av = Show<AudioVideoSettings>(1);
        // The slider reads 0.4 because MicrophoneLevel was set to 0.4 before opening.
        Assert.Equal(0.4f, Field<Slider>(av, "microphoneVolumeSlider").value);
        Flip(av, "echoSuppressionToggle", prefs.AcousticEchoCancellationEnabled);

        // Inactive Text children are included; only the first three key labels are checked.
        var keys = Show<ShortcutsSettings>(2).GetComponentsInChildren<ShortcutsSettingsKey>().Select(k => k.GetComponentInChildren<Text>(true).text);
        Assert.Equal(new[] { "K", "Space", "Z" }, keys.Take(3));

        var help = Show<HelpAccountSettings>(3);
        Assert.Equal(("alice@tangle.test", Application.version), (Field<Text>(help, "email").text, Field<Text>(help, "tangleVersion").text));

        var pro = Show<TangleProSettings>(4);
        // This account is expected to show the pro container and hide the free one.
        Assert.Equal((true, false), (Field<GameObject>(pro, "proContainer").activeSelf, Field<GameObject>(pro, "freeContainer").activeSelf));

        Click(Field<Button>(menu, "closeButton"));
        Assert.False(menu.gameObject.activeSelf);
    }

    [Fact]
    public void LogOutFromTheSettingsMenuReturnsToLogin()
    {
        Launch();
        Open("Leave");
        // The Leave entry puts an ActionablePopUp in focus instead of logging out at once.
        var popUp = Assert.IsType<ActionablePopUp>(Get<IFocusManager>().CurrentFocusable);
        // The click is sent straight to the pop-up's primary button rather than through the mouse.
        ExecuteEvents.Execute(Field<Component>(popUp, "primaryActionButton").gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        Until(() => Views.CurrentView is LoginView, "login opens");
        // Returning to login also leaves the client disconnected.
        Assert.Equal(ClientConnectionState.Disconnected, Get<IClient>().ConnectionState);
    }
}
