/*
 * Resize contract plus a ResizeDirection enum whose members are numbered 0 through 8 in sequence.
 * An implementer reports the direction to a point and gets or sets a Vector2 size with an optional
 * sync request. SyncRequested carries a Vector2, and resizing runs through begin, update and end
 * calls, with begin returning a bool and end taking a cancel flag.
 */
using System;
using UnityEngine;

namespace Tangle.App.Unity.Entities
{
    [Flags]
    public enum ResizeDirection
    {
        None = 0,
        Left = 1,
        Right = 2,
        Up = 3,
        Down = 4,
        DownLeft = 5,
        UpLeft = 6,
        UpRight = 7,
        DownRight = 8
    }

    public interface ISizable
    {
        ResizeDirection GetDirectionTo(Vector3 relativeTo);

        event Action<Vector2> SyncRequested;

        Vector2 GetSize();

        Vector2 SetSize(Vector2 size, bool requestSync);

        bool TryBeginResize(Vector3 referencePosition);

        void UpdateResize(Vector3 referencePosition);

        void EndResize(bool cancel);
    }
}
