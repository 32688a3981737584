/*
 * Describes a popup that asks for text, with an initial string, a character limit and one or two
 * buttons. Type is always TextInput. The limit is stored as given, with no range check here. If no
 * secondary button is given, it is a default NotificationActionData with a null action and label.
 */
namespace Tangle.App.UI
{
    using Localization;

    public struct TextInputPopUpData : IPopUpData
    {
        public ILocalizedResult Title { get; }
        public ILocalizedResult Message { get; }
        public string InputString { get; }
        public int InputCharacterLimit { get; }
        public IPopUpData.PopUpType Type { get; }
        public NotificationActionData PrimaryActionData { get; }
        public NotificationActionData SecondaryActionData { get; }

        public TextInputPopUpData(ILocalizedResult title, ILocalizedResult message, string inputString, int inputCharacterLimit, NotificationActionData primaryActionData, NotificationActionData secondaryActionData = default)
        {
            Title = title;
            Message = message;
            InputString = inputString;
            InputCharacterLimit = inputCharacterLimit;
            Type = IPopUpData.PopUpType.TextInput;
            PrimaryActionData = primaryActionData;
            SecondaryActionData = secondaryActionData;
        }
    }
}
