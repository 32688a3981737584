/*
 * Describes a plain toast. Type is always Default, and the context falls back to General when none
 * is given.
 */
using Tangle.App.Localization;

namespace Tangle.App.UI
{
    public struct DefaultToastData : IToastData
    {
        public ILocalizedResult Message { get; }
        public IToastData.ToastContext Context { get; }

        public IToastData.ToastType Type { get; }

        public DefaultToastData(ILocalizedResult message, IToastData.ToastContext context = IToastData.ToastContext.General)
        {
            Message = message;
            Context = context;
            Type = IToastData.ToastType.Default;
        }
    }
}
