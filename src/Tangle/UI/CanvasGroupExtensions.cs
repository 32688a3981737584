/*
 * Lets a using block set a CanvasGroup's interactable flag and restores the previous value on
 * exit.
 */
using UnityEngine;

namespace Tangle.UI
{
    public static class CanvasGroupExtensions
    {
        public static InteractableChangeScope InteractableScope(this CanvasGroup canvasGroup, bool interactable)
        {
            return new InteractableChangeScope(canvasGroup, interactable);
        }
    }
}
