/*
 * Pairs a button's localized label with its callback. Action may be null, as in the session
 * toaster's later button, which has only a label.
 */
using System;
using Tangle.App.Localization;
using Tangle.App.UI;

namespace Tangle.App.UI
{
    [Serializable]
    public struct NotificationActionData
    {
        public readonly Action Action;
        public readonly ILocalizedResult actionLabel;

        public NotificationActionData(Action action, ILocalizedResult localizedLabel)
        {
            Action = action;
            actionLabel = localizedLabel;
        }
    }
}
