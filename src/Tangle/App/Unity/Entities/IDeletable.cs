/*
 * Asynchronous delete contract that takes a cancellation token and yields a boolean result through
 * UniTask.
 */
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Tangle.App.Unity.Entities
{
    public interface IDeletable
    {
        UniTask<bool> Delete(CancellationToken cancellationToken);
    }
}
