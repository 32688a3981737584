/*
 * Asset that maps each ToastContext value to one of twelve sprites, looked up through the indexer.
 */
using Tangle.App.UI;
using UnityEngine;

namespace Tangle.App.Unity {
    [CreateAssetMenu(menuName = "tangle/Toast Icon Handler")]
    public class ToastIconIndex : ScriptableObject {
        public Sprite crab;
        public Sprite warning;
        public Sprite wave;
        public Sprite micMute;
        public Sprite screenShare;
        public Sprite timer;
        public Sprite wormby;
        public Sprite whale;
        public Sprite shrimp;
        public Sprite update;
        public Sprite calculator;
        public Sprite star;
    
        /// <summary>
        /// Indexer shorthand for GetContextIcon, so callers can write index[context].
        /// </summary>
        public Sprite this[IToastData.ToastContext ctx] => GetContextIcon(ctx);
    
        private Sprite GetContextIcon(IToastData.ToastContext context) {
            // Each of the twelve contexts maps to its own field, for example Kick to crab, Guest
            // to wave, Mic to micMute and Share to screenShare. Any other value throws
            // ArgumentOutOfRangeException instead of returning null.
            return context switch {
                IToastData.ToastContext.Kick => crab,
                IToastData.ToastContext.Warning => warning,
                IToastData.ToastContext.Guest => wave,
                IToastData.ToastContext.Mic => micMute,
                IToastData.ToastContext.Share => screenShare,
                IToastData.ToastContext.Timer => timer,
                IToastData.ToastContext.Wormby => wormby,
                IToastData.ToastContext.Whale => whale,
                IToastData.ToastContext.Shrimp => shrimp,
                IToastData.ToastContext.Update => update,
                IToastData.ToastContext.Calculator => calculator,
                IToastData.ToastContext.Star => star,
                _ => throw new System.ArgumentOutOfRangeException($"Did not find an associated toast sprite to the toast context: {context}"),
            };
        }
    }
}
