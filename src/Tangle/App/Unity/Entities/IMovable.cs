/*
 * Move contract split into begin, update and end calls; begin returns a bool and end takes a
 * cancel flag.
 */
using UnityEngine;

namespace Tangle.App.Unity.Entities
{
    public interface IMovable
    {
        bool TryBeginMove(Vector3 referencePosition);
        void UpdateMove(Vector3 referencePosition);
        void EndMove(bool cancel);
    }
}
