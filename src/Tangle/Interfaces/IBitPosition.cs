/*
 * Gettable and settable position for a bit model, with an event carrying the model and two Float3
 * values.
 */
using Tangle.RealtimeMovement;
using Tangle.Interfaces;
using Tangle.PersistentData;
using System;

namespace Tangle.Interfaces
{
    public interface IBitPosition<TBitModel> where TBitModel : IBitModel
    {
        Float3 Position { get; set; }

        event Action<TBitModel, Float3, Float3> PositionChanged;
    }
}
