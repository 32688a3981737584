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
using Xunit;

// Job 7 through INotificationService as UnityAppViewInstaller binds it (NotificationUI in the App scene).
public class NotificationTests
{
    static ILocalizationProvider s_Localization;

    static INotificationService Setup(out Zenject.DiContainer c)
    {
        AppSupport.Reset();
        c = AppSupport.Container();
        s_Localization = AppSupport.Localization(c, ("Hello", "Hello {0}"), ("Leave", "Leave the server?"), ("Yes", "Yes"), ("No", "No"));
        return AppSupport.Notifications(c);
    }

    static ILocalizedResult L(string key, params object[] args) => s_Localization.GetLocalizedResult(LocalizedTableName.Debug, key, args);

    static void Click(Component target) => ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    static Toast[] Toasts(INotificationService notifications) =>
        ((Transform)Wiring.Get(notifications, "toastParent")).Cast<Transform>().Select(t => t.GetComponent<Toast>()).ToArray();

    [Fact]
    public void QueuedToastsShowStackUnderTheLimitAndAreDismissed()
    {
        var notifications = Setup(out _);
        for (int i = 1; i <= 4; i++) notifications.QueueToast(new DefaultToastData(L("Hello", i)));
        EngineLoop.RunFrame();
        var toasts = Toasts(notifications);
        Assert.Equal(new[] { "Hello 4", "Hello 3", "Hello 2", "Hello 1" }, toasts.Select(t => t.message.text));
        Assert.Equal(new[] { false, false, false, true }, toasts.Select(t => t.Deactivated)); // the fourth waits

        Click(toasts[0]);
        EngineLoop.RunFrames(2);
        toasts = Toasts(notifications);
        Assert.Equal(new[] { "Hello 3", "Hello 2", "Hello 1" }, toasts.Select(t => t.message.text));
        Assert.DoesNotContain(toasts, t => t.Deactivated);

        Time.Skip(10);
        EngineLoop.RunUntil(() => Toasts(notifications).Length == 0); // their timers run out
    }

    [Fact]
    public void AnErrorToastReplacesTheLastOnTopAndAnActionableToastRunsItsAction()
    {
        var notifications = Setup(out _);
        bool accepted = false;
        notifications.QueueToast(new DefaultToastData(L("Hello", 1)));
        notifications.QueueToast(new ActionableToastData(L("Hello", 2), new NotificationActionData(() => accepted = true, L("Yes")),
            new NotificationActionData(null, L("No")), TimeSpan.FromSeconds(5)));
        notifications.QueueToast(new ErrorToastData(L("Hello", 3)));
        notifications.QueueToast(new ErrorToastData(L("Hello", 4)));
        EngineLoop.RunFrames(2);
        var toasts = Toasts(notifications);
        Assert.Equal(new[] { "Hello 4", "Hello 2", "Hello 1" }, toasts.Select(t => t.message.text));
        Assert.DoesNotContain(toasts, t => t.Deactivated);

        Click((Component)Wiring.Get(toasts[1], "primaryActionButton"));
        EngineLoop.RunFrame();
        Assert.True(accepted);
        Assert.Equal(new[] { "Hello 4", "Hello 1" }, Toasts(notifications).Select(t => t.message.text));
    }

    [Fact]
    public void APopUpsActionRunsAndAwaitCloseReturns()
    {
        var notifications = Setup(out var c);
        var focus = c.Resolve<IFocusManager>();
        bool left = false;
        var data = new ActionablePopUpData(L("Leave"), L("Leave"), new NotificationActionData(() => left = true, L("Yes")), new NotificationActionData(null, L("No")));
        var shown = notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(data).GetAwaiter();
        EngineLoop.RunFrame();
        var popUp = Assert.IsType<ActionablePopUp>(focus.CurrentFocusable);
        Assert.Equal("Leave the server?", popUp.title.text);
        Assert.False(shown.IsCompleted);

        Click((Component)Wiring.Get(popUp, "primaryActionButton"));
        EngineLoop.RunUntil(() => shown.IsCompleted);
        Assert.Same(popUp, shown.GetResult());
        Assert.True(left);
        Assert.Null(focus.CurrentFocusable);
        EngineLoop.RunFrame();
        Assert.False(popUp);

        // Escape closes the pop-up that holds focus, without its action.
        left = false;
        shown = notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(data).GetAwaiter();
        EngineLoop.RunFrame();
        var cancel = ((TangleActions)Wiring.Get(c.Resolve<IInputSystem>(), "_tangleInputActions")).UI.Cancel;
        cancel.Simulate(true);
        EngineLoop.RunUntil(() => shown.IsCompleted);
        Assert.False(left);
    }
}
