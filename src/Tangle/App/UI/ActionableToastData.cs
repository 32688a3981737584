/*
 * Describes a toast with a message and one or two buttons. Type is always Actionable, and the
 * context defaults to APIError. If no secondary button is given, it is a default
 * NotificationActionData with a null action and label.
 */
using System;
using Tangle.App.Localization;

namespace Tangle.App.UI
{
    public struct ActionableToastData : IToastData
    {
        public ILocalizedResult Message { get; }
        public TimeSpan Timeout { get; }
        public IToastData.ToastContext Context { get; }
        public IToastData.ToastType Type { get; }
        public NotificationActionData PrimaryActionData { get; }
        public NotificationActionData SecondaryActionData { get; }

        public ActionableToastData(ILocalizedResult message, NotificationActionData primaryActionData, NotificationActionData secondaryActionData = default, TimeSpan timeout = default, IToastData.ToastContext context = IToastData.ToastContext.APIError)
        {
            Type = IToastData.ToastType.Actionable;
            Message = message;
            // Left at its default, Timeout is TimeSpan.Zero. The session toaster's renewal toast
            // passes no timeout.
            Timeout = timeout;
            Context = context;
            PrimaryActionData = primaryActionData;
            SecondaryActionData = secondaryActionData;
        }
    }
}
