using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Tangle.App.Input;
using Tangle.App.Localization;

namespace Tangle.App.UI
{
    /// <summary>Shows toasts (stacked, each dismissable) and modal pop-ups.</summary>
    public interface INotificationService
    {
        IToast QueueToast<TData>(TData data) where TData : IToastData;

        /// <summary>Shows the pop-up for the data and completes when the user has closed it.</summary>
        UniTask<TPopUp> QueuePopup<TPopUp, TData>(TData data) where TPopUp : class, IPopUp where TData : IPopUpData;
    }

    public interface IToast
    {
        void Dismiss();
    }

    public interface IToastData
    {
        /// <summary>
        /// Picks the toast's icon. The first twelve have an icon each; the rest are the contexts
        /// callers name, each shown with the icon of the kind it is.
        /// </summary>
        public enum ToastContext
        {
            Kick,
            Warning,
            Guest,
            Mic,
            Share,
            Timer,
            Wormby,
            Whale,
            Shrimp,
            Update,
            Calculator,
            Star,
            UserWarning = Warning,
            APIError = Warning,
            Error = Warning,
            Throwable = Warning,
            Notice = Timer,
            Success = Star,
            General = Wormby,
            Info = Wormby,
            Information = Wormby,
        }

        public enum ToastType
        {
            Default,
            Actionable,
            Error,
        }

        ILocalizedResult Message { get; }
        ToastContext Context { get; }
        ToastType Type { get; }
    }

    /// <summary>A modal pop-up; it holds input focus while shown.</summary>
    public interface IPopUp : IFocusable
    {
        event Action<IPopUp, bool> PopupVisibilityChanged;

        UniTask AwaitClose();
    }

    public interface IPopUpData
    {
        public enum PopUpType
        {
            Actionable,
            TextInput,
            PatchNotes,
        }

        public enum PopUpIcon
        {
            Alert,
            Exit,
            Delete,
            Update,
            Warning = Alert,
        }

        ILocalizedResult Title { get; }
        ILocalizedResult Message { get; }
        PopUpType Type { get; }
    }

    public interface IContextMenu
    {
        UniTask Show(Float2 position, IEnumerable<ContextMenuItem> items, CancellationToken cancellationToken);
        void Hide();
    }

    /// <summary>Adds the items that apply at a screen point to a context menu being built.</summary>
    public interface IContextMenuItemProvider
    {
        void ProvideMenuItems(List<ContextMenuItem> items, Float2 screenPoint);
    }
}
