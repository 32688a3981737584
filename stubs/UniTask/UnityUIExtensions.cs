// Stand-in for UniTask's uGUI support (Cysharp.Threading.Tasks): awaiting a Button's next click.
using System.Threading;
using UnityEngine.UI;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Completes on the button's next click; cancellation cancels it instead.
    /// </summary>
    public static class UnityUIAsyncExtensions
    {
        public static UniTask OnClickAsync(this Button button, CancellationToken cancellationToken)
        {
            var source = new UniTaskCompletionSource();
            void Clicked() { button.onClick.RemoveListener(Clicked); source.TrySetResult(); }
            button.onClick.AddListener(Clicked);
            cancellationToken.Register(() => { button.onClick.RemoveListener(Clicked); source.TrySetCanceled(cancellationToken); });
            return source.Task;
        }
    }
}
