// Job 2: sign-in, through the login form and as the --login arguments do.
using System.Linq;
using Tangle;
using Tangle.App.Preferences;
using Tangle.App.Unity;
using Tangle.Player;
using TMPro;
using UnityEngine.UI;
using Xunit;

public class SignInTests
{
    [Fact]
    public void TheLoginFormSignsInToServerSelectAndARememberedUserIsSignedInOnTheNextStart()
    {
        AppHarness.Boot();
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
        Frames.Until(() => !form.OnlyEmailFieldShown, "the email is checked and the password asked for");
        Type("passwordInput", "alice-pass-1");
        ((Toggle)Wiring.Get(form, "rememberMeToggle")).isOn = true;
        AppHarness.ClickAt(login);
        Frames.Until(() => AppHarness.View is ServerSelectView, "server select opens");
        var token = AppHarness.Get<IClient>().Context.User.authToken;
        Assert.Equal(token, AppHarness.Get<IPreferencesProvider>().Authentication.GetValue());

        AppHarness.Boot(restart: true);
        Assert.IsType<ServerSelectView>(AppHarness.View);
        Assert.Equal("alice@tangle.test", AppHarness.Get<IClient>().Context.User.emailAddress);
    }

    [Fact]
    public void AWrongPasswordQueuesTheCredentialsToastAndClearsTheStoredToken()
    {
        AppHarness.Boot();
        AppHarness.Get<IPreferencesProvider>().Authentication.SetValue("an earlier token");
        AppHarness.SignIn("alice@tangle.test", "not-her-password");
        Assert.IsType<LoginView>(AppHarness.View);
        Frames.Until(() => AppHarness.Toasts.Any(t => t.Contains("CredentialsInvalid")), "the credentials toast shows");
        Assert.Equal("", AppHarness.Get<IPreferencesProvider>().Authentication.GetValue());
    }
}
