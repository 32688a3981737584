/*
 * Builds a tooltip's text from the keyboard shortcuts bound to one or two input actions and
 * inserts it into a localized pattern. Each shortcut string comes from the action's first binding.
 * When that binding is a composite, a " +" is inserted at the first space of the display string.
 * In Dual mode, text the second shortcut shares with the first is also removed. The result is
 * wrapped in rich-text tags by TooltipContentUtility and passed as arguments to localizedString.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace Tangle.App.Unity
{
    public class InputActionTooltipTarget : MonoBehaviour, ITooltipTarget
    {
        public enum Mode
        {
            Single,
            Dual
        }
        
        [SerializeField] private InputActionReference inputAction;
        [SerializeField] private InputActionReference firstInputAction;
        [SerializeField] private InputActionReference secondInputAction;
        [SerializeField] private Mode mode = Mode.Single;
        
        [FormerlySerializedAs("inputActionNameTooltip")]
        [SerializeField] private LocalizedString localizedString;

        public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
        {
            // Any mode value other than the two listed leaves the existing text unchanged.
            tooltipData.Text = mode switch
            {
                Mode.Single => GetTextForSingleInputAction(),
                Mode.Dual => GetTextForDualInputAction(),
                _ => tooltipData.Text
            };
            // The text is already set before this await, so TooltipInput sees it as soon as the
            // call returns.
            await UniTask.CompletedTask;
        }

        private string GetTextForSingleInputAction()
        {
            var inputDisplayString = inputAction.action.GetFirstBindingDisplayString();
            // The tags are added before the space lookup below, and they contain no spaces, so the
            // first space found is still the one inside the shortcut text.
            TooltipContentUtility.FormatShortcutString(ref inputDisplayString);

            if (inputAction.action.bindings[0].isComposite)
            {
                // For composites the display string is expected to contain a space, because
                // IndexOf returns -1 when there is none and Insert(-1) then throws
                // ArgumentOutOfRangeException. For example, "Ctrl S" becomes "Ctrl + S", since "
                // +" goes in just before the space.
                var indexOfFirstSpace = inputDisplayString.IndexOf(" ", StringComparison.Ordinal);
                inputDisplayString = inputDisplayString.Insert(indexOfFirstSpace, " +");
            }

            return localizedString.GetLocalizedString(inputDisplayString);
        }

        private string GetTextForDualInputAction()
        {
            var firstDisplayString = firstInputAction.action.GetFirstBindingDisplayString();
            var secondDisplayString = secondInputAction.action.GetFirstBindingDisplayString();

            var firstActionFirstBinding = firstInputAction.action.bindings[0];
            var secondActionFirstBinding = secondInputAction.action.bindings[0];

            // Only when both first bindings are composite does the first gain " +" and the second
            // lose leading characters. The second loses its leading text only when it begins with
            // the first string's text up to and including its first space.
            if (firstActionFirstBinding.isComposite && secondActionFirstBinding.isComposite)
            {
                // Example: first "Ctrl S" and second "Ctrl D" give index 4 and sharedPrefix "Ctrl
                // ". The first becomes "Ctrl + S" and the second becomes "D".
                var indexOfFirstSpace = firstDisplayString.IndexOf(" ", StringComparison.Ordinal);
                var sharedPrefix = firstDisplayString.Substring(0, indexOfFirstSpace + 1);
                firstDisplayString = firstDisplayString.Insert(indexOfFirstSpace, " +");
                if (secondDisplayString.StartsWith(sharedPrefix, StringComparison.Ordinal))
                    secondDisplayString = secondDisplayString.Substring(sharedPrefix.Length);
            }
            
            // The opening tag goes on the first argument and the closing tag on the second, so one
            // styled run spans both only when the localized pattern places the first argument
            // before the second.
            TooltipContentUtility.FormatShortcutStrings(ref firstDisplayString, ref secondDisplayString);

            return localizedString.GetLocalizedString(firstDisplayString, secondDisplayString);
        }
    }
}
