/*
 * Describes an error toast. Type is always Error and the context defaults to Error, though the
 * toasters here pass APIError, Update or UserWarning.
 */
using Tangle.App.Localization;

namespace Tangle.App.UI
{
    public struct ErrorToastData : IToastData
    {
        public ILocalizedResult Message {get; }
        public IToastData.ToastContext Context { get; }
        public IToastData.ToastType Type { get; }

        public ErrorToastData(ILocalizedResult message, IToastData.ToastContext toastContext = IToastData.ToastContext.Error)
        {
            Message = message;
            Context = toastContext;
            Type = IToastData.ToastType.Error;
        }
    }
}
