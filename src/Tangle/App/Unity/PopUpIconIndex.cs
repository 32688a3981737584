/*
 * Asset that maps each PopUpIcon value to one of four sprites; PopUp.ConfigurePopUpSprite reads it
 * through the indexer.
 */
using Tangle.App.UI;
using UnityEngine;

namespace Tangle.App.Unity {
    [CreateAssetMenu(menuName = "tangle/PopUp Icon Handler")]
    public class PopUpIconIndex : ScriptableObject {
        public Sprite alert;
        public Sprite exit;
        public Sprite delete;
        public Sprite update;
    
        public Sprite this[IPopUpData.PopUpIcon ctx] => GetContextIcon(ctx);
    
        private Sprite GetContextIcon(IPopUpData.PopUpIcon context) {
            // Any value other than Alert, Exit, Delete or Update throws
            // ArgumentOutOfRangeException instead of returning null.
            return context switch {
                IPopUpData.PopUpIcon.Alert => alert,
                IPopUpData.PopUpIcon.Exit => exit,
                IPopUpData.PopUpIcon.Delete => delete,
                IPopUpData.PopUpIcon.Update => update,
                _ => throw new System.ArgumentOutOfRangeException($"Did not find an associated popup sprite to the popup context: {context}"),
            };
        }
    }
}
