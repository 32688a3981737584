/*
 * Tooltip target contract whose update is a fire-and-forget UniTaskVoid taking TooltipData and a
 * token cancelled when the target changes.
 */
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Tangle.App.Unity
{
    public interface ITooltipTarget
    {
        public UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation);
    }
}
