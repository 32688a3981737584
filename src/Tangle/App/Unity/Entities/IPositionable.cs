/*
 * Disposable position contract that gets and sets a Vector3 and raises UpdateBitPositionRequested
 * with a position. It also has calls to request or clear ownership, each returning a bool, plus
 * UnSync.
 */
using System;
using UnityEngine;

namespace Tangle.App.Unity.Entities
{
    public interface IPositionable : IDisposable
    {
        event Action<Vector3> UpdateBitPositionRequested;

        Vector3 Get();

        Vector3 Set(Vector3 position, bool updateBitPosition);

        bool TryRequestOwnership();

        bool TryClearOwnership();

        void UnSync();
    }
}
