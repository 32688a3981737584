// The app layer as the App scene's context joins it, for the job tests: what TanglePreInstaller and
// TangleInstaller bind ahead of UnityAppInstaller, the localization provider, feature set, input and
// preferences UnityAppInstaller binds, and the notification layer UnityAppViewInstaller finds in the scene.
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using Tangle;
using Tangle.App;
using Tangle.App.Localization;
using Tangle.App.Telemetry;
using Tangle.App.UI;
using Tangle.App.UI.Unity;
using Tangle.App.Unity;
using Tangle.App.Unity.Localization;
using Tangle.Player;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using Zenject;

static class AppSupport
{
    // A fresh engine whose persistent data (the preferences file) lives in a new temp folder.
    public static void Reset()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "tangle-tests", Guid.NewGuid().ToString("N"));
    }

    public static DiContainer Container()
    {
        var c = new DiContainer();
        c.BindInterfacesAndSelfTo<SentryErrorTracker>().AsSingle();
        c.BindInterfacesAndSelfTo<UnityLoggerWrapper>().AsSingle();
        c.BindInstance(new TangleEnvironmentSettings(EnvironmentType.Local, NetworkFlavour.Normcore, null, null));
        c.BindInterfacesTo<UnityLocalizationProvider>().AsSingle();
        c.BindInterfacesTo<AlwaysProFeatureSet>().AsSingle();
        // InputInstaller is internal to the app.
        var input = typeof(PreferencesInstaller).Assembly.GetType("Tangle.App.Unity.InputInstaller");
        typeof(DiContainer).GetMethod(nameof(DiContainer.Install)).MakeGenericMethod(input).Invoke(c, null);
        c.Install<PreferencesInstaller>();
        return c;
    }

    // The "Debug" string table with these entries, and the provider loaded as AppLoader loads it.
    public static ILocalizationProvider Localization(DiContainer c, params (string key, string text)[] entries)
    {
        var table = ScriptableObject.CreateInstance<StringTable>();
        table.TableCollectionName = LocalizedTableName.Debug;
        foreach (var (key, text) in entries) table.AddEntry(key, text);
        LocalizationSettings.StringDatabase.AddTable(table);
        Wait(c.Resolve<ILoadable>().Load(default));
        return c.Resolve<ILocalizationProvider>();
    }

    // The notification layer and screen blocker in a canvas, bound as UnityAppViewInstaller binds them.
    public static INotificationService Notifications(DiContainer c)
    {
        var canvas = Scenes.Canvas("App UI");
        canvas.gameObject.SetActive(false); // wakes once filled, as a loaded scene does
        var ui = NotificationLayer.Build(canvas);
        c.BindInterfacesTo<ScreenBlockerUI>().FromInstance(Wiring.Child<ScreenBlockerUI>(canvas));
        canvas.gameObject.SetActive(true);
        c.BindInterfacesTo<NotificationUI>().FromInstance(ui);
        c.Inject(ui);
        return c.Resolve<INotificationService>();
    }

    public static T Wait<T>(UniTask<T> task)
    {
        var awaiter = task.GetAwaiter();
        EngineLoop.RunUntil(() => awaiter.IsCompleted);
        return awaiter.GetResult();
    }

    public static void Wait(UniTask task)
    {
        var awaiter = task.GetAwaiter();
        EngineLoop.RunUntil(() => awaiter.IsCompleted);
        awaiter.GetResult();
    }
}
