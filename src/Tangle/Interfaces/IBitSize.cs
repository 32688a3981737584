/*
 * Gettable and settable two-component size for a bit model, with a change event.
 */
using System;
using Tangle.Interfaces;

namespace Tangle.Interfaces
{
    public interface IBitSize<TBitModel> where TBitModel : IBitModel
    {
        Float2 Size { get; set; }

        event Action<TBitModel, Float2, Float2> SizeChanged;
    }
}
