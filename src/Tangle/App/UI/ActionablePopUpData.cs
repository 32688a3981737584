/*
 * Describes a popup with a title, a message, an icon and one or two buttons. Type is always
 * Actionable. If no secondary button is given, it is a default NotificationActionData with a null
 * action and label, and the icon defaults to Alert.
 */
using Tangle.App.Localization;

namespace Tangle.App.UI
{
    public struct ActionablePopUpData : IPopUpData
    {
        public ILocalizedResult Title { get; }
        public ILocalizedResult Message { get; }
        public IPopUpData.PopUpType Type { get; }
        public IPopUpData.PopUpIcon Icon { get; }
        public NotificationActionData PrimaryActionData { get; }
        public NotificationActionData SecondaryActionData { get; }

        public ActionablePopUpData(ILocalizedResult title, ILocalizedResult message, NotificationActionData primaryActionData, NotificationActionData secondaryActionData = default, IPopUpData.PopUpIcon icon = IPopUpData.PopUpIcon.Alert)
        {
            Title = title;
            Message = message;
            Type = IPopUpData.PopUpType.Actionable;
            PrimaryActionData = primaryActionData;
            SecondaryActionData = secondaryActionData;
            Icon = icon;
        }
    }
}
