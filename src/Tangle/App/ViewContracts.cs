using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JalroLix.AbsurdServer;

namespace Tangle.App
{
    /// <summary>
    /// Opens one view at a time (login, server select, a server's session), connecting or
    /// disconnecting the client and session on the way. A load replaces one still in progress.
    /// </summary>
    public interface IAppViewController
    {
        IView CurrentView { get; }

        event Action<IView> ViewOpened;
        event Action<IView> ViewClosing;

        UniTask LoadLogin(CancellationToken cancellationToken = default);
        UniTask LoadServerSelect(User user, CancellationToken cancellationToken = default);
        UniTask LoadSession(User user, Server serverInfo, CancellationToken cancellationToken = default);
    }

    public interface IView
    {
        UniTask Load(CancellationToken cancellationToken);
    }

    public interface ISessionView : IView
    {
    }

    public interface IServerSelectView : IView
    {
    }

    /// <summary>Covers the screen while views change: Begin before, End after.</summary>
    public interface ITransition
    {
        Task Begin(CancellationToken cancellationToken);
        Task End(CancellationToken cancellationToken);
    }

    /// <summary>Work a loader awaits before its view or app counts as loaded.</summary>
    public interface ILoadable
    {
        UniTask Load(CancellationToken cancellationToken);
    }

    /// <summary>A screen-wide layer behind modal pop-ups that catches clicks outside them.</summary>
    public interface IScreenBlocker
    {
        event Action HasClickedOnBlocker;

        void ShowBlocker();
        void HideBlocker();
    }

    public enum NavigationMode
    {
        Move,
        Select,
    }

    public interface INavigationToolbar
    {
        event Action<NavigationMode> NavigationModeChanged;
    }

    public interface IToolDisplayer
    {
        void Show(Float2 position);
        void Hide();
    }

    public interface ITooltip
    {
        void Show();
        void Hide();
        void SetContent(TooltipData tooltipData);
        void SetPosition(Float2 screenPosition);
    }

    public interface IUrlOpener
    {
        void OpenURL(string url);
    }

    /// <summary>Settings fetched at start: services (keys such as "av") and versions by environment.</summary>
    public interface IRemoteConfiguration
    {
        AppAttributes AppAttributes { get; }

        Task<OneOf.OneOf<OneOf.Types.Success, InternetUnreachable, ConnectionFailed, UnexpectedError>> Load(CancellationToken cancellationToken);
    }

    public class AppAttributes
    {
        public Dictionary<string, string> ServicesConfig { get; set; }
        public Dictionary<string, string> VersionNumber { get; set; }
    }
}
