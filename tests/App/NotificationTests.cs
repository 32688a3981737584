/*
 * Drives the notification service through its UI. Toasts queue and stack newest first, and error
 * toasts displace each other. Actionable toasts and pop-ups run their action only from the primary
 * button. The screen blocker swallows clicks beside open pop-ups and menus. Setup boots the app
 * and registers a string table, so L builds results from known keys. Toasts reads the toast
 * parent's children in order, the stacking order every assertion compares.
 */
using System;
using System.Linq;
using Tangle.App;
using Tangle.App.Input;
using Tangle.App.Localization;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.Player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Xunit;

// Job 7 through INotificationService as UnityAppViewInstaller binds it (NotificationUI in the program's App scene),
// clicked with the stand-in mouse.
public class NotificationTests
{
    /// <summary>
    /// Assigned by Setup and read by L, so each test calls Setup before building any localized
    /// text.
    /// </summary>
    static ILocalizationProvider s_Localization;

    static INotificationService Setup()
    {
        AppHarness.Boot();
        // The test's own toasts' texts, in place of the shipped debug table.
        var strings = ScriptableObject.CreateInstance<StringTable>();
        strings.TableCollectionName = LocalizedTableName.Debug;
        strings.LocaleIdentifier = "en";
        foreach (var (key, text) in new[] { ("Hello", "Hello {0}"), ("Leave", "Leave the server?"), ("Yes", "Yes"), ("No", "No") }) strings.AddEntry(key, text);
        LocalizationSettings.StringDatabase.AddTable(strings);
        s_Localization = AppHarness.Get<ILocalizationProvider>();
        return AppHarness.Get<INotificationService>();
    }

    static ILocalizedResult L(string key, params object[] args) => s_Localization.GetLocalizedResult(LocalizedTableName.Debug, key, args);

    static void Click(Component target) => AppHarness.ClickAt(target);

    /// <summary>
    /// Reads the private toastParent field by reflection and maps each child transform to its Toast
    /// in child order, so index 0 is the newest toast.
    /// </summary>
    static Toast[] Toasts(INotificationService notifications) =>
        ((Transform)Wiring.Get(notifications, "toastParent")).Cast<Transform>().Select(t => t.GetComponent<Toast>()).ToArray();

    [Fact]
    public void QueuedToastsShowStackUnderTheLimitAndAreDismissed()
    {
        var notifications = Setup();
        // Queues "Hello 1" to "Hello 4"; one frame later all four exist, newest first.
        for (int i = 1; i <= 4; i++) notifications.QueueToast(new DefaultToastData(L("Hello", i)));
        EngineLoop.RunFrame();
        var toasts = Toasts(notifications);
        Assert.Equal(new[] { "Hello 4", "Hello 3", "Hello 2", "Hello 1" }, toasts.Select(t => t.message.text));
        Assert.Equal(new[] { false, false, false, true }, toasts.Select(t => t.Deactivated)); // the fourth waits

        // Dismissing the newest frees a slot, so after two frames the waiting "Hello 1" is active
        // and three remain.
        Click((Component)Wiring.Get(toasts[0], "dismissButton"));
        EngineLoop.RunFrames(2);
        toasts = Toasts(notifications);
        Assert.Equal(new[] { "Hello 3", "Hello 2", "Hello 1" }, toasts.Select(t => t.message.text));
        Assert.DoesNotContain(toasts, t => t.Deactivated);
        Click(toasts[0]); // a click on the toast itself dismisses it too
        EngineLoop.RunFrames(2);
        Assert.Equal(new[] { "Hello 2", "Hello 1" }, Toasts(notifications).Select(t => t.message.text));

        // Moves the clock ten seconds on, so the remaining toasts expire without real waiting.
        Time.Skip(10);
        EngineLoop.RunUntil(() => Toasts(notifications).Length == 0); // their timers run out
    }

    [Fact]
    public void AnErrorToastReplacesTheLastOnTopAndAnActionableToastRunsItsAction()
    {
        var notifications = Setup();
        bool accepted = false;
        notifications.QueueToast(new DefaultToastData(L("Hello", 1)));
        notifications.QueueToast(new ActionableToastData(L("Hello", 2), new NotificationActionData(() => accepted = true, L("Yes")),
            new NotificationActionData(null, L("No")), TimeSpan.FromSeconds(5)));
        // Two error toasts in a row: "Hello 4" takes the place of "Hello 3", so only the newest
        // error shows above the actionable and default toasts.
        notifications.QueueToast(new ErrorToastData(L("Hello", 3)));
        notifications.QueueToast(new ErrorToastData(L("Hello", 4)));
        EngineLoop.RunFrames(2);
        var toasts = Toasts(notifications);
        Assert.Equal(new[] { "Hello 4", "Hello 2", "Hello 1" }, toasts.Select(t => t.message.text));
        Assert.DoesNotContain(toasts, t => t.Deactivated);

        ScreenSupport.Click(toasts[1].message); // a click on its text leaves it; its close button is its own
        Assert.Equal(3, Toasts(notifications).Length);
        // Only the primary action button runs the action; the toast then goes, leaving the newest
        // error and the default toast.
        Click((Component)Wiring.Get(toasts[1], "primaryActionButton"));
        EngineLoop.RunFrame();
        Assert.True(accepted);
        Assert.Equal(new[] { "Hello 4", "Hello 1" }, Toasts(notifications).Select(t => t.message.text));
    }

    [Fact]
    public void APopUpsActionRunsAndAwaitCloseReturns()
    {
        var notifications = Setup();
        var focus = AppHarness.Get<IFocusManager>();
        bool left = false;
        var data = new ActionablePopUpData(L("Leave"), L("Leave"), new NotificationActionData(() => left = true, L("Yes")), new NotificationActionData(null, L("No")));
        // GetAwaiter lets the test poll IsCompleted between frames instead of awaiting; the pop-up
        // needs a frame to take focus.
        var shown = notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(data).GetAwaiter();
        EngineLoop.RunFrame();
        var popUp = Assert.IsType<ActionablePopUp>(focus.CurrentFocusable);
        Assert.Equal("Leave the server?", popUp.title.text);
        Assert.False(shown.IsCompleted);

        Click((Component)Wiring.Get(popUp, "primaryActionButton"));
        EngineLoop.RunUntil(() => shown.IsCompleted);
        // The awaiter returns the same pop-up instance, and by then focus no longer holds it.
        Assert.Same(popUp, shown.GetResult());
        Assert.True(left);
        Assert.False(focus.ContainsFocusable(popUp));
        // One more frame lets the destroyed pop-up compare false under Unity's object equality.
        EngineLoop.RunFrame();
        Assert.False(popUp);

        // Its close button and Escape close the pop-up that holds focus, without its action.
        left = false;
        shown = notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(data).GetAwaiter();
        EngineLoop.RunFrame();
        Click(((ActionablePopUp)focus.CurrentFocusable).dismissButton);
        EngineLoop.RunUntil(() => shown.IsCompleted);
        shown = notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(data).GetAwaiter();
        EngineLoop.RunFrame();
        // Reads the input system's private action map and simulates its UI Cancel action, the
        // action Escape triggers.
        var cancel = ((TangleActions)Wiring.Get(AppHarness.Get<IInputSystem>(), "_tangleInputActions")).UI.Cancel;
        cancel.Simulate(true);
        Assert.True(EngineLoop.RunUntil(() => shown.IsCompleted));
        Assert.False(left);
    }

    // Jobs 7, 21 and 31 from the program's start: the screen blocker lies behind an open pop-up or settings menu, and a
    // click beside it closes it and reaches nothing under it: the status pop-up (no status set, the mic as it was under
    // the click), the leave pop-up (still in the session) and the settings menu; with nothing open, clicks reach the
    // session again.
    [Fact]
    public void AClickBesideAnOpenPopUpOrTheSettingsMenuClosesItAndReachesNothingUnderIt()
    {
        AppHarness.Boot();
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var bar = AppHarness.InView<ControlBar>();
        var mic = (UnityEngine.UI.Toggle)Wiring.Get(bar, "audioMuteToggle");
        // Records the mic toggle before any clicks, so the later checks can prove that no click
        // beside a pop-up or menu reached it.
        var muted = mic.isOn;
        Click((Component)Wiring.Get(bar, "userStatusToggle"));
        TextInputPopup status = null;
        Frames.Until(() => status = UnityEngine.Object.FindAnyObjectByType<TextInputPopup>(), "the status pop-up opens");
        Click((Component)Wiring.Get(status, "textInput"));
        ((TMPro.TMP_InputField)Wiring.Get(status, "textInput")).TypeText("Out to lunch");
        // Clicks at the mic's screen position while the status pop-up is open; the blocker takes
        // the click, so the typed status is never set and the indicator stays off.
        ScreenSupport.Click(ScreenSupport.ScreenOf(mic));
        Frames.Until(() => !status, "the status pop-up closes");
        Assert.False(((GameObject)Wiring.Get(bar, "userStatusIndicator")).activeInHierarchy);
        Assert.Equal(muted, mic.isOn);

        var settings = AppHarness.Get<SettingsMenuToggle>();
        Click(settings);
        Click(AppHarness.Get<SettingsContextMenu>().transform.Find("Leave"));
        ActionablePopUp leave = null;
        Frames.Until(() => leave = UnityEngine.Object.FindAnyObjectByType<ActionablePopUp>(), "the leave pop-up opens");
        // A point well away from the pop-up; the view afterwards is still SessionView, so the
        // leave action did not run.
        ScreenSupport.Click(new Vector2(200, 540));
        Frames.Until(() => !leave, "the leave pop-up closes");
        Assert.IsType<SessionView>(AppHarness.View);

        Click(settings);
        Assert.True(AppHarness.Get<SettingsContextMenu>().gameObject.activeSelf);
        ScreenSupport.Click(new Vector2(200, 540));
        Assert.False(AppHarness.Get<SettingsContextMenu>().gameObject.activeSelf);

        // A click on a menu's own face, off its controls, keeps it open; its controls still take their clicks.
        Click(settings);
        var entries = AppHarness.Get<SettingsContextMenu>();
        ScreenSupport.Click(ScreenSupport.ScreenOf((Component)Wiring.Get(entries, "emailText")));
        Assert.True(entries.gameObject.activeSelf);
        Click(entries.transform.Find("General"));
        var menu = AppHarness.Get<Tangle.App.Unity.Settings.SettingsMenu>();
        // The first settings page's wiggle toggle shows that controls inside the open menu still
        // take clicks.
        var wiggle = (UnityEngine.UI.Toggle)Wiring.Get(((Component[])Wiring.Get(menu, "settingsPageUis"))[0], "audioWiggleToggle");
        var wiggling = wiggle.isOn;
        Click(wiggle);
        Assert.NotEqual(wiggling, wiggle.isOn);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners[1] is
        // the top-left and the click at +10, -10 lands just inside the menu on each category page.
        var corners = new Vector3[4];
        ((RectTransform)menu.transform).GetWorldCorners(corners);
        foreach (var category in ((Transform)Wiring.Get(menu, "categoryContainer")).GetComponentsInChildren<Tangle.App.Unity.Settings.SettingsMenuCategory>())
        {
            Click(category);
            ScreenSupport.Click(new Vector2(corners[1].x + 10, corners[1].y - 10));
            Assert.True(menu.gameObject.activeSelf);
        }
        Click((Component)Wiring.Get(menu, "closeButton"));
        Assert.False(menu.gameObject.activeSelf);
        Click(settings);
        Click(entries.transform.Find("General"));
        // With the General page open, a click on the mic closes the menu and leaves the mic as it
        // was; the next click, with nothing open, toggles it.
        ScreenSupport.Click(ScreenSupport.ScreenOf(mic));
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(muted, mic.isOn);
        Click(mic);
        Assert.NotEqual(muted, mic.isOn);
    }
}
