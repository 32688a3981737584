using Tangle;
using Tangle.App;
using Tangle.App.Input;
using Tangle.App.Preferences;
using Tangle.App.Unity;
using Tangle.Player;
using TMPro;
using UnityEngine;
using Xunit;

// Job 31 through InputInstaller (UnityInputSystem over the app's TangleActions, FocusManager): the session
// shortcuts act only while the session view's focusable holds focus.
public class InputFocusTests
{
    [Fact]
    public void ASessionActionFiresOnlyWhileTheSessionFocusableHoldsFocus()
    {
        AppSupport.Reset();
        var c = AppSupport.Container();
        c.Bind<SessionFocusable>().AsSingle(); // as SessionViewInstaller binds it
        var focus = c.Resolve<IFocusManager>();
        var input = c.Resolve<IInputSystem>();
        var prefs = c.Resolve<IPreferencesProvider>();
        var session = c.Resolve<SessionFocusable>();
        new SessionShortcutHandler(null, null, null, input, prefs, null, null, focus, session, null, c.Resolve<ITangleLogger>());
        var setStatus = ((TangleActions)Wiring.Get(input, "_tangleInputActions")).Session.SetUserStatus;
        void Press()
        {
            setStatus.Simulate(true);
            setStatus.Simulate(false);
        }

        focus.GetInputFocus(session);
        Press();
        Assert.True(prefs.UserStatusPopupState.GetValue());

        var textField = c.Instantiate<Focusable>();
        focus.GetInputFocus(textField);
        Press();
        Assert.True(prefs.UserStatusPopupState.GetValue());

        textField.Dispose(); // gives focus back to the session
        Press();
        Assert.False(prefs.UserStatusPopupState.GetValue());
    }

    // Jobs 15 and 31 from the program's start: the control bar's status toggle opens the pop-up, a status typed there
    // and submitted reaches the other user and lights the toggle's indicator, and once it closes the session shortcuts
    // (the status shortcut among them) act again.
    [Fact]
    public void AStatusTypedInThePopUpReachesTheOtherUserAndTheSessionShortcutsActAgainAfter()
    {
        AppHarness.Boot();
        var bob = RealtimeClient.Join("bob");
        AppHarness.SignIn("alice@tangle.test", "alice-pass-1", "Commons");
        var setStatus = ((TangleActions)Wiring.Get(AppHarness.Get<IInputSystem>(), "_tangleInputActions")).Session.SetUserStatus;
        var bar = AppHarness.InView<ControlBar>();
        TextInputPopup OpenPopUp(bool shortcut = true)
        {
            if (!shortcut) AppHarness.ClickAt((Component)Wiring.Get(bar, "userStatusToggle"));
            else
            {
                setStatus.Simulate(true);
                setStatus.Simulate(false);
            }
            TextInputPopup popUp = null;
            Frames.Until(() => popUp = Object.FindAnyObjectByType<TextInputPopup>(), "the status pop-up opens");
            return popUp;
        }

        var shown = OpenPopUp(false);
        var field = (TMP_InputField)Wiring.Get(shown, "textInput");
        AppHarness.ClickAt(field);
        field.TypeText("In a meeting");
        AppHarness.ClickAt((Component)Wiring.Get(shown, "primaryActionButton"));
        var alice = AppHarness.Get<IClient>().Context.User.userId;
        Frames.Until(() => bob.Get<IUserPanelStateProvider>().UserPanelStates.TryGetValue(alice, out var seen) && seen.UserStatus == "In a meeting", "bob sees alice's status");
        Assert.True(((GameObject)Wiring.Get(bar, "userStatusIndicator")).activeInHierarchy);

        Frames.Until(() => !shown, "the pop-up closes");
        Assert.IsType<SessionFocusable>(AppHarness.Get<IFocusManager>().CurrentFocusable);
        Assert.NotSame(shown, OpenPopUp());
    }
}
