/*
 * Holds a CanvasGroup's interactable flag at a given value until disposed, then restores the value
 * it had at construction.
 */
using System;
using UnityEngine;

namespace Tangle.UI
{
    public readonly struct InteractableChangeScope : IDisposable
    {
        readonly CanvasGroup _canvasGroup;
        readonly bool _wasInteractable;

        public InteractableChangeScope(CanvasGroup canvasGroup, bool interactable)
        {
            _canvasGroup = canvasGroup;
            _wasInteractable = _canvasGroup.interactable;

            _canvasGroup.interactable = interactable;
        }

        public void Dispose()
        {
            // Unity's bool check skips the restore if the group was destroyed during the scope.
            if (_canvasGroup)
                _canvasGroup.interactable = _wasInteractable;
        }
    }
}
