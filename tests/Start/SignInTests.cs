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
        ((TMP_InputField)Wiring.Get(form, "emailInput")).text = "alice@tangle.test";
        AppHarness.Click(login);
        Frames.Until(() => !form.OnlyEmailFieldShown, "the email is checked and the password asked for");
        ((TMP_InputField)Wiring.Get(form, "passwordInput")).text = "alice-pass-1";
        ((Toggle)Wiring.Get(form, "rememberMeToggle")).isOn = true;
        AppHarness.Click(login);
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
        Frames.Until(() => AppHarness.Toasts.Contains("The email or password is incorrect."), "the credentials toast shows");
        Assert.Equal("", AppHarness.Get<IPreferencesProvider>().Authentication.GetValue());
    }
}
