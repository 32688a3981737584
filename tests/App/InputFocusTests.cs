using Tangle;
using Tangle.App.Input;
using Tangle.App.Preferences;
using Tangle.App.Unity;
using Tangle.Player;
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
}
