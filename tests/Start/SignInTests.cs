// Job 2: sign-in, through the login form and as the --login arguments do; the form's posts land in the
// stand-in user log.
using System.IO;
using System.Linq;
using JalroLix.AbsurdServer;
using Tangle;
using Tangle.App.Preferences;
using Tangle.App.Unity;
using Tangle.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SignInTests
{
    [Fact]
    public void TheLoginFormSignsInToServerSelectAndARememberedUserIsSignedInOnTheNextStart()
    {
        AppHarness.Boot();
        // The log is deleted first so the wait below sees only this sign-in's entry.
        string log = Path.Combine(ServerStore.Folder, "UserLog", "userlog.jsonl");
        File.Delete(log);
        var form = AppHarness.ViewContainer.Resolve<LoginForm>();
        var login = (Button)Wiring.Get(form, "loginButton");
        // Each field is clicked and typed into.
        void Type(string field, string text)
        {
            var input = (TMP_InputField)Wiring.Get(form, field);
            AppHarness.ClickAt(input);
            input.TypeText(text);
            Assert.Equal(text, input.text);
        }
        Type("emailInput", "alice@tangle.test");
        AppHarness.ClickAt(login);
        // The first click submits only the email, and the form shows the password field once the
        // server knows the email.
        Frames.Until(() => !form.OnlyEmailFieldShown, "the email is checked and the password asked for");
        Type("passwordInput", "alice-pass-1");
        ((Toggle)Wiring.Get(form, "rememberMeToggle")).isOn = true;
        AppHarness.ClickAt(login);
        Frames.Until(() => AppHarness.View is ServerSelectView, "server select opens");
        var token = AppHarness.Get<IClient>().Context.User.authToken;
        // Because remember me is on, the session token is kept in the preferences and can be read
        // at the next start.
        Assert.Equal(token, AppHarness.Get<IPreferencesProvider>().Authentication.GetValue());
        // The user log entry is written after server select opens, so the test waits for it.
        Frames.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("\"userEmail\":\"alice@tangle.test\""), "the sign-in time is in the user log");

        // A restart loads the server's store anew from its file.
        var before = AppHarness.Backend;
        // A restart keeps the data folder and its stored token, so the user comes back signed in
        // on server select without the form.
        AppHarness.Boot(restart: true);
        Assert.NotSame(before, AppHarness.Backend);
        Assert.IsType<ServerSelectView>(AppHarness.View);
        Assert.Equal("alice@tangle.test", AppHarness.Get<IClient>().Context.User.emailAddress);

        // A remembered token the server no longer knows is cleared.
        AppHarness.Backend.RevokeToken(token);
        // After the revocation, the restart lands on login and the stored token is emptied.
        AppHarness.Boot(restart: true);
        Assert.IsType<LoginView>(AppHarness.View);
        Assert.Equal("", AppHarness.Get<IPreferencesProvider>().Authentication.GetValue());
    }

    [Fact]
    public void AnUnknownEmailOrAWrongPasswordIsToldAndAWrongPasswordCountsTowardTheLockoutAndClearsTheStoredToken()
    {
        AppHarness.Boot();
        // A second account is created straight on the development server, so a second user can be
        // signed in.
        RealtimeClient.Await(AbsurdServer.SignUp(AbsurdServerUris.Development, "support@tangle.test", "support-pass-3", ""));
        var form = AppHarness.ViewContainer.Resolve<LoginForm>();
        var login = (Button)Wiring.Get(form, "loginButton");
        var email = (TMP_InputField)Wiring.Get(form, "emailInput");
        // The text is set and the button is clicked through its handler directly, without moving
        // the pointer as ClickAt does.
        email.text = "nobody@tangle.test";
        AppHarness.Click(login);
        // Alpha 1 means the message is fully shown.
        Frames.Until(() => ((CanvasGroup)Wiring.Get(form, "incorrectEmailMessage")).alpha == 1, "the unknown email is told");

        // A support user's sign-in status goes to the support user list once the server takes the password.
        string list = Path.Combine(ServerStore.Folder, "UserLog", "supportusers.json");
        string log = Path.Combine(ServerStore.Folder, "UserLog", "userlog.jsonl");
        // Both files are removed so the test can tell that the wrong password wrote neither of
        // them.
        File.Delete(list);
        File.Delete(log);
        email.text = "support@tangle.test";
        AppHarness.Click(login);
        Frames.Until(() => !form.OnlyEmailFieldShown, "the password is asked for");
        var password = (TMP_InputField)Wiring.Get(form, "passwordInput");
        password.text = "not-the-password";
        AppHarness.Click(login);
        Frames.Until(() => ((CanvasGroup)Wiring.Get(form, "incorrectPasswordMessage")).alpha == 1, "the wrong password is told");
        // The private attempt counter is read by field name: the wrong password counts once, and
        // the earlier unknown email did not count.
        Assert.Equal(1, Wiring.Get(AppHarness.ViewContainer.Resolve<LoginTimeout>(), "_incorrectLoginAttempts"));
        Assert.False(File.Exists(list) || File.Exists(log), "the support user is neither listed nor logged as signed in");
        // The button beside the email clears it and asks for an email again.
        AppHarness.ClickAt((Button)Wiring.Get(form, "clearUsernameButton"));
        // Clearing returns the form to its email-only state with an empty field.
        Frames.Until(() => form.OnlyEmailFieldShown && email.text == "", "the email is cleared");
        email.text = "support@tangle.test";
        AppHarness.ClickAt(login);
        Frames.Until(() => !form.OnlyEmailFieldShown, "the password is asked for again");
        password.text = "support-pass-3";
        AppHarness.ClickAt(login);
        // Only once the right password is taken does the support list get the user marked true.
        Frames.Until(() => File.Exists(list) && File.ReadAllText(list).Contains("\"support@tangle.test\": true"), "the support user is listed as signed in");
        Frames.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("\"userEmail\":\"support@tangle.test\""), "and logged");

        // As --login signs in.
        AppHarness.Get<IPreferencesProvider>().Authentication.SetValue("an earlier token");
        // A token was stored just before, so the check below shows that the failed sign-in clears
        // it.
        AppHarness.SignIn("alice@tangle.test", "not-her-password");
        Assert.IsType<LoginView>(AppHarness.View);
        // The failure is reported both as a toast and by staying on login.
        Frames.Until(() => AppHarness.Toasts.Contains("The email or password is incorrect."), "the credentials toast shows");
        Assert.Equal("", AppHarness.Get<IPreferencesProvider>().Authentication.GetValue());
    }
}
