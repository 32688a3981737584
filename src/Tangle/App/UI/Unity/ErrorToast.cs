/*
 * A toast with no timer: it shows the context sprite and stays until clicked while active or
 * dismissed from elsewhere.
 */
using System.Threading;
using UnityEngine.EventSystems;

namespace Tangle.App.UI.Unity
{
    public class ErrorToast : Toast, IPointerClickHandler
    {
        protected override void Configure(IToastData data, CancellationToken cancellationToken)
        {
            ConfigureToastSprite(data.Context);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Deactivated) Dismiss();
        }
    }
}
